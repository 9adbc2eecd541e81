/*
 * Runs the options screen: it loads saved settings into the on-screen controls, keeps the SaveData
 * singleton in step as the player changes them, and writes everything back when the screen is
 * disabled. LoadAssets calls Setup, which reads SaveData and repaints each button group, so the
 * controls show saved values before the screen is used. Volume sliders apply to SoundManager at
 * once. The resolution switch runs as a fade coroutine, and isFade blocks the back key while it
 * runs. Save pushes the notice flags to storage and sets the Tapjoy push state from the admin
 * flag.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Game.Core.Ui;
using Tutorial;
using Base.Ui;
using Game.Util;
using Game.Sound;
using Game.Core.Net;
using TapjoyUnity;

namespace Option
{
	public class OptionScene : BaseMenuScene ,IEscapeHandler
	{
		/// <summary>
		/// These strings are the values recorded in the Tapjoy cohort variable by
		/// SetOperationPushOn and SetOperationPushOff.
		/// </summary>
		public static string operationPushOn = "operationPushOn" ;
		public static string operationPushOff = "operationPushOff" ;
		/// <summary>
		/// Turns Tapjoy push notifications on and records operationPushOn in the cohort slot, so
		/// the analytics value follows the push state.
		/// </summary>
		public static void SetOperationPushOn( ){
			Tapjoy.SetPushNotificationDisabled( false );
			Analytics.SetTapjoyCohortVariable( Analytics.OPERATION_PUSH_INDEX , operationPushOn );
		}

		public static void SetOperationPushOff( ){
			Tapjoy.SetPushNotificationDisabled( true );
			Analytics.SetTapjoyCohortVariable( Analytics.OPERATION_PUSH_INDEX , operationPushOff );
		}



		//ヘルプID

		enum HELP_ID
		{
			HELP_OPTION,
			HELP_OPERATE,
			HELP_SOUND,
			HELP_NOTICE,
		}
		public enum NOTICE_BUTTON_TYPE
		{
			ACTION,
			TRAINING,
			TRISURE,
			ADMIN,
			MAX
		}

		/// <summary>
		/// Indexed by NOTICE_BUTTON_TYPE; Setup and Save use the fixed indices 0 to 3, which must
		/// stay in the same order as the enum values.
		/// </summary>
		private bool[] mNoticeFlags = new bool[(int)NOTICE_BUTTON_TYPE.MAX];

		// flick button
		[SerializeField] private Button flickButton;
		[SerializeField] private Button tapButton;
		[SerializeField] private Sprite flickSpriteOn;
		[SerializeField] private Sprite flickSpriteOff;
		[SerializeField] private Sprite tapSpriteOn;
		[SerializeField] private Sprite tapSpriteOff;

		[SerializeField] private Button assistOffButton;
		[SerializeField] private Button assistSemiAutoButton;
		[SerializeField] private Button assistAutoButton;

		/// <summary>
		/// Index 1 is the sprite for the selected level and index 0 the unselected one, as
		/// SetAutoControlLevel picks them.
		/// </summary>
		[SerializeField] private Sprite[] assistOffImages = new Sprite[2];
		[SerializeField] private Sprite[] assistSemiAutoImages = new Sprite[2];
		[SerializeField] private Sprite[] assistAutoImages = new Sprite[2];

		[SerializeField] private GameObject flickArrow;
		[SerializeField] private GameObject tapArrow;

		//通知button,sprite
		[SerializeField]private Sprite noticeOn;
		[SerializeField]private Sprite noticeOff;


		[SerializeField]private Image action;
		[SerializeField]private Image training;
		[SerializeField]private Image trisure;
		[SerializeField]private Image admin;

		//volume
		[SerializeField] private Slider bgmSlider;
		[SerializeField] private Slider seSlider;

		[SerializeField] private Sprite tapSoundOn;
		[SerializeField] private Sprite tapSoundOff;

		[SerializeField] private Image bgmTapIcon;
		[SerializeField] private Image seTapIcon;

		[SerializeField] private Button savingButton;
		[SerializeField] private Sprite savingOnSprite;
		[SerializeField] private Sprite savingOffSprite;

		[SerializeField] private Button highQualityButton;
		[SerializeField] private Sprite highQualityOnSprite;
		[SerializeField] private Sprite highQualityOffSprite;

		[SerializeField] private ScrollRect srollView;
		[SerializeField] private GameObject upArrow;
		[SerializeField] private GameObject downArrow;
		/// <summary>
		/// Set once in Start and used every frame by UpdateArrows to work out the lowest scroll
		/// position.
		/// </summary>
		private float viewHeight;

		//fadeアウト中かどうか
		private bool isFade = false;

		#region 関数

		void Start()
		{
			viewHeight = srollView.GetComponent<RectTransform>().sizeDelta.y;
		}

		// update
		void Update()
		{
			UpdateArrows();
		}

		public override IEnumerator LoadAssets()
		{
			// Setup runs here, not in Start, so the controls are filled before the scene is shown.
			Setup();
			yield return null;
		}
	
		public override void OnActivate()
		{
			base.OnActivate();

			// Clears any ticker message left by the previous screen each time this scene becomes
			// active.
			TickerController.RemoveTickerMessage();
		}

		private void Setup()
		{
			SaveData s = SaveData.GetInstance();

			// SetButtonMode also writes the value back to SaveData, which is harmless here because
			// it is the value just read.
			SetButtonMode(SaveData.GetInstance().isTouchLaneChange);

			mNoticeFlags [0] = SaveData.GetInstance().enabledNoticeActionPoint;
			mNoticeFlags [1] = SaveData.GetInstance().enabledNoticeTraining;
			mNoticeFlags [2] = SaveData.GetInstance().enabledNoticeTrisure;
			mNoticeFlags [3] = SaveData.GetInstance().enabledNoticeAdmin;

			setNoticeButton(NOTICE_BUTTON_TYPE.ACTION);
			setNoticeButton(NOTICE_BUTTON_TYPE.TRAINING);
			setNoticeButton(NOTICE_BUTTON_TYPE.TRISURE);
			setNoticeButton(NOTICE_BUTTON_TYPE.ADMIN);

			bgmSlider.value = SaveData.GetInstance().bgmVolume;
			seSlider.value = SaveData.GetInstance().seVolume;

			// Both arrows start hidden whatever mode is loaded.
			flickArrow.SetActive(false);
			tapArrow.SetActive(false);

			setSliderIconBgm();
			setSliderIconSe();
			// SaveData stores low resolution, so the flag is inverted to get the high-quality
			// state the buttons expect.
			SetupDisplayResolutionButtons(!s.isLowResolution);
			SetAutoControlLevel ( s.autoLevel );
		}

		/// <summary>
		/// Called when [click back].
		/// </summary>
		public void OnClickBack()
		{
			GoBackScene(false);
		}

		public void OnClickHelp()
		{
			HelpScreen.Instance.Open(Tutorial.HelpScreen.Timing.Option, null, false);
		}
	
		public bool OnEscape()
		{
			// Back is ignored unless this scene is active and in front, and while a resolution
			// fade is running.
			if (!IsActiveAndFront())
			{
				return false;
			}
			if (isFade)
			{
				return false;
			}
			GoBackScene(false);
			return true;
		}

		/// <summary>
		/// Save this instance.
		/// </summary>
		public void Save()
		{
			SaveData s = SaveData.GetInstance();

			// Slider values are cut to int, e.g. 37.8 is stored as 37.
			s.bgmVolume = (int)(this.bgmSlider.value);
			s.seVolume = (int)(this.seSlider.value);
			s.enabledNoticeActionPoint = mNoticeFlags[0];
			s.enabledNoticeTraining = mNoticeFlags[1];
			s.enabledNoticeTrisure = mNoticeFlags[2];
			s.enabledNoticeAdmin = mNoticeFlags[3];

			// Only the admin flag (index 3) is tied to the Tapjoy push setting; the other flags
			// are only stored.
			if( mNoticeFlags[3] ){
				SetOperationPushOn( );
			}
			else{
				SetOperationPushOff( );
			}
			SaveData.GetInstance().Save();
		}
		private void OnDisable()
		{
			// Saving on disable keeps changes however the screen is left, including by the back
			// button or the escape key.
			Save();
		}

		void UpdateArrows()
		{
			Vector2 anchoredPosition = srollView.content.anchoredPosition;
			// The up arrow shows once the content has been scrolled down at all.
			upArrow.SetActive(anchoredPosition.y > 0);
			// For example, with content height 1200 and view height 800, the down arrow shows
			// while the content position is below 400.
			downArrow.SetActive(anchoredPosition.y < srollView.content.sizeDelta.y - viewHeight);
		}

		// スライド移動ボタンクリックイベント
		public void OnClickFlickMode()
		{
			SetButtonMode(false);
		}
		public void OnClickTapMode()
		{
			SetButtonMode(true);
		}

		void SetButtonMode(bool isTouch)
		{
			// スライド移動ボタン押下時
			SaveData.GetInstance().isTouchLaneChange = isTouch;
			// The button for the mode now in use is disabled and shows its On sprite. With flick
			// chosen (isTouch false), the flick button is disabled and the tap button stays
			// clickable.
			flickButton.interactable = isTouch;
			tapButton.interactable = !isTouch;

			flickButton.image.sprite = isTouch ? flickSpriteOff : flickSpriteOn;
			tapButton.image.sprite = isTouch ? tapSpriteOn : tapSpriteOff;
		}


		//***********************************************
		/// <summary>
		/// Ons the valueバーを動かした時 変更.
		/// </summary>
		public void onValueChangeBgm()
		{
			SaveData.GetInstance().bgmVolume = (int)(bgmSlider.value);
			// The slider value is divided by 100 for the sound manager, e.g. 50 becomes 0.5.
			SoundManager.GetInstance().SetBgmVolume(bgmSlider.value / 100.0f);
			setSliderIconBgm();
		}
		void setSliderIconBgm()
		{
			// The icon shows off only when the value cuts to 0, so 0.9 still shows the off icon.
			if((int)bgmSlider.value > 0)
			{
				bgmTapIcon.sprite = tapSoundOn;
			}
			else
			{
				bgmTapIcon.sprite = tapSoundOff;
			}
		}
		public void OnClickSliderIcon()
		{
			SoundPlayer.PlaySe(SoundConstants.SE_BUTTON02, false);
		}
		public void onValueChangeSe()
		{
			SaveData.GetInstance().seVolume = (int)(seSlider.value);
			SoundManager.GetInstance().SetSeVolume(seSlider.value / 100.0f);
			setSliderIconSe();
		}
		void setSliderIconSe()
		{
			if ((int)seSlider.value > 0)
			{
				seTapIcon.sprite = tapSoundOn;
			}
			else
			{
				seTapIcon.sprite = tapSoundOff;
			}
		}



		//通知button 無効、有効
		public void onClickNotice(int type)
		{
			SoundPlayer.PlaySe(SoundConstants.SE_BUTTON02, false);

			// Flips the flag for the tapped button; type must be 0 to 3, the NOTICE_BUTTON_TYPE
			// index.
			if (!mNoticeFlags[type])
			{
				mNoticeFlags[type] = true;
			}
			else
			{
				mNoticeFlags[type] = false;
			}

			setNoticeButton((NOTICE_BUTTON_TYPE)type);

			// HELP_NOTICE has the value 3, the same as ADMIN, so only the admin toggle saves right
			// away and so updates Tapjoy push at once.
			if ((HELP_ID)System.Enum.ToObject(typeof(HELP_ID), type) == HELP_ID.HELP_NOTICE)
			{
				Save();
			}
		}

		//通知ボタン
		private void setNoticeButton(NOTICE_BUTTON_TYPE enumType)
		{
			Image image = null;

			switch (enumType)
			{
				case NOTICE_BUTTON_TYPE.ACTION:
				image = action;
				break;

				case NOTICE_BUTTON_TYPE.TRAINING:
				image = training;
				break;

				case NOTICE_BUTTON_TYPE.TRISURE:
				image = trisure;
				break;

				case NOTICE_BUTTON_TYPE.ADMIN:
				image = admin;
				break;
			}

			// A type with no matching image, such as MAX, leaves everything unchanged.
			if (image == null)
			{
				return;
			}

			Debug.Log("enumType" + enumType);


			if (mNoticeFlags[(int)enumType])
			{
				image.sprite = noticeOn;
			}
			else
			{
				image.sprite = noticeOff;
			}
		}


		public void OnClickSaving()
		{
			StartCoroutine(SetDisplayResolution(false));
		}
		public void OnClickHighQuality()
		{
			StartCoroutine(SetDisplayResolution(true));
		}

		void SetupDisplayResolutionButtons(bool high)
		{
			// In high quality the saving button stays clickable with its Off sprite and the
			// high-quality button is disabled with its On sprite; low resolution is the reverse.
			savingButton.image.sprite = high ? savingOffSprite : savingOnSprite;
			highQualityButton.image.sprite = high ? highQualityOnSprite : highQualityOffSprite;
			savingButton.interactable = high;
			highQualityButton.interactable = !high;
		}

		IEnumerator SetDisplayResolution(bool high)
		{
			// isFade stays true from fade-out to fade-in so that OnEscape cannot leave the scene
			// mid-change.
			isFade = true;
			yield return ScreenView.FadeOut(0.1f);
			ScreenUtil.SetScreenResolution(high);
			// The half-second wait falls between the resolution change and the frame-rate change
			// while the screen is faded out.
			yield return new WaitForSeconds(0.5f);
			ScreenUtil.SetFrameRate(high);

			SaveData.GetInstance().isLowResolution = !high;
			SetupDisplayResolutionButtons(high);

			yield return ScreenView.FadeIn(0.1f);
			isFade = false;
		}
		// 補助発動　ON/OFF　クリックイベント
		public void OnClickAutoControl( int level )
		{
			SetAutoControlLevel ( level );
		}

		private void SetAutoControlLevel ( int level )
		{
			SaveData.GetInstance().autoLevel = level;
			// The chosen level's button is disabled and gets image index 1; the other two stay
			// clickable with index 0.
			assistOffButton.interactable = !( level == SaveData.ASSIST_OFF );
			assistSemiAutoButton.interactable =  !( level == SaveData.ASSIST_SEMIAUTO );
			assistAutoButton.interactable =  !( level == SaveData.ASSIST_AUTO );
			assistOffButton.image.sprite = assistOffImages[ level == SaveData.ASSIST_OFF ? 1 : 0 ];
			assistSemiAutoButton.image.sprite = assistSemiAutoImages[ level == SaveData.ASSIST_SEMIAUTO ? 1 : 0 ];
			assistAutoButton.image.sprite = assistAutoImages[ level == SaveData.ASSIST_AUTO ? 1 : 0 ];
		}
		#endregion
	}
}
