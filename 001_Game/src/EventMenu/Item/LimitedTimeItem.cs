/*
 * Shows one banner row in the limited-time event list. Init(info, ...) copies a LimitedTimeInfo
 * into the widgets: countdown or switching-time display, clear and complete marks, duration label
 * variant, info button, key-icon overlay and open-hours text. The parameterless Init, also run
 * from Awake, blanks the row and clears the info so Update does nothing. While an info is bound,
 * Update refreshes the campaign label from server time, recomputes the play condition for Day
 * entries and rewrites the countdown text every frame. Clicks play a sound and forward to the
 * callbacks; the info button first fetches news to find the page URL.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Game.Core.Net;
using System;
using Game.Core.Data;
using Game.Sound;

namespace EventMenu.Item
{
	public class LimitedTimeItem : MonoBehaviour
	{
		[SerializeField]	private Text			itemValidTimeText;
		[SerializeField]	private GameObject		itemValidTime;
		[SerializeField]	private GameObject		swichingTime;
		[SerializeField]	private GameObject		campaign;
		[SerializeField]	private Image			campaignImage;
		[SerializeField]	private GameObject		newMark;
		[SerializeField]	private Image			keyIcon;
		[SerializeField]	private GameObject		message;
		[SerializeField]	private Text			eventDuration;
		[SerializeField]	private Text			eventDurationEndless;
		[SerializeField]	private Image			eventBanner;
		[SerializeField]	private Text			eventStatement;
		[SerializeField]	private Button			infomation;
		[SerializeField]	private Text			openTitle;
		[SerializeField]	private Text			textTime;
		[SerializeField]	private GameObject		clearMark;
		[SerializeField]	private GameObject		completeMark;

		[SerializeField]	private Color			darkness = new Color(0.5f, 0.5f, 0.5f, 1.0f);

							/// <summary>
							/// Supplied by Init; either may be null, and each use checks before
							/// calling.
							/// </summary>
							private Action<Info.LimitedTimeInfo>		onClickBanner;
							private Info.LimitedTimeInfo				limitedTimeInfo;
							private Action								onWebView;
		public void Init(Info.LimitedTimeInfo limitedTimeInfo, Action<Info.LimitedTimeInfo> onClickBanner, Action onWebView)
		{
			this.limitedTimeInfo	= limitedTimeInfo;
			this.onClickBanner		= onClickBanner;
			this.onWebView			= onWebView;

			// 制限時間無し
			if(limitedTimeInfo.ItemValidTime == null)
			{
				// No time limit: all countdown widgets are hidden and only the new mark depends on
				// the info.
				itemValidTime.SetActive(false);
				itemValidTimeText.gameObject.SetActive(false);
				swichingTime.SetActive(false);
				newMark.SetActive(limitedTimeInfo.IsNewMark);
			}
			else
			{
				// 切替時間
				if(limitedTimeInfo.EventCategory == Info.LimitedTimeInfo.Category.Day && (0 <= ServerDateTime.Now.CompareTo(limitedTimeInfo.EventStartTime) && ServerDateTime.Now.CompareTo(limitedTimeInfo.EventEndTime) <= 0))
				{
					// A Day entry inside its start–end window, bounds inclusive, shows the
					// switching-time widget instead of the valid-time one and hides the new mark
					// even when IsNewMark is set.
					itemValidTime.SetActive(false);
					swichingTime.SetActive(true);
					itemValidTimeText.gameObject.SetActive(true);
					newMark.SetActive(false);
				}
				// 切替時間以外
				else
				{
					itemValidTime.SetActive(true);
					swichingTime.SetActive(false);
					itemValidTimeText.gameObject.SetActive(true);
					newMark.SetActive(limitedTimeInfo.IsNewMark);
				}
			}

			// The complete mark takes precedence, so the clear mark shows only when cleared and
			// not complete. The null-checking SetActive lets a prefab without these marks still
			// work.
			SetActive(clearMark, limitedTimeInfo.IsClearMark && !(limitedTimeInfo.IsCompleteMark));
			SetActive(completeMark, limitedTimeInfo.IsCompleteMark);

			eventBanner.enabled		= true;
			eventStatement.text		= limitedTimeInfo.EventStatement;
			eventDuration.text		= limitedTimeInfo.EventDuration;
			eventDurationEndless.text	= limitedTimeInfo.EventDuration;
			// An end year at or past this threshold counts as endless: the endless label replaces
			// the dated one and the open title is hidden.
			if (limitedTimeInfo.EventEndTime.Year >= 2050)
			{
				eventDuration.gameObject.SetActive(false);
				eventDurationEndless.gameObject.SetActive(true);
				openTitle.gameObject.SetActive(false);
			}
			else if (limitedTimeInfo.Kind == 1)
			{
				eventDuration.gameObject.SetActive(false);
				eventDurationEndless.gameObject.SetActive(true);
				openTitle.gameObject.SetActive(false);
			}
			else
			{
				eventDuration.gameObject.SetActive(true);
				eventDurationEndless.gameObject.SetActive(false);
				openTitle.gameObject.SetActive(true);
			}
			eventBanner.sprite		= limitedTimeInfo.Banner;
			// "0" is treated like null, meaning no news is attached.
			if (limitedTimeInfo.Infomation == null || limitedTimeInfo.Infomation == "0")
			{
				infomation.gameObject.SetActive(false);
			}
			else
			{
				infomation.gameObject.SetActive(true);
			}
			SetKeyIcon();
			SetValidTimeText(limitedTimeInfo.ItemValidTime);
			// Integer division truncates, so an OpenSecond of 7199 displays as 1.
			textTime.text = (limitedTimeInfo.OpenSecond / 3600).ToString() + "時間";
		}

		public void OnClickBanner()
		{
			// The sound plays only when a handler is set, so a row without a callback stays
			// silent.
			if(onClickBanner != null)
			{
				SoundPlayer.PlaySe(SoundConstants.SE_BUTTON, false);
				onClickBanner(limitedTimeInfo);
			}
		}

		public void OnClickInfomation()
		{
			SoundPlayer.PlaySe(SoundConstants.SE_BUTTON, false);		
			// Common menu buttons are disabled before the news lookup coroutine starts for this
			// entry's Infomation id.
			CommonMenuScene.GetInstance().SetCommonButton(false);
			StartCoroutine(GetNewsInfo( limitedTimeInfo.Infomation ));
		}		


		/// <summary>
		/// Returns the row to its empty state. Clearing limitedTimeInfo makes Update return at once
		/// until the other Init binds new data.
		/// </summary>
		public void Init()
		{
			limitedTimeInfo			= null;
			eventBanner.enabled		= false;
			keyIcon.gameObject.SetActive(false);
			message.SetActive(false);
			campaign.SetActive(false);
			newMark.SetActive(false);
			SetActive(clearMark, false);
			SetActive(completeMark, false);
			itemValidTime.SetActive(false);
			itemValidTimeText.gameObject.SetActive(false);
			swichingTime.SetActive(false);
			infomation.gameObject.SetActive(false);

			eventDuration.text		= string.Empty;
			eventStatement.text		= string.Empty;
			eventDurationEndless.text = string.Empty;
		}

		private void Awake()
		{
			Init();
		}

		private void Update()
		{
			if(limitedTimeInfo == null)
			{
				return;
			}

			// キャンペーン
			if(limitedTimeInfo.IsCampaign)
			{
				// 現在がキャンペーン期間より前
				if(ServerDateTime.Now.CompareTo(limitedTimeInfo.CampaignStartPeriod) < 0)
				{
					campaign.SetActive(false);
				}
				// 現在がキャンペーン期間より後
				else if(ServerDateTime.Now.CompareTo(limitedTimeInfo.CampaignEndPeriod) > 0)
				{
					campaign.SetActive(false);
				}
				// 現在がキャンペーン期間中
				else
				{
					campaign.SetActive(true);

					// The label sprite is fetched again every frame for as long as the campaign is
					// running.
					campaignImage.sprite = AssetData.GetCampaignLabel(limitedTimeInfo.CampaignImagePath);
				}
			}
			else
			{
				campaign.SetActive(false);
			}

			if(limitedTimeInfo.EventCategory == Info.LimitedTimeInfo.Category.Day)
			{
				// Starts from "locked" and unlocks if the countdown widget is active or any listed
				// weekday matches today. Because the activeSelf test sits inside the loop, an
				// empty DayOfWeeks keeps it locked. Example: codes {"2","4"} on a Friday match
				// "4", so it becomes false.
				limitedTimeInfo.IsEventPlayCondition = true;
				for(int i = 0; i < limitedTimeInfo.DayOfWeeks.Length; i++)
				{
					if(itemValidTime.activeSelf || GetIsActiveDayOfWeek(limitedTimeInfo.DayOfWeeks[i]))
					{
						limitedTimeInfo.IsEventPlayCondition = false;
						break;
					}
				}

				SetKeyIcon();
			}

			// Runs after the Day recompute, so an expired countdown sets the lock again and wins
			// over the weekday result.
			SetValidTimeText(limitedTimeInfo.ItemValidTime);
		}

		// アクティプ設定（チェック付き）
		private void SetActive(GameObject go, bool value)
		{
			if(go != null)
			{
				go.SetActive(value);
			}
		}

		/// <summary>
		/// Maps DayOfWeek (0 = Sunday) to the code strings: Sunday "1", Monday "64", then halving
		/// down to Saturday "2". Only an exact string match returns true; any other string gives
		/// false.
		/// </summary>
		private bool GetIsActiveDayOfWeek(string dow)
		{
			int dayOfWeek = (int)ServerDateTime.Now.DayOfWeek;
			// 日
			if(dayOfWeek == 0 && dow == "1")
			{
				return true;
			}
			// 月
			else if(dayOfWeek == 1 && dow == "64")
			{
				return true;
			}
			// 火
			else if(dayOfWeek == 2 && dow == "32")
			{
				return true;
			}
			// 水
			else if(dayOfWeek == 3 && dow == "16")
			{
				return true;
			}
			// 木
			else if(dayOfWeek == 4 && dow == "8")
			{
				return true;
			}
			// 金
			else if(dayOfWeek == 5 && dow == "4")
			{
				return true;
			}
			// 土
			else if(dayOfWeek == 6 && dow == "2")
			{
				return true;
			}

			return false;
		}

		private void SetValidTimeText(ItemValidTime itemValidTime)
		{
			if(itemValidTime == null)
			{
				return;
			}
			// 表示時間
			float remaining = itemValidTime.GetTime() ;
			// GetTime clamps at zero and also returns zero for a timer that never ran, so both
			// count as expired.
			if (remaining <= 0.0f)
			{
				SetActiveKeyIcon();
				itemValidTimeText.text				= "時間切れ";
				limitedTimeInfo.IsEventPlayCondition	= true;
			}
			else
			{
				// Rounds up before splitting into three fields. For 3725.2 s, seconds is 3726, mi
				// = 6, then 62 remains, h = 2 and d = 1, giving "あと01:02:06". A first field above
				// 99 simply prints more digits.
				int seconds	= Mathf.CeilToInt(remaining);
				int mi = seconds % 60;
				seconds /= 60;
				int h = seconds % 60;
				int d = seconds / 60;
				itemValidTimeText.text				= "あと"+d.ToString("00") + ":" + h.ToString("00") + ":" + mi.ToString("00");
			}
		}

		/// <summary>
		/// True gives the locked look: key icon, message and darkened banner. False hides both and
		/// restores the white banner.
		/// </summary>
		private void SetKeyIcon()
		{
			if(limitedTimeInfo.IsEventPlayCondition)
			{
				SetActiveKeyIcon();
			}
			else
			{
				keyIcon.gameObject.SetActive(false);
				message.SetActive(false);
				eventBanner.color = Color.white;
			}
		}

		private void SetActiveKeyIcon()
		{
			keyIcon.gameObject.SetActive(true);
			keyIcon.sprite		= limitedTimeInfo.ItemIcon;
			message.SetActive(true);
			eventBanner.color = darkness;
		}
	
		/// <summary>
		/// Fetches the news list and finds the entry whose id equals newsId. It then sets the
		/// shared WebViewData to no title and a storage URL built from its content path, and
		/// invokes onWebView. If no id matches, nothing opens. On a failed request it records a
		/// generic exception when none is pending. HandlingException is called on every path.
		/// </summary>
		private	IEnumerator GetNewsInfo(string newsId)
		{
			NewsConnection con = new NewsConnection();
			con.Connect(true);
			// Polls once per frame until the request finishes.
			while(!(con.isDone)){ yield return null; }
			if(string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
			{
				
				NewsResponseData[] dat	= con.GetResponse().news;
				for( int i = 0 ; i<dat.Length ;i++ )
				{
					if(dat[i].id == newsId )
					{
						WebViewData wvd = UserData.GetWebViewData();
						wvd.title = WebViewData.Title.None;		// タイトルは非表示に設定
						wvd.url	= Game.Core.Net.ServerSettings.GetStorageUrl( dat[i].content_path );
						if(onWebView != null)
						{
							onWebView();
						}
						break;
					}
				}
			}
			else if(BaseSystem.GetException() == null)
			{
				BaseSystem.SetException(new Exception());
			}
			
			// 通信失敗時のアナウンス
			BaseSystem.HandlingException();			
		}
	}
}
