/*
 * Shows error dialogs for the friend race menu, chosen by an ERROR_TEXT_INDEX value. The enum
 * value indexes parallel arrays of title and detail strings. Setup clears every text label, then
 * routes the detail text into one of three label groups depending on the error. It shows either
 * Yes and No buttons or a single OK button. Start installs the close callback, which calls the
 * menu's OnClickMoveFarm when the dialog closes with result 1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace FriendRaceMenu
{
    public class RaceMenuErrorDialog : YesNoDialog
    {

		/// <summary>
		/// Each value is cast to int and used as an index into TITLE, DETAIL_TEXT_TITLE,
		/// DETAIL_TEXTT and DETAIL_TEXTT2. All four arrays must keep seven entries in this same
		/// order.
		/// </summary>
		public			enum ERROR_TEXT_INDEX
		{
			IS_TRAINING = 0,					// 自主トレ中
			IS_ROOM_UNFIND,						// ルームが見つからない
			IS_MEMBER_MAX,						// メンバー数が最大に達している
			IS_RACE_START_ERROR,				// ルームにあるアプリケーションがレース開始に失敗した
			IS_RACE_HOST_DOWN,					// マッチングしたホストが解散した
			IS_TIMEOUT,							// 通信タイムアウト
			CONNECT_ERROR,						// 通信エラー（切断）
		}

		/// <summary>
		/// One title per enum value, aligned by index. IS_ROOM_UNFIND (1) gets an input-error
		/// title, while the room, host and network errors share a matching-error title.
		/// </summary>
		private static readonly string[] TITLE = {
			"レース出走不可",
			"入力エラー",
			"マッチングエラー",
			"エラー",
			"マッチングエラー",
			"マッチングエラー",
			"マッチングエラー"
		};
		/// <summary>
		/// Read only in Setup's final branch, that is for IS_ROOM_UNFIND, IS_TIMEOUT and
		/// CONNECT_ERROR. The entries at the other indexes are never shown.
		/// </summary>
		private static readonly string[] DETAIL_TEXT_TITLE = 
		{
			"チーム内に自主トレを完了していないキャラがいます。",
			"入力された内容に誤りがあります。",
			string.Empty,
			string.Empty,
			string.Empty,
			"\n<color=#005775>通信タイムアウトしました。</color>",
			"\n<color=#005775>通信エラーが発生しました。</color>",
			
		};

		/// <summary>
		/// Which label gets an entry depends on the error. IS_TRAINING and IS_RACE_HOST_DOWN go to
		/// TrainingText, IS_MEMBER_MAX and IS_RACE_START_ERROR go to MaxText, and the rest go to
		/// DetailTextt1.
		/// </summary>
		private static readonly string[] DETAIL_TEXTT = 
		{
			"<color=red>チーム内に自主トレを完了していないキャラがいます。</color>\n\n<color=#004860>このチームをレースに出走させるには、\nファーム画面でチーム内メンバーの自主トレを完了させるか、\nメンバーの入れ替えを行ってください。\n\nファーム画面に進みますか？</color>",

			// 入力したルームIDが見つからない
			" 入力したIDのルームが見つかりません。\n正しいIDを入力してください。",
			// メンバー数が最大に達している
			"ごめんなさい。\nルームが満室になっているか、\nすでにレースが開始または終了しています。",

			// レース開始に失敗した
			"レースを開始できませんでした。\nフレンド対戦メニューに戻ります。",

			// マッチングホストがオーナーが退室した
			"\n\n<color=#004860>オーナーが退室したため\nルームを解散しました。\nフレンド対戦メニューに戻ります。</color>",
			
			// 通信タイムアウト
			string.Empty,

			// 通信エラー
			string.Empty,
		};

		/// <summary>
		/// Every entry is empty, so DetailText12 ends up cleared for every error index.
		/// </summary>
		private static readonly string[] DETAIL_TEXTT2 = 
		{
			string.Empty,
			string.Empty,
			string.Empty,
			string.Empty,
			string.Empty,
			string.Empty,
			string.Empty,
		};
		
		[SerializeField]
		private Text            TitleText;
        [SerializeField]
        private Text            DetailTitleText;
        [SerializeField]
        private Text            DetailTextt1;
        [SerializeField]
        private Text            DetailText12;
        [SerializeField]
        private Text		    MaxText;

        [SerializeField]
        private Button          YesButton;
        [SerializeField]
        private Button          NoButton;
        [SerializeField]
        private Button          OkButton;

		/// <summary>
		/// Menu that handles the Yes choice of the training error.
		/// </summary>
		[SerializeField]
		private FriendRaceMenu	friendRaceMenu;

		[SerializeField]
		private Text			TrainingText;

		// Use this for initialization
		void Start()
		{
			// Yes選択時の動作
			onClose = (o) =>
			{
				// Result 1 is treated as Yes. Any other result closes the dialog with no further
				// action. The callback exists only once Start has run.
				if( o == 1 )
				{
					this.friendRaceMenu.OnClickMoveFarm();
				}
			};
		}

		// Update is called once per frame
		void Update()
		{

		}

        public void  Setup( ERROR_TEXT_INDEX id )
        {
            // All detail labels are cleared first, because each branch below fills only some of
            // them. Without this, text from a previous Setup would stay visible.
            this.DetailTitleText.text   = string.Empty;
            this.DetailTextt1.text      = string.Empty;
            this.DetailText12.text      = string.Empty;
			this.TrainingText.text		= string.Empty;
			this.MaxText.text			= string.Empty;

            // 共通の文言
            this.TitleText.text         = TITLE[(int)id];

            // 個別の文言
            if( id == ERROR_TEXT_INDEX.IS_TRAINING ||
				id == ERROR_TEXT_INDEX.IS_RACE_HOST_DOWN )
            {
                this.TrainingText.text = DETAIL_TEXTT[ (int)id ];
            }
			else if( id == ERROR_TEXT_INDEX.IS_MEMBER_MAX || id == ERROR_TEXT_INDEX.IS_RACE_START_ERROR)
			{
				this.MaxText.text = DETAIL_TEXTT[ (int)id ];
			}
			else
            {
                this.DetailTitleText.text   = DETAIL_TEXT_TITLE[ (int)id ];
                this.DetailTextt1.text      = DETAIL_TEXTT[ (int)id ];
                this.DetailText12.text      = DETAIL_TEXTT2[ (int)id ];
            }

            // All three buttons are hidden before Init runs. Only the ones needed for this error
            // are turned back on after it.
            YesButton.gameObject.SetActive(false);
            NoButton.gameObject.SetActive(false);
            OkButton.gameObject.SetActive(false);

            Init();

            // エラー文言ごとの設定
            if( id == ERROR_TEXT_INDEX.IS_TRAINING )
            {
                // 自主トレ中
                YesButton.gameObject.SetActive(true);
                NoButton.gameObject.SetActive(true);
            }
            else
            {
                OkButton.gameObject.SetActive(true);
            }
        }
    }
}
