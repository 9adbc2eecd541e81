/*
 * Lists missions of one kind, lets the player claim rewards one at a time or all cleared ones at
 * once, and routes to other scenes from a mission's button. setParam turns server records into a
 * HomeworkInfo array with cleared missions first, and CreateHomework rebuilds the scroll nodes
 * from the active entries; HomeworkItem callbacks come back through OnEventAction. Claims run as
 * coroutines that poll a MissionGetConnection each frame and compare coin and diamond totals taken
 * before the request to choose acquisition effects. A single claim also records history in
 * HistoryDialog and drops the mission from the list. kindString from setParam is sent with every
 * claim, so setParam must run first.
 */
using System;
using System.Collections;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using Base.Util;
using Game;
using Game.Core.Data;
using Game.Core.Net;
using Game.Sound;
using Present.Dialog;
using Present.UI;

namespace Homework
{
    public class HomeworkDialog : MonoBehaviour
    {
        [SerializeField]
        private int displayMaximumNumber = 30;

        [SerializeField]
        private ScrollController scrollController;

        [SerializeField]
        private Button getsButton;

        [SerializeField]
        private Text message;

        [SerializeField]
        private GameObject mark;

        [SerializeField]
        private Text totalNumber;

        [SerializeField]
        private IndividualReceiptDialog individualReceiptDialog;

        [SerializeField]
        private ContentsDialog collectiveReceiptDialog;

        [SerializeField]
        private ContentsDialog errorDialog;

        [SerializeField]
        private HistoryDialog historyDialog;

        [SerializeField]
        private PossessionNumberManager possessionNumberManager;

		[SerializeField]
		private HomeworkScene homeworkScene;

		private string kindString;

		private RectTransform[] items;
        private HomeworkInfo[] homeworkInfos;

		[SerializeField]
		private GameObject Arrows;

		public const string ITEM_NAME_SPACE = "   × ";

		public void OnClickGetsButton()
        {
            StartCoroutine(RequestGetAll());
        }

        private IEnumerator RequestGetAll()
        {
            // Balances are taken before the request so that a rise afterwards can select coin or
            // diamond effects in the receipt dialog.
            long coin = UserData.GetPlayerData().coin;
            long diamond = UserData.GetPlayerData().diamond;

            // The array size and the loop filter below use the same active-and-cleared test, so
            // every slot gets filled.
            int[] ids = new int[GetClearNumber()];

            int count = 0;
            for (int i = 0; i < homeworkInfos.Length; i++)
            {
                if (homeworkInfos[i] != null && homeworkInfos[i].IsActive && homeworkInfos[i].IsClear)
                {
                    ids[count] = int.Parse(homeworkInfos[i].Id);
                    count++;
                }
            }

            MissionGetConnection con = new MissionGetConnection(ids, kindString);
            con.Connect(true);
            // Polls once per frame until the connection finishes.
            while (!(con.isDone))
            {
                yield return null;
            }
            MissionGetResponse response = con.GetResponse();

            // A connection error is recorded only if no exception is already pending, so an
            // earlier one is not replaced; any pending exception then ends the coroutine.
            if (! string.IsNullOrEmpty(con.error) && BaseSystem.GetException() == null)
            {
                BaseSystem.SetException(new Exception(con.error));
            }

            //例外
            if (BaseSystem.GetException() != null)
            {
                BaseSystem.HandlingException();
                yield break;
            }

            int clearNum = int.Parse(response.taked_num);
            int failedNum = int.Parse(response.failed_num);

            // The message uses this local count of cleared missions, not the server's taked_num.
            int clearNumber = GetClearNumber();
            bool includeCoin = (UserData.GetPlayerData().coin > coin);
            bool includeDiamode = (UserData.GetPlayerData().diamond > diamond);

            // Kept for AwakeSoulSonversion, which runs when the collective dialog closes.
            getRes = response;

            collectiveReceiptDialog.gameObject.SetActive(true);
            if (failedNum == 0 && clearNum > 0)
            {
                collectiveReceiptDialog.Open("課題を" + clearNumber + "件達成しました。" , AwakeSoulSonversion, includeCoin: includeCoin, includeDiamode: includeDiamode);
            }
            else if (failedNum > 0 && clearNum > 0)
            {
                // On partial failure the shown count drops by failed_reward_num, e.g. 5 cleared
                // with 2 failed rewards reads 3.
                clearNumber -= int.Parse(response.failed_reward_num);
                collectiveReceiptDialog.Open("課題を" + clearNumber + "件達成しました。", AwakeSoulSonversion, isAnnotationDisplay: true, includeCoin: includeCoin, includeDiamode: includeDiamode);
            }
            else if (failedNum > 0 && clearNum == 0)
            {
                // With nothing granted the collective dialog is hidden again and only the error
                // dialog is shown.
                collectiveReceiptDialog.gameObject.SetActive(false);
                errorDialog.Open("※所持上限を超えたため、報酬がもらえませんでした。", string.Empty);
            }

			// The mission list is requested again after every claim that got past the exception
			// check.
			homeworkScene.RequestHomeworkListStart();
		}

