/*
 * Item detail popup that sets the given sprite on its image, then opens as a plain message box.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Shop
{
	/// <summary>
	/// 商品詳細ダイアログ.
	/// </summary>
	public class DetailDialog : MessageBox
	{
		/// <summary>
		/// 商品画像.
		/// </summary>
		[SerializeField] private Image image;

		void Start () 
		{
			
		}
		
		void Update ()
		{
		
		}

		public void Open(Sprite sprite, System.Action<int> onClose = null)
		{
			image.sprite = sprite;
		
			base.Open(onClose);
		}
	}
}//namespace Shop
