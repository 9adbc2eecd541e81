/*
 * Highlights one on-screen control during the tutorial. SetTapGuidance moves the target under this
 * object, shows an arrow sprite chosen by direction at a given position, and sizes a focus frame
 * around the target's button. The frame follows that button every frame while the guide is active.
 * Clicking the button makes OnClickButton put the target back at its old parent and sibling slot,
 * remove its own listener, hide the guide and run the optional callback. Each call adds the click
 * listener once and the click removes it, so calls and clicks pair up.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Base.Util;

namespace Tutorial
{
	/// <summary>
	/// チュートリアル矢印ガイド
	/// </summary>
	public class TapGuidance : MonoBehaviour
	{
		/// <summary>
		/// 方向の定義
		/// </summary>
		public enum Direction
		{
			/// <summary> 上 </summary>
			Upper,
			/// <summary> 下 </summary>
			Bottom,
			/// <summary> 右下 </summary>
			BottomRight,
			/// <summary> 左下 </summary>
			BottomLeft,
			/// <summary> 右上 </summary>
			UpperRight,
			/// <summary> 左上 </summary>
			UpperLeft,
		}

		/// <summary>
		/// 方向の情報クラス
		/// </summary>
		[Serializable]
		public class ArrowInfo
		{
			/// <summary> 矢印のスプライト </summary>
			public Sprite	sprite;
			/// <summary> 矢印の方向 </summary>
			public Vector2	direction;
		}

		/// <summary>
		/// 矢印情報リスト
		/// </summary>
		[SerializeField]
		private ArrowInfo[] arrowInfo = new ArrowInfo[Enum.GetNames(typeof(Direction)).Length];

		/// <summary> 矢印のスプライト </summary>
		[SerializeField]
		private Image arrow;
		/// <summary> タッチイベント中にフォーカスされるボタン </summary>
		[SerializeField]
		private Image focus;

		/// <summary> 対象オブジェクトの親 </summary>
		private Transform targetParent;
		/// <summary> 対象オブジェクトの元の兄弟順 </summary>
		private int targetSiblingIndex;
		/// <summary> 対象オブジェクト </summary>
		private Transform target;
		/// <summary> 次のチュートリアルに進むアクション </summary>
		private Action onClose;
		/// <summary> 対象オブジェクトに付与しているボタンコンポーネント </summary>
		private Button button;
		/// <summary> 矢印の挙動コンポーネント </summary>
		private Cursor cursor;

		/// <summary>
		/// チュートリアル用タップガイドの設定
		/// </summary>
		/// <param name="target">対象オブジェクト</param>
		/// <param name="position">対象オブジェクトの矢印座標</param>
		/// <param name="direction">対象オブジェクトの矢印方向</param>
		/// <param name="focusSize">フォーカスサイズ</param>
		/// <param name="onClose">対象オブジェクトタップ後のアクション</param>
		public void SetTapGuidance(Transform target, Vector2 position, Direction direction, Vector2 focusSize, Action onClose = null)
		{
			this.gameObject.SetActive(true);

			this.target = target;
			this.onClose = onClose;
			// Takes the first Button found on the target or its children, and that button's click
			// is what ends the guide.
			this.button = target.GetComponentInChildren<Button>();
			this.button.onClick.AddListener(this.OnClickButton);
			// Parent and sibling index are saved before the reparent below, because SetParent
			// would otherwise lose where the target belonged; OnClickButton restores both.
			this.targetParent = target.parent;
			this.targetSiblingIndex = target.GetSiblingIndex();
			target.SetParent(this.transform, false);
			// As the first child, the target is drawn before this object's other children.
			target.SetAsFirstSibling();
			// The enum value indexes arrowInfo, whose length equals the number of Direction names;
			// for example, BottomRight (2) picks the third entry.
			int d = (int)direction;
			arrow.sprite = arrowInfo[d].sprite;
			arrow.SetNativeSize();
			// Only x and y come from position, so the arrow keeps its current z.
			Vector3 arrowPosition = this.arrow.transform.position;
			arrowPosition.x = position.x;
			arrowPosition.y = position.y;
			this.arrow.transform.position = arrowPosition;
			cursor = this.arrow.GetComponent<Cursor>();
			cursor.SetDirection(arrowInfo[d].direction);

			this.focus.transform.position = this.button.transform.position;
			this.focus.rectTransform.sizeDelta = focusSize;
		}

		/// <summary>
		/// 対象オブジェクトタップ後のアクション
		/// </summary>
		private void OnClickButton()
		{
			// 初期値に戻す
			target.SetParent(targetParent, false);
			target.SetSiblingIndex(targetSiblingIndex);
			button.onClick.RemoveListener(OnClickButton);
			this.gameObject.SetActive(false);
			
			if (onClose != null) {
				onClose();
			}
		}

		/// <summary>
		/// 更新
		/// </summary>
		private void Update()
		{
			// Copied every frame so the focus stays on the button if it moves; Update only runs
			// while the guide is active.
			this.focus.transform.position = this.button.transform.position;
		}
	}
}