		/// <summary>
		/// ぴよの魂ソウルコンバージョン
		/// </summary>
		MissionGetResponse getRes;
		public void AwakeSoulSonversion()
		{
			// Passes the soul_convert value of the most recent collective claim.
			CommonMenuScene.GetInstance().AwakeSoulSonversion(getRes.soul_convert);
		}

		private void Awake()
        {
        }

        private void OnEnable()
        {
			if (!homeworkScene.IsInFirst)
			{
				Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_POPUP01, false);
			}
		}

		bool isDaliy = false;
		public void setParam(Game.Core.Net.MissionResponse.MissionResponseData[] data, System.Collections.Generic.Dictionary<string, Game.Core.Net.ItemResponseData> items, System.Collections.Generic.Dictionary<string, Game.Core.Net.FriendCharacterResponseData> characters, string kind)
        {
			kindString = kind;
			// A fresh array replaces the previous list; count is the smaller of
			// displayMaximumNumber and the record count.
			homeworkInfos = new HomeworkInfo[displayMaximumNumber];
            int count = displayMaximumNumber;
            if (displayMaximumNumber > data.Length)
            {
                count = data.Length;
            }

            if (count > 1)
            {
                // Cleared missions (flg_done 1) come first, then higher mission_sort, and records
                // past count are dropped after sorting; with one record or none nothing is sorted.
                // Both fields must parse as integers.
                var sortedData = data.OrderByDescending(n => int.Parse(n.flg_done)).ThenByDescending(n => int.Parse(n.mission_sort));

                data = sortedData.ToArray();
            }

            for (int i = 0; i < count; i++)
            {
				DateTime start_on = DateTime.ParseExact(data[i].start_on, "yyyyMMddHHmmss", null);
				DateTime end_on = DateTime.ParseExact(data[i].end_on, "yyyyMMddHHmmss", null);
				DateTime now = ServerDateTime.Now;
				// isDaliy is true only when start_on and end_on both fall on today's server date;
				// the field keeps the last record's value after the loop.
				isDaliy = ((start_on.Date == now.Date) && (end_on.Date == now.Date)) ? true : false;
                bool isClear = (int.Parse(data[i].flg_done) == 1);

                string name = string.Empty;
                Sprite sprite = new Sprite();

				int item_kind = 0;
                if (data[i].data_kind == "1")
                {
                    name = items[data[i].data_id].name;
					// Only item rewards carry an item kind; character rewards keep 0.
					item_kind = StringUtil.ToInt(items[data[i].data_id].item_kind_id);
					sprite = AssetData.GetItemIcon(int.Parse(data[i].data_id));
                }
                else if (data[i].data_kind == "2")
                {
                    name = characters[data[i].data_id].name;
                    sprite = AssetData.GetCharacterIcon(int.Parse(data[i].data_id));
                }
                
                // The current server time and end_on are both passed as yyyyMMddHHmmss strings.
                homeworkInfos[i] = new HomeworkInfo(
                    data[i].mission_id, 
                    sprite, 
                    name, 
                    int.Parse(data[i].data_num),
                    data[i].mission_name, 
                    int.Parse(data[i].num), 
                    int.Parse(data[i].mission_goal),
                    isClear,
                    ServerDateTime.Now.ToString("yyyyMMddHHmmss"),
                    data[i].end_on);
                homeworkInfos[i].Kind = data[i].data_kind;
                homeworkInfos[i].Forever = (int.Parse(data[i].flg_forever) == 1);
                homeworkInfos[i].Payload = data[i].payload;
				homeworkInfos[i].RewardItemKind = item_kind;
				homeworkInfos[i].IsDaily = isDaliy;
            }
            CreateHomework();
        }

        private void CreateHomework()
        {
            for (int i = 0; i < homeworkInfos.Length; i++)
            {
                if (homeworkInfos[i] != null)
                {
                    // Each entry's Update runs before counting, because the count and node filling
                    // both depend on IsActive.
                    homeworkInfos[i].Update();
                }
            }

            SetHomework(GetHomeworkInfoNumber());
        }

