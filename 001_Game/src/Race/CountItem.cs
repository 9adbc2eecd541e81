using UnityEngine;

namespace Race
{
	/// <summary>
	/// カウント数に反映するアイテム.
	/// </summary>
	public class CountItem : MonoBehaviour
	{
		/// <summary>
		/// スプライト.
		/// </summary>
		[System.NonSerialized]
		public Sprite sprite;

		/// <summary>
		/// アイテムId.
		/// </summary>
		[System.NonSerialized]
		public int id;
		
		/// <summary>
		/// 位置を反映.
		/// </summary>
		[System.NonSerialized]
		public int posNum;

		/// <summary>
		/// アイコン.
		/// </summary>
		[SerializeField]
		private SpriteRenderer spriteRenderer;

		/// <summary>
		/// スプライトを設定.
		/// </summary>
		/// <param name="sprite">Sprite.</param>
		public void SetSprite(Sprite sprite)
		{
			// Keeps the sprite on the item itself so other code can read it without the renderer.
			this.sprite = sprite;
			this.spriteRenderer.sprite = sprite;
		}
	}
}
