/*
 * Shows a paged set of tip images chosen by Timing. Open activates the panel and darkens the
 * background image with backgroundColor, remembering its previous color. It then hides every page
 * node, fills as many nodes as the selected HelpId lists with images from AssetData, resets the
 * scroll and disables OK. Update enables OK once the scroll reaches the last page. OK or the back
 * key restores the background, hides the panel and runs the close callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Game.Core;
using Game.Core.Data;
using Base.Util;
using Base.Ui;

namespace Tutorial
{
	public class Tips : MonoBehaviour, IEscapeHandler
	{
		/// <summary>
		/// Tips画像リスト
		/// </summary>
		[Serializable]
		public class HelpId
		{
			public int[] imageIds;
		}

		/// <summary>
		/// Tips表示Timingの定義
		/// (値はTutorilaDataのUseから)
		/// </summary>
		[SerializeField]
		public enum Timing
		{
			/// <summary>
			/// Each value's position indexes helpIds, whose length equals the enum count; for
			/// example, AboutTheTeam uses helpIds[0].
			/// </summary>
			AboutTheTeam,
			AreaAndRacePoints,
			RaceRules,
			StartDash,
			Boost,
			LaneMovement,
			TeamConfirmation,
			AutonomousTray,
			LevelUp,
			RankUp,
			Gacha,
			FourHighCapacityValue,
			Battle
		}

		/// <summary>
		/// フリック案内リスト
		/// </summary>
		[SerializeField]
		private UnityEngine.UI.Image[] nodes;

		/// <summary>
		/// ヘルプ情報リスト
		/// </summary>
		[SerializeField]
		private HelpId[] helpIds = new HelpId[Enum.GetNames (typeof(Timing)).Length];

		/// <summary>
		/// 背景
		/// </summary>
		[SerializeField]
		private Color backgroundColor = new Color (0.0f, 0.0f, 0.0f, 0.5f);

		/// <summary> OKボタン </summary>
		[SerializeField]
		private Button okButton;

		/// <summary>
		/// ページスクロールスクリプト
		/// </summary>
		[SerializeField]
		private PageScrollRect pageScrollRect;

		/// <summary>
		/// 背景用画像
		/// </summary>
		[SerializeField]
		private Image block;

		/// <summary>
		/// 次のページに進んだか
		/// </summary>
		private bool isNext;
		/// <summary>
		/// データナンバー
		/// </summary>
		private int dataNumber;
		/// <summary>
		/// 次に処理するアクション
		/// </summary>
		private Action onClose;
		/// <summary>
		/// 始めの背景色
		/// </summary>
		private Color blockColor;

		/// <summary>
		/// Tips表示開始
		/// </summary>
		/// <param name="timing">Tips表示Timingを指定</param>
		/// <param name="onClose">次に処理するアクション</param>
		public bool Open(Timing timing, Action onClose = null)
		{
			this.gameObject.SetActive (true);

			this.blockColor = this.block.color;
			this.block.color = this.backgroundColor;

			Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_POPUP01);

			this.dataNumber = (int)timing;
			this.onClose = onClose;
			for(int j = 0; j < nodes.Length; j++)
			{
				this.nodes[j].gameObject.SetActive(false);
			}
			// Page i shows imageIds[i], so the number of visible pages equals the list length, and
			// nodes needs at least that many entries.
			for (int i = 0; i < helpIds[this.dataNumber].imageIds.Length; i++) {
				int id = helpIds [this.dataNumber].imageIds [i];
				this.nodes[i].sprite = AssetData.GetTips (id);
				this.nodes[i].gameObject.SetActive(true);
			}

			this.pageScrollRect.Reset();

			this.okButton.interactable = false;

			this.isNext = false;

			return true;
		}

		/// <summary>
		/// OKボタンのクリックイベント
		/// </summary>
		public void OnClickOkButton()
		{
            this.block.color = this.blockColor;
            this.gameObject.SetActive(false);

            if (this.onClose != null)
			{
				this.onClose();
			}
		}

		public bool OnEscape()
		{
			// The back key behaves like OK and always reports the key as handled.
			OnClickOkButton();
			return true;
		}

		void Update()
		{
			// isNext makes this fire once per Open. With three images it fires when NowPageNumber
			// reaches 2; with an empty list the limit is -1, so it fires on the first frame.
			if (!this.isNext && this.pageScrollRect.NowPageNumber >= this.helpIds[this.dataNumber].imageIds.Length - 1) {
				this.okButton.interactable = true;
				this.isNext = true;
			}
		}
	}
}