        private void SetHomework(int homeworkInfoNumber)
        {
            // One scroll node is created per active entry.
            items = scrollController.CreateNode(homeworkInfoNumber, displayMaximumNumber);
            if (homeworkInfoNumber == 0)
            {
                getsButton.interactable = false;
                message.gameObject.SetActive(true);
            }
            else
            {
                getsButton.interactable = true;
                message.gameObject.SetActive(false);
            }

            // This block sets the claim-all button's final state, enabled only when at least one
            // active entry is cleared, overriding the setting just above.
            if (GetClearNumber() > 0)
            {
                mark.SetActive(true);
                getsButton.interactable = true;
            }
            else
            {
                mark.SetActive(false);
                getsButton.interactable = false;
            }


            totalNumber.text = homeworkInfoNumber.ToString();

            int number = 0;
            for (int i = 0; i < homeworkInfos.Length; i++)
            {
                if (homeworkInfos[i] != null && homeworkInfos[i].IsActive)
                {
                    // number advances only for active entries, so nodes fill in order with no gaps
                    // even when inactive entries sit between them.
                    items[number].GetComponent<HomeworkItem>().Init(homeworkInfos[i], kindString, OnEventAction);
                    number++;
                }
            }
        }

        private int GetHomeworkInfoNumber()
        {
            int number = 0;
            for (int i = 0; i < homeworkInfos.Length; i++)
            {
                if (homeworkInfos[i] != null && homeworkInfos[i].IsActive)
                {
                    number++;
                }
            }
            return number;
        }

        private int GetClearNumber()
        {
            int number = 0;

            for (int i = 0; i < homeworkInfos.Length; i++)
            {
                if (homeworkInfos[i] != null && homeworkInfos[i].IsActive && homeworkInfos[i].IsClear)
                {
                    number++;
                }
            }
            return number;
        }

        private void OnEventAction(HomeworkItem.Type type, HomeworkInfo homeworkInfo)
        {
            switch (type)
            {
                case HomeworkItem.Type.ClickGetButton:
                    StartCoroutine(RequestGet(homeworkInfo));
                    break;
                case HomeworkItem.Type.ClickScreenButton:
                    // A Second value at or below 0 shows the expiry error instead of navigating.
                    if (homeworkInfo.Second <= 0)
                    {
                        errorDialog.Open("期限を過ぎているため、\n挑戦できる課題がありません。", string.Empty);
                    }
                    else
                    {
                        if (homeworkInfo.Payload == "link_event")
                        {
							homeworkScene.changeScene(Constants.SCENE_EVENT_MENU);
						}
                        else if (homeworkInfo.Payload == "link_quest")
                        {
							homeworkScene.changeScene(Constants.SCENE_QUEST);
						}
                        else if (homeworkInfo.Payload == "link_arena")
                        {
							// Arena links open the arena only once the player's step reaches the
							// step_open_arena setting; before that they open the race menu.
							if (UserData.GetPlayerData().step >= SettingMaster.Get<int>("step_open_arena"))
							{
								homeworkScene.changeScene(Constants.SCENE_ARENA);
							}
							else
							{
								homeworkScene.changeScene(Constants.SCENE_RACE_MENU);
							}
						}
						else if (homeworkInfo.Payload == "link_gacha")
						{
							homeworkScene.changeScene(Constants.SCENE_GACHA);
						}
						else if (homeworkInfo.Payload == "link_farm")
						{
							homeworkScene.changeFarm();
						}
						else if (homeworkInfo.Payload == "link_friend")
						{
							homeworkScene.changeScene(Constants.SCENE_FRIEND);
						}
						else if (homeworkInfo.Payload == "link_present")
						{
							homeworkScene.changeScene(Constants.SCENE_PRESENT);
						}
						else if (homeworkInfo.Payload == "link_shop")
						{
                            homeworkScene.changeScene(Constants.SCENE_SHOP);
						}
						else if (homeworkInfo.Payload == "link_friendrace")
						{
							homeworkScene.changeScene(Constants.SCENE_FRIEND_RACE_MENU);
						}
						else if (homeworkInfo.Payload == "link_home")
						{
							homeworkScene.backScene();
						}
						else if (homeworkInfo.Payload == "link_menu_play")
						{
                            // Points the shared web view data at the help page and flags the
                            // return to the main menu before changeMenu runs as a coroutine.
                            WebViewData webViewData = UserData.GetWebViewData();
                            webViewData.title = WebViewData.Title.Help;
                            webViewData.url = webViewData.urlHelp;
                            UserData.GetPlayerData().prevMainMenu = true;
							StartCoroutine(homeworkScene.changeMenu());

						}
						//メニューボタン
						else if (homeworkInfo.Payload == "link_menu")
						{
							homeworkScene.changeScene(Constants.SCENE_MENU);
						}
						else
                        {
                            // Any payload not listed falls back to the race menu handler.
                            homeworkScene.OnClickRaceMenu();
						}
                    }
                    break;
                case HomeworkItem.Type.Expired:
                    // An expired item rebuilds the whole list, which calls Update on every entry
                    // again.
                    CreateHomework();
                    break;
            }
        }

