/*
 * Drives the arena main menu, which has two views: MAIN, showing only the player's current arena,
 * and ARENA_MAP, a scrollable list of every arena. Setup rebuilds one ArenaMapContent per arena
 * entry, stacked 570 units apart, centers the spring on the current rank and fills the trophy,
 * stamina and open-time displays. OnClickArenaImage and ReturnButton switch views through
 * SetScrollMode, which tints each entry by whether it is current, reached or not yet reached.
 * Update runs the spring and tower every frame and formats the stamina timer from
 * ArenaScene.rewardCountRemain, which SetupRewardCount seeds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Arena;
using Game.Sound;
using Game.Core.Net;
using UnityEngine.UI;

namespace Arena
{
	public class MainMenu : MonoBehaviour
	{
		/// <summary>
		/// Arena images are full white for the current arena, grey for reached ones, and near black
		/// above the highest reached rank; the centered entry's ribbon and trophy are opaque, the
		/// others partly transparent.
		/// </summary>
		private readonly Color nowRankColor = new Color(1f, 1f, 1f);
		private readonly Color notNowRankColor = new Color(0.68f, 0.68f, 0.68f);
		private readonly Color notArrivalRankColor = new Color(0.043f, 0.039f, 0.039f);
		private readonly Color nowRibbonTrophyColor = new Color(1f, 1f, 1f);
		private readonly Color notNowRibbonTrophyColor = new Color(1f, 1f, 1f, 0.588f);
		
		[SerializeField] private GameObject mainButtonsObj;
		[SerializeField] private ArenaMapContent arenaMapContent;
		[SerializeField] private Image viewPortImage;
		[SerializeField] private Transform scrollContentTransform;
		[SerializeField] private Transform towerRootTransform;
		[SerializeField] private ScrollRect scrollRect;
		[SerializeField] private ScrollRectSpring spring;
		/// <summary>
		/// Local Y the spring is held at while scrolling is off; Setup sets it so the current
		/// rank's entry is centered.
		/// </summary>
		private float scrollCenterY;

		[SerializeField] private ArenaInfo arenaInfo;
		[SerializeField] private TowerRoot towerRoot;
		[SerializeField] private Text trophyCount;
		[SerializeField] private Text rewardCount;
		[SerializeField] private GameObject[] rewardCountImages = new GameObject[5];
		[SerializeField] private GameObject rewardCountTimer;
		[SerializeField] private Text rewardCountTimerText;
		[SerializeField] private Button helpButton;
		[SerializeField] private GameObject openTime;
		[SerializeField] private Text openTimeText;
		
		[SerializeField] private Image lockMask;
		
		private List<ArenaMapContent> arenaMapContents = new List<ArenaMapContent>();
		private const  float arenaMapContentsSpace = 570f;

		private enum ViewState
		{
			MAIN,
			ARENA_MAP
		};

		private ViewState viewState;
		
		public IEnumerator Setup()
		{
			ArenaData arenaData = ArenaData.GetInstance();
			
			this.viewState = ViewState.MAIN;
			
			this.arenaInfo.gameObject.SetActive(false);
			int nowRank = ArenaData.GetCurrentArenaRank();
			
			// Entries from an earlier Setup are destroyed first, so calling Setup again does not
			// duplicate them.
			foreach(ArenaMapContent amc in arenaMapContents)
			{
				Destroy(amc.gameObject);
			}
			this.arenaMapContents.Clear();
			
			int count = 0;
			foreach (KeyValuePair<int, ArenaResponse.ArenaInfoData> pair in arenaData.arenaList)
			{
				GameObject obj = Utility.CreateGameObject(arenaMapContent.gameObject, scrollContentTransform);
				ArenaMapContent comp = obj.GetComponent<ArenaMapContent>();
				comp.Setup(pair.Value);
				// The n-th entry in enumeration order, counting from 0, goes to Y = 570 * n; e.g.
				// the third sits at 1140.
				Utility.SetLocalPositionY(obj.transform, arenaMapContentsSpace * count);
				this.arenaMapContents.Add(comp);
				count++;
			}
			
			yield return null;//一フレーム待たないとローカル座標が更新されない。

			// The negated offset of the current rank's entry; e.g. rank 3 gives -1140, matching
			// the third entry placed above.
			this.scrollCenterY = -arenaMapContentsSpace*(nowRank-1);

			// Indexes count from 0 while ranks start at 1, so rank 3 centers index 2.
			spring.Setup();
			spring.SetCenterId(nowRank - 1);
			
			towerRoot.Setup();
			
			SetupRewardCount();
			
			// arenaOpneタイム補充
			this.SetArenaOpenTime();
			
			// Starts in the main view with scrolling off, then releases the input lock.
			this.SetScrollMode(false);
			this.ScreenLock(false);
		}
		
		public void SetupRewardCount()
		{
			PlayerData playerData = UserData.GetPlayerData();
			int max = SettingMaster.Get<int>("arena_stamina_max");
			
			// A negative trophy count is clamped to 0 in the player data itself, not only in the
			// text.
			if( playerData.trophy < 0) playerData.trophy=0;
			trophyCount.text = playerData.trophy.ToString();
			
			// Seeds the recovery countdown that Update formats every frame.
			ArenaScene.GetInstance().rewardCountRemain =  playerData.nextHealArenaSeconds;
			
			// Stamina above max is wrapped in a rich-text color tag with spaced " / max";
			// otherwise it reads plainly, e.g. "3/5".
			if(max < playerData.arenaStamina)
			{
				string col = "#04E7E5";
				rewardCount.text =  string.Format("<color={0}>{1}</color>", col, playerData.arenaStamina) + " / " + max;
			}
			else
			{
				rewardCount.text = playerData.arenaStamina + "/" + max;
			}

			// Activates one image per stamina point, up to the array length; e.g. stamina 3 turns
			// on indexes 0 to 2.
			for(int i = 0; i < this.rewardCountImages.Length; i++)
			{
				this.rewardCountImages[i].SetActive(false);
				
				if(i < playerData.arenaStamina)
				{
					this.rewardCountImages[i].SetActive(true);
				}
			}

			// With more than one stamina point, every image's idle animation restarts at
			// normalized time 0 so they all play in step.
			for(int i = 0; i < this.rewardCountImages.Length; i++)
			{
				if(playerData.arenaStamina > 1 )
				{
					this.rewardCountImages[i].GetComponent<Animator>().Play( "Arenatreasure_idling", 0, 0.0f);
				}
			}
			
			// The timer is hidden once stamina is at or above max.
			this.rewardCountTimer.SetActive(true);
			if(max <= playerData.arenaStamina)
			{
				this.rewardCountTimer.SetActive(false);
			}
		}
		
		private void Update()
		{
			if(spring != null)
			{
				spring.UpdateSpring();
				// With the spring disabled, as in the main view, the content is pinned to
				// scrollCenterY every frame.
				if(spring.enabled==false)
				{
					Utility.SetLocalPositionY(spring.transform, scrollCenterY);
				}
				
			}
			
			if(towerRoot != null)
			{
				towerRoot.UpdatePosition();
			}



			ArenaScene arenaScene = ArenaScene.GetInstance();
			if(arenaScene == null) return;

			// Remaining seconds are split into hh:mm:ss, e.g. 3725 gives 01:02:05; at 0 or below
			// the text keeps its last value.
			float time = arenaScene.rewardCountRemain;
			if(time > 0)
			{
				int hour = (int)(time / 3600);
				int minutes = (int)((time % 3600) / 60);
				int seconds = (int)((time% 3600) % 60);
				
				rewardCountTimerText.text = string.Format("{0:D2}", hour) + ":" + string.Format("{0:D2}", minutes) + ":" + string.Format("{0:D2}", seconds);
			}
			
		}
		
		// -------------
		// rewardCount補充タイム取得
		// -------------
		public IEnumerator RecoverRewardTime()
		{
			// Polls the member info request each frame until it is done; counts are refreshed only
			// when no error string is set, and exception handling runs in either case.
			Game.Core.Net.MemberInfoConnection con = new Game.Core.Net.MemberInfoConnection();
			con.Connect(true /* ロード表示する */);
			while(con.isDone == false)
			{
				yield return null;
			}
			
			// エラーだったら処理しない
			if(string.IsNullOrEmpty(con.error))
			{					
				SetupRewardCount();
			}
			
			BaseSystem.HandlingException();
		}
		
		private void SetArenaOpenTime()
		{
			// Only the first five characters of each setting are shown; the label is hidden when
			// the arena is past its time or the two strings match.
			string openTimeStr = SettingMaster.Get<string>("arena_open_time").Substring(0, 5);
			string closeTimeStr = SettingMaster.Get<string>("arena_close_time").Substring(0, 5);
			
			this.openTimeText.text = string.Format("{0}～{1}", openTimeStr, closeTimeStr);
			
			this.openTime.SetActive(!ArenaData.GetInstance().IsArenaOverTime() && openTimeStr != closeTimeStr);
		}
		
		private void SetScrollMode(bool flag)
		{
			mainButtonsObj.SetActive(!flag);
			viewPortImage.raycastTarget = flag;
			spring.enabled = flag;
			scrollRect.enabled = flag;
			
			Dictionary<int, ArenaResponse.ArenaInfoData> arenaList = ArenaData.GetInstance().arenaList;
			// Ends as the rank of the last arena, in enumeration order, whose lower trophy bound
			// is at or below the player's highest trophy count; stays 0 if none qualifies.
			int belongArenaRank = 0;
			int arenaMaxTrophy = UserData.GetPlayerData().arenaMaxTrophy;
			foreach(ArenaResponse.ArenaInfoData arenaInfoData in arenaList.Values)
			{
				if(arenaMaxTrophy >= Base.Util.StringUtil.ToInt(arenaInfoData.trophy_lower))
				{
					belongArenaRank = Base.Util.StringUtil.ToInt(arenaInfoData.rank);
				}
			}
			
			// The current-rank entry is shown in white in both views; the others appear only in
			// map view, dark if their rank is above belongArenaRank and grey otherwise.
			foreach(ArenaMapContent amc in arenaMapContents)
			{
				if(amc.isNowRank)
				{
					amc.gameObject.SetActive(true);
					amc.SetArenaImageColor(nowRankColor);
				}
				else
				{
					amc.gameObject.SetActive(flag);

					int rank = amc.rank;
					if( rank > belongArenaRank )
					{
						amc.SetArenaImageColor(notArrivalRankColor);
					}
					else 
					{
						amc.SetArenaImageColor(notNowRankColor);
					}
				}
				
				amc.SetBelongArenaArrow(flag);

				if (flag)
				{
					// In map view only the entry whose rank equals center id + 1 gets opaque
					// colors and an enabled button.
					amc.SetRibbonTrophyColor((this.spring.GetCenterId + 1) == amc.rank ? this.nowRibbonTrophyColor : this.notNowRibbonTrophyColor);
					amc.SetButtonEnabled((this.spring.GetCenterId + 1) == amc.rank ? this.nowRibbonTrophyColor : this.notNowRibbonTrophyColor, (this.spring.GetCenterId + 1) == amc.rank);
				}
			}
			
			Utility.SetLocalPositionY(spring.transform, scrollCenterY);
			
			//ボタンのスクロールへの追従有効化
			this.spring.SetActiveButton(flag);
		}
		
		public void OnClickArenaImage()
		{
			if(viewState != ViewState.MAIN)
			{
				return;
			}
			helpButton.gameObject.SetActive(false);
			SoundPlayer.PlaySe(SoundConstants.SE_BUTTON);
			this.viewState = ViewState.ARENA_MAP;
			SetScrollMode(true);
		}
		
		public void ReturnButton()
		{
			// From the main view Return leaves for the race menu; from the map it goes back to
			// main and recenters on the current rank instead of keeping the scroll position.
			if(viewState == ViewState.MAIN)
			{
				ArenaScene.GetInstance().ChangeScene("RaceMenu", true, false);
			}
			else if(viewState == ViewState.ARENA_MAP)
			{
				foreach(ArenaMapContent amc in arenaMapContents)
				{
					amc.GetComponent<ArenaMapContent>().SetBelongArenaArrow(false);
				}
				helpButton.gameObject.SetActive(true);
				this.viewState = ViewState.MAIN;
				this.SetScrollMode(false);
				
				// ARENA_MAPのスクロール位置保持をおこなわない
				spring.SetCenterId(ArenaData.GetCurrentArenaRank() - 1);

				// 今のランクの帯を白くし、それ以外は白さを落とす処理
				this.SetRibbonTrophyColor();
			}
		}
		
		public void ArenaInfoButton(int arenaId)
		{
			arenaInfo.Setup(arenaId);
		}

		public Transform GetScrollContentTransform()
		{
			return this.scrollContentTransform;
		}

		public Transform GetTowerRootTransform()
		{
			return this.towerRootTransform;
		}

		/// <summary>
		/// The lock mask blocks input only while its raycast target is on; Setup turns it off at
		/// the end.
		/// </summary>
		public void ScreenLock(bool bActive)
		{
			lockMask.raycastTarget = bActive;
		}

		/// <summary>
		/// 帯部分とトロフィー部分の色を変更する処理です。(外部から呼ばれる)
		/// </summary>
		public void SetRibbonTrophyColor()
		{
			this.StartCoroutine(this.SetRibbonTrophyColorCoroutine());
		}

		/// <summary>
		/// 帯部分とトロフィー部分の色を変更する処理です。(コルーチンから呼ばれる)
		/// </summary>
		private IEnumerator SetRibbonTrophyColorCoroutine()
		{
			// Waits one frame, so the colors are applied after the frame in which the caller
			// changed the spring's center id.
			yield return null;

			foreach(ArenaMapContent amc in arenaMapContents)
			{
				amc.SetRibbonTrophyColor(((this.spring.GetCenterId + 1) == amc.rank) ? this.nowRibbonTrophyColor : this.notNowRibbonTrophyColor);
				amc.SetButtonEnabled(((this.spring.GetCenterId + 1) == amc.rank) ? this.nowRibbonTrophyColor : this.notNowRibbonTrophyColor, (this.spring.GetCenterId + 1) == amc.rank);
			}
		}
	}
}