        private IEnumerator RequestGet(HomeworkInfo homeworkInfo)
        {
			long coin = UserData.GetPlayerData().coin;
			long diamond = UserData.GetPlayerData().diamond;
            int[] ids = new int[1];
            ids[0] = int.Parse(homeworkInfo.Id);

            MissionGetConnection con = new MissionGetConnection(ids, kindString);
            con.Connect(true);
            while (!(con.isDone))
            {
                yield return null;
            }
            MissionGetResponse response = con.GetResponse();

            if (! string.IsNullOrEmpty(con.error))
            {
                // For this server message the receipt dialog shows the over-limit note and no
                // exception is recorded; the later message checks match none of their branches, so
                // nothing further happens.
                if (response.message == "not found macth kind mission")
                {
                    individualReceiptDialog.Open(homeworkInfo.ItemIcon, GetItemName(homeworkInfo), homeworkInfo.IssueContents, "<color=red>※所持上限を超えたため、プレゼントがもらえませんでした。</color>", homeworkInfo.Kind, null);
                }
                else if (BaseSystem.GetException() == null)
                {
                    // Other errors are recorded only when no exception is pending; any pending
                    // exception ends the coroutine below.
                    BaseSystem.SetException(new Exception(con.error));
                }
            }

            //例外
            if (BaseSystem.GetException() != null)
            {
                BaseSystem.HandlingException();
                yield break;
            }

            // An empty message means the claim was processed; taked_num and failed_num then decide
            // between the receipt and the over-limit error.
            if (string.IsNullOrEmpty(response.message))
            {
                int takedNum = int.Parse(response.taked_num);
                int failedNum = int.Parse(response.failed_num);
                if (failedNum == 0 && takedNum > 0)
                {
                    bool includeCoin = (UserData.GetPlayerData().coin > coin);
                    bool includeDiamode = (UserData.GetPlayerData().diamond > diamond);
                    individualReceiptDialog.Open(homeworkInfo.ItemIcon, GetItemName(homeworkInfo), homeworkInfo.IssueContents, "報酬をもらいました。", homeworkInfo.Kind, response.soul_convert ,homeworkInfo.RewardItemKind, includeCoin, includeDiamode);

					// The soul text is shown only when soul_convert is present and not "0".
					if (response.soul_convert != null&& response.soul_convert != "0")
					{
						individualReceiptDialog.activePiyoSoulText();
					}

                    // History is recorded before the entry is deactivated; CreateHomework then
                    // leaves it out because it is no longer active.
                    SetHistoryInfo(homeworkInfo);
                    homeworkInfo.IsActive = false;
                    homeworkInfo.IsAccept = true;
                    CreateHomework();
                }
                else
                {
                    errorDialog.Open("※所持上限を超えたため、報酬がもらえませんでした。", string.Empty);
                }
            }
            else if (response.message == "not found mission")
            {
                errorDialog.Open("その課題は存在しません", string.Empty);
            }
            else if (response.message == "already taked")
            {
                errorDialog.Open("報酬は受け取り済みです", string.Empty);
            }
            else if (response.message == "not clear mission")
            {
                errorDialog.Open("その課題はクリアできていません", string.Empty);
            }
        }

        private void SetHistoryInfo(HomeworkInfo homeworkInfo)
        {
            // The date comes from the device clock, not ServerDateTime, in the same yyyy/MM/dd
            // HH:mm form the history dialog shows.
            historyDialog.SetHistoryInfo(homeworkInfo.Id, homeworkInfo.ItemIcon, homeworkInfo.ItemName, homeworkInfo.ItemNumber, homeworkInfo.IssueContents, homeworkInfo.Kind, DateTime.Now.ToString("yyyy/MM/dd HH:mm"));
        }

        private string GetItemName(HomeworkInfo homeworkInfo)
        {
            // E.g. name "Apple" with number 3 gives "Apple   × 3".
            return homeworkInfo.ItemName + ITEM_NAME_SPACE + homeworkInfo.ItemNumber;
        }
        
        public void setArrowVisible(bool flg)
        {
            if (Arrows != null)
            {
                // SetActive is called only when the arrows' state actually differs.
                if (GameObjectExtensions.GetActive(Arrows) != flg)
                {
                    Arrows.SetActive(flg);
                }
            }
        }
    }
}
