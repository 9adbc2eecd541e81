/*
 * Drives the quest map screen. It fetches area data from the server, fills the scene's Area and
 * Stage objects with it, shows the current area for the chosen difficulty and places the player's
 * character on the selected stage. Area and difficulty changes all follow one pattern: block
 * touches with the invalid overlay, play the common wipe-out, hide the old area, fetch the new
 * area with QuestAreaConnection, play the wipe-in, then run SetClearProduction for any pending
 * clear or area-open celebration. Picking a stage fetches its details with QuestStageConnection
 * into raceConfirmationInfo and opens the race confirmation dialog; the team dialog copies that
 * info, and SetReturn steps back one dialog at a time. Per-difficulty state lives in nowAreaIds,
 * clearAreaIds, initStageIds and nowStages, all indexed by the Difficulty enum and allocated in
 * Awake, so Init's fetch must finish before OnShow reads NowStage.
 */
using Base.Ui;
using Base.Util;
using Common.Ui;
using Farm;
using Game.Core.Data;
using Game.Core.Net;
using Game.Sound;
using Quest.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Tutorial;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Quest
{
	/// <summary>
	/// A Unity component: the serialized fields are wired in the inspector, and every server fetch
	/// runs as a coroutine started on this object.
	/// </summary>
	public class QuestController : MonoBehaviour
    {
        /// <summary>
        /// Server difficulty code of the tutorial tier; GetDifficultyName maps it to the easy
        /// label, and SetQuestAreaInfo's literal "1" checks treat the same code as a tutorial area.
        /// </summary>
        public const string TUTORIAL_DIFFICULTY_NUMBER = "1";

        /// <summary>
        /// 描画する全エリア
        /// </summary>
        [SerializeField]
        private Area[] areas;

		/// <summary>
		/// エリア数テキスト
		/// </summary>
		[SerializeField]
		private Text areaNumber;

		/// <summary>
		/// エリア名テキスト（チュートリアル/難易度毎）
		/// </summary>
		[SerializeField]
		private Text areaName;

		/// <summary>
		/// ステージご確認レース「このレースにでる」画面
		/// </summary>
		[SerializeField]
		private RaceConfirmation raceConfirmation;

		/// <summary>
		/// ステージ確認出発メンバー選択画面
		/// </summary>
		[SerializeField]
		private TeamConfirmation teamConfirmation;

		/// <summary>
		/// キャラクター表示部
		/// </summary>
		[SerializeField]
		private GameObject[] characterPrefabs;

        /// <summary>
        /// キャラクター表示部
        /// </summary>
        [SerializeField]
        private Transform characterParent;

		/// <summary>
		/// 次のエリアハーバーアイコン表示
		/// </summary>
		[SerializeField]
		private GameObject nextAreaButton;

		/// <summary>
		/// 前のエリアハーバーアイコン表示
		/// </summary>
		[SerializeField]
		private GameObject previousAreaButton;

		/// <summary>
		/// 難易度：初級。チュートリアルのときの難易度表示
		/// </summary>
		[SerializeField]
		private GameObject tutorialDifficulty;

		/// <summary>
		/// 難易度：ふつう。通常時の難易度表示
		/// </summary>
		[SerializeField]
		private GameObject normalDifficulty;

        /// <summary>
        /// Difficulty tab strip; its SetLastActive and SetEasyActive calls report whether that tab
        /// could be selected, which waitDifficulty uses to pick the next difficulty.
        /// </summary>
        [SerializeField]
        private TapMoveButton tapMoveButton;

		/// <summary>
		/// エリア遷移時の演出
		/// </summary>
		[SerializeField]
		private Wipe wipe;

        /// <summary>
        /// エリア遷移時に、タッチできないようにする演出
        /// </summary>
        [SerializeField]
		private GameObject invalid;

		/// <summary>
		/// エリア攻略時のお祝い演出
		/// </summary>
		[SerializeField]
		private Congraturations congraturations;

		/// <summary>
		/// リストスクロール演出
		/// </summary>
		[SerializeField]
		private AreaScrollController areaScrollController;

		/// <summary>
		/// マップ表示演出
		/// </summary>
		[SerializeField]
		private QuestFarmScene questFramScene;

		/// <summary>
		/// キャンペーンラベル
		/// </summary>
		[SerializeField]
		private GameObject campaign;

        /// <summary>
        /// キャンペーンラベルの画像
        /// </summary>
        [SerializeField]
        private Image campaignImage;

        /// <summary>
        /// ステージクリア判定用クラス
        /// </summary>
        [SerializeField]
		private RaceRunCheck raceRunCheck;

		/// <summary>
		/// クエストチュートリアル
		/// </summary>
		[SerializeField]
		private QuestScenario questScenario;

		/// <summary>
		///　新しいエリア開放時の演出
		/// </summary>
		[SerializeField]
		private GameObject newAreaOpen;

        [SerializeField]
        private Spine.Unity.SkeletonGraphic OpeningAnim;

        /// <summary>
        /// 配列の添え字=難易度として使っています
        /// 0=normal, 1=tough, 2=easy
        /// </summary>
        private int[] nowAreaIds;

        /// <summary>
        /// 配列の添え字=難易度として使っています
        /// 0=normal, 1=tough, 2=easy
        /// </summary>
        private int[] clearAreaIds;

        /// <summary>
        /// 配列の添え字に難易度指定をしている
        /// 0=normal, 1=tough, 2=easy
        /// </summary>
        private int[] initStageIds;

		/// <summary>
		/// 難易度番号
		/// 1=easy, 2=normal, 3=tough
		/// </summary>
		[SerializeField]
		private string easy = "やさしい";

		/// <summary>
		/// Label for server difficulty "2" and for the Normal enum value, used by
		/// SetClearProduction and GetDifficultyName.
		/// </summary>
		[SerializeField]
		private string normal = "ふつう";

		/// <summary>
		/// Label for server difficulty "3" and for the Tough enum value.
		/// </summary>
		[SerializeField]
		private string tough = "てごわい";

		private int[] areaIds;

		private int[] areaNames;

		/// <summary>
		/// エリア数
		/// </summary>
		private int num;

        /// <summary>
        /// 難易度分を格納しておく
        /// </summary>
        private Stage[] nowStages;
        
        /// <summary>
        /// Set by SetQuestAreaInfo when a newly reached stage or a clear gift needs celebrating;
        /// SetRoutesEffect (area not cleared) or SetClearProduction (area cleared) resets it, so
        /// each celebration runs once.
        /// </summary>
        private bool isClearProduction;
        /// <summary>
        /// True only when a celebration is pending on a non-tutorial Normal area that already
        /// allows Tough; SetArea then keeps the Tough tab disabled.
        /// </summary>
        private bool isDifficultyRelease;
		/// <summary>
		/// Set by SetClearProduction when the last area is cleared on Normal;
		/// OnClickCongraturationsOk then jumps to area index 1 of the next enum difficulty.
		/// </summary>
		private bool isDifficultyAreaRelease;
        /// <summary>
        /// True when the area after the cleared one has just become playable; triggers
        /// NewAreaRoutine instead of the plain dialog.
        /// </summary>
        private bool isAreaRelease;
		/// <summary>
		/// Copied into raceConfirmationInfo by GetQuestStageInfo; SetCampaignLabel decides it per
		/// fetched area.
		/// </summary>
		private bool isCampaign;
		
		/// <summary>
		/// キャラクターの大きさ
		/// 0.8倍に設定
		/// </summary>
		[SerializeField]
		private float characterScale = 0.8f;
		
		/// <summary>
		/// キャンペーンスタート日
		/// </summary>
		public DateTime campaignStartPeriod;
		
		/// <summary>
		/// キャンペーンエンド日
		/// </summary>
		public DateTime campaignEndPeriod;

		/// <summary>
		/// Values double as indexes into the per-difficulty arrays, so their order matters; server
		/// codes differ and go through GetDifficultyNumber.
		/// </summary>
		public enum Difficulty
        {
            Normal,
            Tough,
            Easy
        }

		/// <summary>
		/// ステージ確認画面のシーン
		/// </summary>
		public enum Scene
		{
			/// <summary>
			/// SetReturn walks back one step: TeamConfirmation to RaceConfimation, RaceConfimation
			/// to AreaSelect.
			/// </summary>
			AreaSelect,
			RaceConfimation,
			TeamConfirmation
		}

		public Scene scene;
		/// <summary>
		/// Reused for every stage; GetQuestStageInfo overwrites its fields, and reward names are
		/// only assigned when the response has a matching key.
		/// </summary>
		private RaceConfirmation.Info raceConfirmationInfo = new RaceConfirmation.Info();
		/// <summary>
		/// Filled from raceConfirmationInfo by Setup each time OpenTeamConfirmation runs.
		/// </summary>
		private TeamConfirmation.Info teamConfirmationInfo = new TeamConfirmation.Info();

        private Difficulty difficulty;

		/// <summary>
		/// Found among newAreaOpen's children in Awake and played by NewAreaRoutine.
		/// </summary>
		private Spine.Unity.SkeletonGraphic newAreaOpenAnimation;

		/// <summary>
		/// Chosen in SetClearProduction and read again by NewAreaRoutine when it shows the dialog
		/// later.
		/// </summary>
		private string difficultyText;

		private bool isGameClear;

		/// <summary>
		/// Area clear gift data, written only when a response carries a popup gift; otherwise these
		/// keep earlier values.
		/// </summary>
		private int itemId;
		private string itemName;
		private int itemNumber = 0;

		/// <summary>
		/// Set from the player's step in SetQuestAreaInfo; decides whether NewAreaRoutine shows the
		/// congratulations dialog or skips straight to its OK handling.
		/// </summary>
		private bool isDisplayClearingDay;

		/// <summary>
		/// True when the current area came back with server difficulty "1"; switches stage marks
		/// and the difficulty header to their tutorial form.
		/// </summary>
		private bool isTutorialArea;

		/// <summary>
		/// Index 0 is the first area, so there is nothing before it; invalid blocks touches until
		/// the fetch's end action clears it.
		/// </summary>
		public void OnClickPreviousArea()
        {
			if (nowAreaIds[(int)difficulty] > 0)
			{
                invalid.SetActive(true);
				StartCoroutine(waitPrev());
			}
		}

        private IEnumerator waitPrev()
        {
			// false is the same value waitChangeArea passes when moving to a lower area index,
			// giving the opposite wipe direction to waitNext.
			CommonScene.SetWipeTransition(false);

			yield return StartCoroutine(CommonScene.GetInstance().InactiveEffect());

			// The old area must be hidden before the index changes, because NowArea and this
			// lookup both read nowAreaIds.
			Area area = areas[nowAreaIds[(int)difficulty]];
			area.gameObject.SetActive(false);

            nowAreaIds[(int)difficulty]--;

            // Fetches by the server id of the new area for this difficulty; the end action clears
            // invalid only on success, so a failed fetch leaves touches blocked.
            yield return StartCoroutine(
                GetQuestAreaInfo(areas[nowAreaIds[(int)difficulty]].GetId((int)difficulty), () => { invalid.SetActive(false); })
            );

            // A failed fetch records an exception in BaseSystem instead of throwing, so it is
            // checked here and the wipe-in is skipped.
            if (BaseSystem.GetException() != null)
            {
                BaseSystem.HandlingException();
                yield break;
            }

            yield return StartCoroutine(CommonScene.GetInstance().ActiveEffect());
            // Runs after the wipe-in so any celebration dialog or new-area animation plays on a
            // visible map.
            SetClearProduction();
        }

        public void OnClickNextArea()
        {
			// clearAreaIds holds the highest playable area index for the difficulty, so the player
			// can never step past it.
			if (nowAreaIds[(int)difficulty] < clearAreaIds[(int)difficulty])
			{
                invalid.SetActive(true);
                StartCoroutine(waitNext());
            }
		}

		private IEnumerator waitNext()
		{
			CommonScene.SetWipeTransition();

			yield return StartCoroutine(CommonScene.GetInstance().InactiveEffect());

			Area area = areas[nowAreaIds[(int)difficulty]];
			area.gameObject.SetActive(false);

			// SetQuestAreaInfo later overwrites every nowAreaIds entry with the returned area's
			// index, so this increment only selects which area id to request.
			nowAreaIds[(int)difficulty]++;

            yield return StartCoroutine(
                GetQuestAreaInfo(areas[nowAreaIds[(int)difficulty]].GetId((int)difficulty), () => { invalid.SetActive(false); })
            );

			if (BaseSystem.GetException() != null)
			{
				BaseSystem.HandlingException();
				yield break;
			}

            yield return StartCoroutine(CommonScene.GetInstance().ActiveEffect());
            SetClearProduction();
        }

		/// <summary>
		/// areaId is an index into areas, not a server id; SetArea's scroll items and
		/// OnClickCongraturationsOk both pass indexes.
		/// </summary>
		public void ChangeArea(int areaId, Difficulty difficulty)
		{
			invalid.SetActive(true);
			StartCoroutine(waitChangeArea(areaId, difficulty));
		}

		private IEnumerator waitChangeArea(int areaId, Difficulty difficulty)
		{
            // Moving to a higher index wipes one way: at index 2, picking index 4 gives isRight
            // true; picking 1 gives false.
            bool isRight = nowAreaIds[(int)difficulty] < areaId ? true : false;
            CommonScene.SetWipeTransition(isRight);

            yield return StartCoroutine(CommonScene.GetInstance().InactiveEffect());
            // The difficulty parameter shadows the field; the field itself only changes when
            // SetQuestAreaInfo reads the returned area's difficulty.
            areas[nowAreaIds[(int)difficulty]].gameObject.SetActive(false);
            nowAreaIds[(int)difficulty] = areaId;

            yield return StartCoroutine(
                GetQuestAreaInfo(areas[nowAreaIds[(int)difficulty]].GetId((int)difficulty), () => { invalid.SetActive(false); })
            );

			if (BaseSystem.GetException() != null)
			{
				BaseSystem.HandlingException();
				yield break;
			}

			yield return StartCoroutine(CommonScene.GetInstance().ActiveEffect());
			SetClearProduction();
		}


        /// <summary>
        /// invalid blocks further clicks until the new area's fetch succeeds.
        /// </summary>
        public void OnClickDifficulty()
        {
			invalid.SetActive(true);
			SoundPlayer.PlaySe(SoundConstants.SE_BUTTON);
			StartCoroutine(waitDifficulty());
            
        }

		private IEnumerator waitDifficulty()
		{
			// The tutorial screen is blocked only while the tab animation for the current
			// difficulty plays.
			Tutorial.TutorialScreen.Instance.SetBlock(true);
			if (difficulty == Difficulty.Tough)
			{
				yield return StartCoroutine(tapMoveButton.lastButtonAnimation());
			}
			else if (difficulty == Difficulty.Easy)
			{
				yield return StartCoroutine(tapMoveButton.easyButtonAnimation());
			}
			else
			{
				yield return StartCoroutine(tapMoveButton.firstButtonAnimation());
			}
			Tutorial.TutorialScreen.Instance.SetBlock(false);

			CommonScene.SetWipeTransition();

			yield return StartCoroutine(CommonScene.GetInstance().InactiveEffect());

			// Kept so the new difficulty can start on the same area index as the old one.
			Difficulty oldDifficulty = difficulty;

			areas[nowAreaIds[(int)difficulty]].gameObject.SetActive(false);

			// Cycles Normal to Tough, Tough to Easy, Easy to Normal; when the tab strip refuses a
			// tab (SetLastActive or SetEasyActive returns false), that step is skipped, e.g.
			// Normal goes straight to Easy.
			if (difficulty == Difficulty.Tough)
			{
				difficulty = tapMoveButton.SetEasyActive() ? Difficulty.Easy : Difficulty.Normal;
			}
			else if (difficulty == Difficulty.Easy)
			{
				tapMoveButton.SetFirstActive();
				difficulty = Difficulty.Normal;
			}
			else
			{
				difficulty = tapMoveButton.SetLastActive() ? Difficulty.Tough : Difficulty.Easy;
			}
            
            // Viewing area index 3 on Normal and switching to Tough requests
            // areas[3].GetId(Tough).
            nowAreaIds[(int)difficulty] = nowAreaIds[(int)oldDifficulty];

            yield return StartCoroutine(
                GetQuestAreaInfo(areas[nowAreaIds[(int)difficulty]].GetId((int)difficulty), () => { invalid.SetActive(false); })
            );

			if (BaseSystem.GetException() != null)
			{
				BaseSystem.HandlingException();
				yield break;
			}

			yield return StartCoroutine(CommonScene.GetInstance().ActiveEffect());

			SetClearProduction();			
		}

		/// <summary>
		/// Called from the congratulations dialog and directly by NewAreaRoutine when no dialog is
		/// shown.
		/// </summary>
		public void OnClickCongraturationsOk()
		{
			var area = areas[nowAreaIds[(int)difficulty]];
			// When the next area is open, swaps the start boat for the goal boat and reveals the
			// route to it.
			if (!GetNextAreaNotExists())
			{
				nextAreaButton.SetActive(true);
				area.StartBoat.SetActive(false);
				area.GoalBoat.SetActive(true);
				if (area.RouteNextStage != null) area.RouteNextStage.gameObject.SetActive(true);
			}

			// Only set on Normal (0), so tDifficulty becomes 1 and the view changes to area index
			// 1 on Tough.
			if (isDifficultyAreaRelease)
			{
				int tDifficulty = (int)difficulty;
				tDifficulty++;
				ChangeArea(1, (Difficulty)Enum.ToObject(typeof(Difficulty), tDifficulty));
			}
		}

		public void OnClickHelp()
		{
			HelpScreen.Instance.Open(HelpScreen.Timing.Quest);
		}

		public void OnDrag(BaseEventData baseEventData)
		{

		}

		/// <summary>
		/// Returns false and does nothing on area select; otherwise starts closing the top dialog
		/// and returns true.
		/// </summary>
		public bool SetReturn()
		{
			if (scene == Scene.AreaSelect)
			{
				return false;
			}
			else
			{
				StartCoroutine(Inactivebtm());
				return true;
			}
		}

		/// <summary>
		/// The race dialog waits for its closing animation and resets raceRunCheck; the team dialog
		/// reopens the race dialog from the stored raceConfirmationInfo without a new fetch.
		/// </summary>
		private IEnumerator Inactivebtm()
		{
			switch (scene)
			{
				case QuestController.Scene.RaceConfimation:
					QuestScene.GetInstance().SetActiveBlur(false);
					yield return raceConfirmation.InactiveAnim();
					raceConfirmation.gameObject.SetActive(false);
					TickerController.SetTickerMessage(TickerMaster.SCREEN_RACE_TOUR);
					raceRunCheck.Reset();
					scene = Scene.AreaSelect;
					break;
				case QuestController.Scene.TeamConfirmation:
					QuestScene.GetInstance().SetActiveBlur(false);
					teamConfirmation.gameObject.SetActive(false);
					raceConfirmation.SetDialog(raceConfirmationInfo);
					scene = Scene.RaceConfimation;
					break;
				default:
					yield break;
			}
		}

        /// <summary>
        /// invalid blocks touches from here; SetOpenRaceConfimation clears it when the dialog fetch
        /// starts.
        /// </summary>
        public void OpenRaceConfimation(Stage stage, bool isWalking)
		{
			invalid.SetActive(true);
            
            if (isWalking)
            {
                // These flags are set by the menu handlers registered in OnShow; if any menu
                // button is pressed while the character walks, the dialog is not opened when the
                // walk ends.
                isClickDepartEvent = false;
                isClickDiamondShopEvent = false;
                isClickHomeEvent = false;
                // The walk runs from characterStage, the stage the character currently stands on,
                // to the chosen stage.
                characterParent.GetComponent<CharacterWalk>().StartWalking(NowArea, characterStage, stage,
                () =>
                {
                    if (!isClickDepartEvent && !isClickDiamondShopEvent && !isClickHomeEvent)
                    {
                        SetOpenRaceConfimation(stage);
                    }
                });
            }
            else
            {
                SetOpenRaceConfimation(stage);
            }
		}

        /// <summary>
        /// ステージ情報を取得してステージ確認画面を開く
        /// </summary>
        /// <param name="stage"></param>
        private void SetOpenRaceConfimation(Stage stage)
        {
            invalid.SetActive(false);
            StartCoroutine(GetQuestStageInfo(stage));
        }

        public void OpenTeamConfirmation()
		{
			raceConfirmation.gameObject.SetActive(false);
			// 情報のコピー
			teamConfirmationInfo.Setup(raceConfirmationInfo);
			// The callback lets the tutorial scenario know when unit data is ready.
			teamConfirmation.SetDialog(teamConfirmationInfo, 
				() =>
				{
					questScenario.CompleteUnitData();
				});
			scene = Scene.TeamConfirmation;
		}
        
        private bool isClickDepartEvent;
        
        private bool isClickDiamondShopEvent;
        
        private bool isClickHomeEvent;

        /// <summary>
        /// Stage under the character, set by SetCharacterStage; OpenRaceConfimation starts the walk
        /// from here.
        /// </summary>
        private Stage characterStage;

        /// <summary>
        /// Valid only after Awake allocated nowAreaIds and an area fetch filled it.
        /// </summary>
        public Area NowArea
        {
            get { return areas[nowAreaIds[(int)difficulty]]; }
        }

        public int NowDifficulty
        {
            get { return (int)difficulty; }
        }

        /// <summary>
        /// Set by the area fetches, SetRoutesEffect and GetQuestStageInfo.
        /// </summary>
        public Stage NowStage
        {
            get { return nowStages[(int)difficulty]; }
        }

		public bool GetIsSceneReturn()
		{
			return scene == Scene.AreaSelect ? true : false;
		}

		public RaceConfirmation.Info RaceConfirmationInfo
		{
			get
			{
				return raceConfirmationInfo;
			}
		}

        /// <summary>
        /// The id argument is only a fallback; when a team is selected, its leader's appearance id
        /// replaces it.
        /// </summary>
        public IEnumerator StartLoadCharacter(int id)
        {
			using (LoadingScreen load = LoadingScreen.SetEnabled())
			{
                // Removes the previously loaded character so only one model stays under
                // characterParent.
                foreach (Transform trans in characterParent)
                {
                    Destroy(trans.gameObject);
                }

				TeamData teamData = PlayerData.GetSelectTeamData();
				if (teamData != null)
				{
					List<CharacterData> characterList = teamData.characterList;
					// Stops at leaderIndex; if that index is outside the list, id keeps the passed
					// value.
					for (int i = 0; i < characterList.Count; i++)
					{
						if (i == teamData.leaderIndex)
						{
							CharacterData memberCharaData = characterList[i];
							id = memberCharaData.GetAppearanceId();
							break;
						}
					}
				}

				var loader = new Game.Core.Net.AssetLoader();
                loader.AddUiCharacterRequest(id);
                // The loading screen stays up until this load finishes and the using block
                // disposes it.
                yield return StartCoroutine(loader.Load());

                GameObject go = Utility.CreateGameObject(loader.GetUiCharacter<GameObject>(id), characterParent);
                DetailCharacter character = go.AddComponent<DetailCharacter>();

                // Only x and y are scaled; z keeps the prefab's value.
                var scale = character.transform.localScale;
                scale.x = characterScale;
                scale.y = characterScale;
                character.transform.localScale = scale;

                // Also records the current area and stage in player data through
                // SetCharacterStage.
                SetCharacterPosition(NowStage);
            }
        }

        void Awake()
        {
            // One slot per Difficulty value (three), so each per-difficulty array can be indexed
            // by the enum.
            int j = Enum.GetNames(typeof(Difficulty)).Length;

            clearAreaIds = new int[j];
            nowAreaIds = new int[j];
            nowStages = new Stage[j];
            initStageIds = new int[j];
            
            for (int area_id = 0; area_id < areas.Length; area_id++)
            {
                // Gives every area the same number of per-difficulty info slots that
                // SetQuestAreaInfo fills.
                areas[area_id].CreateInfos(j);
            }

			newAreaOpenAnimation = newAreaOpen.GetComponentInChildren<Spine.Unity.SkeletonGraphic>();

			isCampaign = false;
			campaign.SetActive(false);
		}

		/// <summary>
		/// Removes the menu callbacks OnShow installed, so menu clicks no longer reach this object
		/// while it is disabled.
		/// </summary>
		private void OnDisable()
		{
			CommonMenuScene cMenu = CommonMenuScene.GetInstance();
			if (cMenu != null)
			{
				cMenu.ClickDepartEvent = null;
				cMenu.ClickDiamondShopEvent = null;
				cMenu.ClickHomeEvent = null;
			}
		}

		/// <summary>
		/// Sets a flag read by OpenRaceConfimation's walk callback to cancel the pending dialog.
		/// </summary>
		private void OnClickDepartEvent()
		{
			isClickDepartEvent = true;
		}

		private void OnClickDiamondShopEvent()
		{
			isClickDiamondShopEvent = true;
		}

		private void OnClickHomeEvent()
		{
			isClickHomeEvent = true;
		}

        /// <summary>
        /// クエスト画面初回表示時と、アップデート等で表示を戻したとき
        /// </summary>
        /// <returns></returns>
		public IEnumerator Init(Action<string> onNextScene)
        {
			// Both dialogs start hidden so the screen opens on area select.
			raceConfirmation.gameObject.SetActive(false);
			teamConfirmation.gameObject.SetActive(false);

			// プレイヤーのデータを取得
			SaveData saveData = SaveData.GetInstance();
			PlayerData playerData = UserData.GetPlayerData();
			// 初回起動の時はセーブからエリアをセットしてあげる
			if (!playerData.isSetFootprint)
			{
				// Copied once per session, guarded by isSetFootprint, so later area changes
				// recorded in player data are not overwritten by the save.
				playerData.questNowAreaId = saveData.questNowAreaId;
				playerData.questNowStage = saveData.questNowStage;
				playerData.isSetFootprint = true;
			}			

			// Going to the next race fetches that race's area instead of the last visited one;
			// both calls use the overload whose id 0 means the default area.
			if (playerData.isGotoNextRace)
            {
				yield return StartCoroutine(GetQuestAreaInfo(playerData.nextRaceAreaId));
            }
            else
            {
				yield return StartCoroutine(GetQuestAreaInfo(playerData.questNowAreaId));
            }
        }

		public void OnShow()
		{
			// Starts the tutorial explanation with the character's transform.
			questScenario.StartFirstExplanation(characterParent);

			var cMenu = CommonMenuScene.GetInstance();
			if (cMenu != null)
			{
				cMenu.ClickDepartEvent = OnClickDepartEvent;
				cMenu.ClickDiamondShopEvent = OnClickDiamondShopEvent;
				cMenu.ClickHomeEvent = OnClickHomeEvent;
			}

            PlayerData playerData = UserData.GetPlayerData();
            // After a race the dialog opens on the stage the fetch selected, without a walk, and
            // the flag is cleared so it happens once.
            if (playerData.isGotoNextRace)
            {
				OpenRaceConfimation(NowStage, false);
				playerData.isGotoNextRace = false;
            }
            else
            {
				SetClearProduction();
            }
		}

		public void OnActivate()
		{
			// The ticker text follows whichever screen is showing.
			int id = raceConfirmation.gameObject.activeSelf ?
                TickerMaster.SCREEN_RACE_CONFIRMATION : TickerMaster.SCREEN_RACE_TOUR;
            TickerController.SetTickerMessage(id);
		}

		private void SetClearProduction()
		{
			// Runs only when a celebration is pending and every stage of the area is cleared;
			// uncleared areas are handled by SetRoutesEffect.
			if (isClearProduction && NowArea.IsClear)
			{
				Area area = areas[nowAreaIds[(int)difficulty]];
				num = area.Num;

				// Tutorial areas always show the easy label regardless of difficulty.
				difficultyText = easy;
				if (!isTutorialArea)
				{
					if (difficulty == Difficulty.Normal)
					{
						difficultyText = normal;
					}
					else if (difficulty == Difficulty.Easy)
					{
						difficultyText = easy;
					}
					else
					{
						difficultyText = tough;
					}
				}

				isDifficultyAreaRelease = false;

				// 解放予定のエリアがない場合
				if (num >= areas.Length - 1)
				{
					isAreaRelease = false;
					if (difficulty == Difficulty.Normal)
                    {
						isDifficultyAreaRelease = true;
                    }
					congraturations.SetDialog(num, areaName.text, difficultyText, isDifficultyAreaRelease, isAreaRelease, itemId, itemName, itemNumber);
				}
				else
				{
					// On Easy, the next area counts as newly opened only if it is playable on Easy
					// but not yet on Normal.
					if (difficulty == Difficulty.Easy)
					{
						isAreaRelease = areas[num + 1].GetCanPlay((int)difficulty) && !areas[num + 1].GetCanPlay((int)Difficulty.Normal);
					}
					else
					{
						isAreaRelease = areas[num + 1].GetCanPlay((int)difficulty);
					}
					
					if (isAreaRelease)
					{
						StartCoroutine(NewAreaRoutine());
					}
					else
					{
						congraturations.SetDialog(num, areaName.text, difficultyText, isDifficultyAreaRelease, isAreaRelease, itemId, itemName, itemNumber);
					}
				}
				// Reset here so re-entering the area does not repeat the celebration.
				isClearProduction = false;


			}
		}

		public void Setup()
		{
			// Forwards setup to the map display scene.
			questFramScene.Setup();
		}

		public IEnumerator NewAreaRoutine()
		{
            // The UI stays locked for the whole animation; its length is read from the skeleton's
            // "animation" clip so the wait matches it.
            using (new UiLocker())
            {
				newAreaOpen.SetActive(true);

                newAreaOpenAnimation.AnimationState.ClearTracks();
                SoundPlayer.PlaySe(SoundConstants.JINGLE_AREA_01);
                newAreaOpenAnimation.AnimationState.SetAnimation(0, "animation", false);

                float animationTime = newAreaOpenAnimation.AnimationState.Data.skeletonData.FindAnimation("animation").Duration;
                yield return new WaitForSeconds(animationTime);

                newAreaOpen.SetActive(false);

                // When the dialog is not shown, the OK handling runs directly and the tutorial
                // scenario is told the opening effect ended.
                if (isDisplayClearingDay){
                    congraturations.SetDialog(num, areaName.text, difficultyText, isDifficultyAreaRelease, isAreaRelease, itemId, itemName, itemNumber);
                }
                else{
                    OnClickCongraturationsOk();
                    questScenario.CompleteAreaOpeningEffect();
                }
            }
		}

		public void SetRoutesEffect()
		{
			// For a pending celebration on an uncleared area, animates the route leaving the
			// current stage.
			if (isClearProduction)
			{
				Area area = areas[nowAreaIds[(int)difficulty]];
                if (!NowArea.IsClear)
                {
				    Route[] routes = area.Routes;
				    foreach (Route route in routes)
				    {
					    if (route.StartStage.StageId == nowStages[(int)difficulty].StageId)
					    {
						    invalid.SetActive(true);
						    route.SetReleaseRoute(0.25f, () =>
						    {
							    // initStageIds holds 1-based stage numbers: 3 becomes 4, then
							    // Stages[3], the fourth stage, is selected and marked new.
							    initStageIds[(int)difficulty]++;
								nowStages[(int)difficulty] = areas[nowAreaIds[(int)difficulty]].Stages[initStageIds[(int)difficulty] - 1];
								nowStages[(int)difficulty].SetNewMark(isTutorialArea);
							    invalid.SetActive(false);
								questScenario.SetMovingEffectEnd();
						    });
						    
					    }
				    }
				    // Reset right after starting the animations, so a second call does nothing
				    // while they run.
				    isClearProduction = false;
			    }
		    }
	    }

		public bool IsAcitveNewAreaOpen()
        {
			return newAreaOpen.GetActive();
        }

		/// <summary>
		/// Maps "1", "2" and "3" to the easy, normal and tough labels; any other string yields
		/// null.
		/// </summary>
		public string GetDifficultyName(string difficultyNumber)
		{
			string difficultyName = null;
			switch (difficultyNumber)
			{
				case TUTORIAL_DIFFICULTY_NUMBER:
					difficultyName = easy;
				break;
				case "2":
					difficultyName = normal;
				break;
				case "3":
					difficultyName = tough;
				break;
			}
			return difficultyName;
		}

        private void SetArea(Area area)
        {
            int i = area.Num;

            // Route points get full brightness when both ends are selectable stages and a half
            // gray otherwise.
            foreach (Route route in area.Routes)
            {
				Image[] points = route.RacePoints;
                if (route.StartStage.GetIsSelection() && route.EndStage.GetIsSelection())
				{
					foreach (Image point in points)
					{
						point.color = SetDarkness(point.color, 1f);
					}
				}
				else
				{
					foreach (Image point in points)
					{
						point.color = SetDarkness(point.color, 0.5f);
					}
				}
            }

			if (isTutorialArea)
			{
				tutorialDifficulty.SetActive(true);
				normalDifficulty.SetActive(false);
			}
			else
			{
				tutorialDifficulty.SetActive(false);
				normalDifficulty.SetActive(true);
			}

			areaName.text = area.GetAreaName((int)difficulty);
			areaName.color = area.GetAreaColor((int)difficulty);
            areaNumber.text = "エリア" + i;
            
            area.gameObject.SetActive(true);

            // Hidden on the first area, or when the area before this one is not playable on this
            // difficulty.
            if (nowAreaIds[(int)difficulty] == 0 || (NowArea.Num > 0 && !areas[NowArea.Num - 1].GetCanPlay((int)difficulty)))
            {
                previousAreaButton.SetActive(false);
            }
            else
            {
                previousAreaButton.SetActive(true);
            }
            
			// Three cases: next area unavailable (start boat; next button only if the next area is
			// playable), celebration pending (start boat, no button until OK), else goal boat with
			// the route to the next area.
			if (GetNextAreaNotExists())
            {
                nextAreaButton.SetActive(GetNextAreaExists());
				if (area.RouteNextStage != null) area.RouteNextStage.gameObject.SetActive(false);
                area.StartBoat.SetActive(true);
                area.GoalBoat.SetActive(false);
            }
			else if (isClearProduction)
			{
				nextAreaButton.SetActive(false);
				area.StartBoat.SetActive(true);
				area.GoalBoat.SetActive(false);
			}
            else
            {
                nextAreaButton.SetActive(true);
				if (area.RouteNextStage != null) area.RouteNextStage.gameObject.SetActive(true);
                area.StartBoat.SetActive(false);
                area.GoalBoat.SetActive(true);
            }

            // Each tab is enabled from this area's playability on that difficulty; Tough stays off
            // while a difficulty release celebration is pending.
            tapMoveButton.SetEasyButtonActive(NowArea.GetCanPlay((int)Difficulty.Easy));
            tapMoveButton.SetFirstButtonActive(NowArea.GetCanPlay((int)Difficulty.Normal));
            if (isDifficultyRelease)
            {
                tapMoveButton.SetLastButtonActive(false);
            }
            else
            {
                tapMoveButton.SetLastButtonActive(NowArea.GetCanPlay((int)Difficulty.Tough));
            }
            
            // Reselects the tab for the current difficulty unless every tab is disabled.
            if (tapMoveButton.IsAllButtonDisabled == false)
            {
                if (difficulty == Difficulty.Easy)
                {
                    tapMoveButton.SetEasyActive();
                }
                else if (difficulty == Difficulty.Tough)
                {
                    tapMoveButton.SetLastActive();
                }
                else
                {
                    tapMoveButton.SetFirstActive();
                }
            }

            // One node per reachable area: clearAreaIds 4 gives 5 nodes, with the current area
            // index i passed along.
            RectTransform[] items = areaScrollController.CreateNode(clearAreaIds[(int)difficulty] + 1, i, null);

            for (int j = 0; j < items.Length; j++)
            {
                if (items[j] != null)
                {
					AreaChangeItem aci = items[j].GetComponent<AreaChangeItem>();
					if (aci != null)
					{
						// A copy is needed because a C# for loop shares one j across iterations;
						// each click would otherwise use the final value.
						int index = j;
						aci.SetItem(() => {
							ChangeArea(index, difficulty);
						});
					}
                }
            }
        }
        
		/// <summary>
		/// True when the current area is not cleared, is the last area, or the next one is not
		/// playable, e.g. a cleared area 2 with area 3 locked gives true.
		/// </summary>
		private bool GetNextAreaNotExists()
        {
			int num = NowArea.Num;
            return !NowArea.IsClear || (num + 1 >= areas.Length) || (num + 1 < areas.Length && !areas[num + 1].GetCanPlay((int)difficulty));
        }

		/// <summary>
		/// Unlike GetNextAreaNotExists it ignores whether the current area is cleared; only bounds
		/// and playability count.
		/// </summary>
		private bool GetNextAreaExists()
        {
            int num = NowArea.Num;
			if (num + 1 >= areas.Length)
			{
				return false;
			}
            return areas[num + 1].GetCanPlay((int)difficulty);
        }

        /// <summary>
        /// Replaces r, g and b with the value and keeps alpha, so (1, 0.5, 0.2, 0.8) with 0.5
        /// becomes (0.5, 0.5, 0.5, 0.8).
        /// </summary>
        private Color SetDarkness(Color color, float value)
        {
            Color copyColor = color;
            copyColor.r = value;
            copyColor.g = value;
            copyColor.b = value;
            return copyColor;
        }

        private void SetCharacterPosition(Stage stage)
        {
            // A stage that cannot be selected falls back to the area's first stage.
            if (stage.GetIsSelection())
            {
                SetCharacterStage(stage);
            }
            else
            {
                SetCharacterStage(NowArea.Stages[0]);
            }
        }

        private void SetCharacterStage(Stage stage)
        {
            // Moves the whole character parent to the stage's world position.
            characterParent.position = stage.transform.position;
            
            characterStage = stage;
            PlayerData playerData = UserData.GetPlayerData();
            // Stores the area's server id and the stage number, which Init reads the next time the
            // screen is built.
            playerData.questNowAreaId = NowArea.GetId((int)difficulty);
            playerData.questNowStage = stage.Number;
        }

		private IEnumerator GetQuestAreaInfo(int areaId = 0)
		{
			QuestAreaConnection con;
			// An id of 0 uses the parameterless connection.
			if (areaId == 0)
			{
				con = new QuestAreaConnection();
			}
			else
			{
				con = new QuestAreaConnection(areaId);
			}
			con.Connect();
			// Polls once per frame until the request completes.
			while (!con.isDone)
			{
				yield return null;
			}
			QuestAreaResponse response = con.GetResponse();

			if (string.IsNullOrEmpty(con.error) && con.responseCode == Game.Constants.HTTP_OK)
			{
				SetQuestAreaInfo(response, true);
				SaveData saveData = SaveData.GetInstance();
				PlayerData playerData = UserData.GetPlayerData();
                bool isSave = false;
                // questNowStage is a 1-based stage number, so index questNowStage - 1 selects the
                // stage for every difficulty.
                for (int i = 0; i < Enum.GetNames(typeof(Difficulty)).Length; i++)
                {
                    initStageIds[i] = playerData.questNowStage;
                }
                for (int i = 0; i < nowStages.Length; i++)
                {
                    nowStages[i] = areas[nowAreaIds[i]].Stages[initStageIds[i] - 1];
                }

				// For the next race, the stage with nextRaceStageId is chosen, falling back to the
				// first stage, and the save is written.
				if (playerData.isGotoNextRace)
				{
                    nowStages[(int)difficulty] = NowArea.Stages[0];
                    playerData.questNowStage = NowArea.Stages[0].Number;
                    for (int i = 0; i < NowArea.Stages.Length; i++)
					{
						if (NowArea.Stages[i].StageId == playerData.nextRaceStageId)
						{
							nowStages[(int)difficulty] = NowArea.Stages[i];
                            initStageIds[(int)difficulty] = NowArea.Stages[i].Number;
                            playerData.questNowStage = NowArea.Stages[i].Number;
							break;
						}
					}
                    isSave = true;
				}

				// Started without waiting, so the character may appear after this fetch finishes.
				StartCoroutine(StartLoadCharacter(StringUtil.ToInt(response.member.leader_character_master_id)));
				SetCampaignLabel(response.campaigns);

				if (isSave)
                {
					saveData.Save();
                }
			}
			else
			{
				// Only a generic exception is set, and only if none is recorded; callers check
				// BaseSystem for it.
				if (BaseSystem.GetException() == null)
				{
					BaseSystem.SetException(new System.Exception());
				}
			}
		}

		/// <summary>
		/// Used by area changes; unlike the init overload it does not reset stage positions from
		/// player data.
		/// </summary>
		private IEnumerator GetQuestAreaInfo(int areaId, Action endAction)
		{
			QuestAreaConnection con = new QuestAreaConnection(areaId);
			con.Connect();
			while (!con.isDone)
			{
				yield return null;
			}
			QuestAreaResponse response = con.GetResponse();

			if (string.IsNullOrEmpty(con.error) && con.responseCode == Game.Constants.HTTP_OK)
			{
				SetQuestAreaInfo(response, false);
				int index = 0;
				// Keeps the last selectable stage: with stages 0 to 2 selectable and 3 not, index
				// is 2; with none, 0.
				for (int i = 0; i < NowArea.Stages.Length; i++)
				{
					if (NowArea.Stages[i].GetIsSelection())
					{
						index = i;
					}
				}
				nowStages[(int)difficulty] = NowArea.Stages[index];
                SetCharacterPosition(NowStage);
				SetCampaignLabel(response.campaigns);
				questScenario.CompleteQuestArea();

				// The end action runs only on success, so invalid stays active after a failure.
				if (endAction != null)
				{
					endAction();
				}
            }
			else
			{
				if (BaseSystem.GetException() == null)
				{
					BaseSystem.SetException(new System.Exception());
				}
			}
		}

		private void SetQuestAreaInfo(QuestAreaResponse response, bool isInit)
		{
			foreach (string key in response.areas.Keys)
			{
                // i is the enum index and areaNum an index into areas, e.g. difficulty "3" with
                // num "4" fills slot Tough of areas[4].
                int i = GetDifficultyNumber(int.Parse(response.areas[key].difficulty));
                int areaNum = StringUtil.ToInt(response.areas[key].num);
                
                // A tutorial area is shared by all difficulties, so its data goes into every info
                // slot.
                if (response.areas[key].difficulty == "1")
                {
                    for (int j = 0; j < areas[areaNum].GetInfoLength(); j++)
                    {
                        areas[areaNum].SetAreaName(response.areas[key].name, j);
                        areas[areaNum].SetId(StringUtil.ToInt(key), j);
                        areas[areaNum].SetCanPlay((response.areas[key].can_play == "0") ? false : true, j);

						Color color;
						if (ColorUtility.TryParseHtmlString(response.areas[key].color, out color))
						{
							areas[areaNum].SetAreaColor(color, j);
						}
					}
                }
                else
                {
                    areas[areaNum].SetAreaName(response.areas[key].name, i);
					areas[areaNum].SetId(int.Parse(key), i);
					areas[areaNum].SetCanPlay((response.areas[key].can_play == "0") ? false : true, i);

					Color color;
					if (ColorUtility.TryParseHtmlString(response.areas[key].color, out color))
					{
						areas[areaNum].SetAreaColor(color, i);
					}
				}
				
				// clearAreaIds only grows here, tracking the highest playable area index per
				// difficulty.
				if (response.areas[key].can_play == "1" && areaNum > clearAreaIds[i])
				{
					clearAreaIds[i] = areaNum;
				}
			}
			int difficulty = GetDifficultyNumber(int.Parse(response.area.difficulty));
			// Every difficulty is pointed at the returned area's index.
			for (int i = 0; i < Enum.GetNames(typeof(Difficulty)).Length; i++)
			{
                nowAreaIds[i] = StringUtil.ToInt(response.area.num);
			}

			this.difficulty = (Difficulty)Enum.ToObject(typeof(Difficulty), difficulty);
			isTutorialArea = response.area.difficulty == "1" ? true : false;

			Stage[] stages = NowArea.Stages;
			bool isGameClear = true;
			PlayerData playerData = UserData.GetPlayerData();
            bool isGotoNextRace = playerData.isGotoNextRace;
            for (int i = 0; i < response.stages.Length; i++)
			{
				int num = int.Parse(response.stages[i].num);
				// Server stage numbers are 1-based; stageNum is the 0-based slot in the area's
				// Stages.
				int stageNum = num - 1;
				stages[stageNum].StageName = response.stages[i].name;
				stages[stageNum].StageId = StringUtil.ToInt(response.stages[i].id);
				stages[stageNum].CanPlay = (response.stages[i].can_play == "1") ? true : false;
				stages[stageNum].Number = StringUtil.ToInt(response.stages[i].num);

				bool isMission1 = (response.stages[i].flg_mission1 == "0") ? false : true;
				bool isMission2 = (response.stages[i].flg_mission2 == "0") ? false : true;
				bool isMission3 = (response.stages[i].flg_mission3 == "0") ? false : true;
				stages[stageNum].SetMissionMedal(isMission1, isMission2, isMission3);

                QuestStagesResponseData stage = response.stages[i];
                // Unplayable stages show as not cleared; otherwise the first matching case picks
                // the mark.
                if (stage.can_play != CommonDefine.INVALID)
                {
                    // On the init fetch, a new playable stage at the stored position is either
                    // shown normal when going to the next race, or hidden as not cleared so
                    // SetRoutesEffect can reveal it later.
                    if (isInit && playerData.questNowStage == stageNum && stage.flg_new == CommonDefine.FLAG_ON && stage.can_play == CommonDefine.VALID)
                    {
                        if (isGotoNextRace)
                        {
                            stages[stageNum].SetNormal(isTutorialArea);
                        }
                        else
                        {
                            isClearProduction = true;
                            stages[stageNum].SetNotClear();
                        }
                    }
                    else if (response.stages[i].flg_new == CommonDefine.FLAG_ON)
                    {
                        stages[stageNum].SetNewMark(isTutorialArea);
                    }
                    else if (response.stages[i].flg_clear == CommonDefine.FLAG_ON)
                    {
                        stages[stageNum].SetClear(isTutorialArea);
                    }
                    else
                    {
                        stages[stageNum].SetNormal(isTutorialArea);
                    }
                }
                else
                {
                    stages[stageNum].SetNotClear();
                }
                
				// Any uncleared stage makes the area uncleared; a response with no stages leaves
				// it true.
				if (stage.flg_clear == CommonDefine.FLAG_OFF)
				{
					isGameClear = false;
				}
            }
            
			int step = playerData.step;

			isDisplayClearingDay = step >= 29;
			
			// With isDisplayClearingDay, only a gift with its popup flag on starts a celebration,
			// and the gift's id, count and name are kept for the dialog.
			if (isDisplayClearingDay){
				if (response.area_clear_gift != null){
					if (response.area_clear_gift.flg_popup == CommonDefine.FLAG_ON)
					{
                        isClearProduction = true;

						itemId = StringUtil.ToInt(response.area_clear_gift.id);
						itemNumber = StringUtil.ToInt(response.area_clear_gift.num );

                        if (response.items.ContainsKey(response.area_clear_gift.id)){
                            itemName = response.items[response.area_clear_gift.id].name;
                        }
					}
				}
			}
			else if (isGameClear && step == 13)
			{
                isClearProduction = true;
			}

			NowArea.IsClear = isGameClear;

			isDifficultyRelease = false;

			// Difficulty release applies only to non-tutorial Normal areas with a pending
			// celebration.
			if (isClearProduction)
            {
                if (!isTutorialArea && this.difficulty == Difficulty.Normal)
                {
                    isDifficultyRelease = NowArea.GetCanPlay((int)Difficulty.Tough);
                }
			}
			else
            {
				// With nothing to celebrate, the tutorial scenario is told the moving effect is
				// done at once.
				questScenario.SetMovingEffectEnd();
			}

			// Only the current area is built and shown; every other area object is hidden.
			for (int i = 0; i < areas.Length; i++)
			{
				if (i == nowAreaIds[(int)this.difficulty])
				{
					SetArea(areas[i]);
				}
				else
				{
					areas[i].gameObject.SetActive(false);
				}
			}
			
		}

		/// <summary>
		/// Called after the walk or from OnShow; on success it fills raceConfirmationInfo, opens
		/// the dialog and sets scene.
		/// </summary>
		private IEnumerator GetQuestStageInfo(Stage nowStage)
		{
			QuestStageConnection con = new QuestStageConnection(nowStage.StageId);
			con.Connect();
			while (!con.isDone)
			{
				yield return null;
			}
			QuestStageResponse response = con.GetResponse();
            
			if (string.IsNullOrEmpty(con.error) && con.responseCode == Game.Constants.HTTP_OK)
			{
				QuestAreaResponseData area = response.area;
				QuestStagesResponseData stage = response.stage;
				string[] temp = stage.elements;
				SetNextStageInfo(stage, area);
				raceConfirmationInfo.areaName = area.name;
				raceConfirmationInfo.areaId = NowArea.GetId((int)difficulty);
				raceConfirmationInfo.clearCondition = stage.clear_content;
				raceConfirmationInfo.clearReward = stage.goal_gift_num;
                raceConfirmationInfo.costNumber = int.Parse(stage.stamina);
				raceConfirmationInfo.isCampaign = isCampaign;
				raceConfirmationInfo.campaignStartPeriod = campaignStartPeriod;
				raceConfirmationInfo.campaignEndPeriod = campaignEndPeriod;
				raceConfirmationInfo.clearGiftId = StringUtil.ToInt(stage.goal_gift_id);

				// Cleared first so element flags from the previous stage do not carry over.
				raceConfirmationInfo.isIslandTypeGrass = false;
				raceConfirmationInfo.isIslandTypeWater = false;
				raceConfirmationInfo.isIslandTypeDesert = false;
				raceConfirmationInfo.isIslandTypeFire = false;
				raceConfirmationInfo.isIslandTypeIce = false;
				raceConfirmationInfo.isIslandTypePoison = false;
				// Each element string sets one flag; unknown strings are ignored.
				for (int i = 0; i < temp.Length; i++)
				{
					switch (temp[i])
					{
						case "32":
							raceConfirmationInfo.isIslandTypeGrass = true;
							break;
						case "16":
							raceConfirmationInfo.isIslandTypeWater = true;
							break;
						case "8":
							raceConfirmationInfo.isIslandTypeDesert = true;
							break;
						case "4":
							raceConfirmationInfo.isIslandTypeFire = true;
							break;
						case "2":
							raceConfirmationInfo.isIslandTypeIce = true;
							break;
						case "1":
							raceConfirmationInfo.isIslandTypePoison = true;
							break;
						default:
							break;
					}
				}

				raceConfirmationInfo.leavingConditions = stage.condition_content;
				// A best time of "0" is shown as the no-record text.
				if (stage.best_time == "0")
				{
					raceConfirmationInfo.selfBestTime = "記録なし";
				}
				else 
				{
					raceConfirmationInfo.selfBestTime = stage.best_time;
				}
				raceConfirmationInfo.stageId = StringUtil.ToInt(stage.id);
				raceConfirmationInfo.stageName = stage.name;
				raceConfirmationInfo.stageNumber = StringUtil.ToInt(stage.num);
				
				raceConfirmationInfo.gold.missionName = stage.mission1_content;
				raceConfirmationInfo.gold.missionKey = StringUtil.ToInt(stage.mission1_key);
				raceConfirmationInfo.gold.kind = StringUtil.ToInt(stage.mission1_kind);
				raceConfirmationInfo.gold.isAchieved = StringUtil.ToInt(stage.flg_mission1) == 0 ? false : true;
                raceConfirmationInfo.gold.rewardId = StringUtil.ToInt(stage.mission1_id);
				raceConfirmationInfo.gold.rewardCount = StringUtil.ToInt(stage.mission1_num);
				raceConfirmationInfo.silver.missionName = stage.mission2_content;
				raceConfirmationInfo.silver.missionKey = StringUtil.ToInt(stage.mission2_key);
				raceConfirmationInfo.silver.kind = StringUtil.ToInt(stage.mission2_kind);
				raceConfirmationInfo.silver.isAchieved = StringUtil.ToInt(stage.flg_mission2) == 0 ? false : true;
				raceConfirmationInfo.silver.rewardId = StringUtil.ToInt(stage.mission2_id);
				raceConfirmationInfo.silver.rewardCount = StringUtil.ToInt(stage.mission2_num);
				raceConfirmationInfo.copper.missionName = stage.mission3_content;
				raceConfirmationInfo.copper.missionKey = StringUtil.ToInt(stage.mission3_key);
				raceConfirmationInfo.copper.kind = StringUtil.ToInt(stage.mission3_kind);
				raceConfirmationInfo.copper.isAchieved = StringUtil.ToInt(stage.flg_mission3) == 0 ? false : true;
				raceConfirmationInfo.copper.rewardId = StringUtil.ToInt(stage.mission3_id);
				raceConfirmationInfo.copper.rewardCount = StringUtil.ToInt(stage.mission3_num);
				raceConfirmationInfo.title = stage.name;
				raceConfirmationInfo.areaColor = area.color;
				raceConfirmationInfo.weatherName = stage.weather.name;
				raceConfirmationInfo.weatherImagePath = stage.weather.image_path;

				// プレゼント情報のセット
				Dictionary<string, ItemResponseData> items = response.items;
				if (items != null)
				{
					if (items.ContainsKey(stage.goal_gift_id))
					{
						raceConfirmationInfo.clearItemName = items[stage.goal_gift_id].name;
					}
					string keyGold = raceConfirmationInfo.gold.rewardId.ToString();
					if (items.ContainsKey(keyGold))
					{
						raceConfirmationInfo.gold.rewardName = items[keyGold].name;
					}
					string keySilver = raceConfirmationInfo.silver.rewardId.ToString();
					if (items.ContainsKey(keySilver))
					{
						raceConfirmationInfo.silver.rewardName = items[keySilver].name;
					}
					string keyCopper = raceConfirmationInfo.copper.rewardId.ToString();
					if (items.ContainsKey(keyCopper))
					{
						raceConfirmationInfo.copper.rewardName = items[keyCopper].name;
					}
				}
				var characters = response.characters;
				if (characters != null)
				{
					string keyGold = raceConfirmationInfo.gold.rewardId.ToString();
					if (characters.ContainsKey(keyGold))
					{
						raceConfirmationInfo.gold.rewardName = characters[keyGold].name;
					}
					string keySilver = raceConfirmationInfo.silver.rewardId.ToString();
					if (characters.ContainsKey(keySilver))
					{
						raceConfirmationInfo.silver.rewardName = characters[keySilver].name;
					}
					string keyCopper = raceConfirmationInfo.copper.rewardId.ToString();
					if (characters.ContainsKey(keyCopper))
					{
						raceConfirmationInfo.copper.rewardName = characters[keyCopper].name;
					}
				}

				//ステージ確認画面のセットアップ
				raceConfirmation.SetDialog(raceConfirmationInfo);
				// Also stores the stage in player data, so the screen reopens on it.
				SetCharacterPosition(nowStage);

				int id = (int)this.difficulty;
				nowStages[id] = nowStage;
				questScenario.CompleteQuestStageConnection();
				scene = Scene.RaceConfimation;
			}
			else
			{
				if (BaseSystem.GetException() == null)
				{
					BaseSystem.SetException(new System.Exception());
				}
			}

			// Runs on both paths, unlike the area fetches whose callers check GetException
			// themselves.
			BaseSystem.HandlingException();
		}
        
        /// <summary>
        /// Server 1 and 2 map to Normal, 3 to Tough, anything else to Easy; "3" gives 1.
        /// </summary>
        private int GetDifficultyNumber(int difficulty)
        {
            switch (difficulty)
            {
                case 1:
                case 2:
                    return (int)Difficulty.Normal;
                case 3:
                    return (int)Difficulty.Tough;
                default:
                    return (int)Difficulty.Easy;
            }
        }

		/// <summary>
		/// Writes into the shared RaceData the stage that follows this one, for use after the race.
		/// </summary>
		private void SetNextStageInfo(QuestStagesResponseData stage, QuestAreaResponseData area)
		{
			RaceData race = UserData.GetRaceData();
			race.isExistNextStage = false;
			race.isOpenNextStage = false;
			race.nextStageId = 0;
			race.nextAreaId = 0;
			

			int stageNumber = int.Parse(stage.num);
			int areaNumber = int.Parse(area.num);

			// ステージ数だけ回して次のステージ番号があったら
			// 次のステージIDをセット
			foreach (Stage s in NowArea.Stages)
			{
				if (s.Number == stageNumber + 1)
				{
					race.isExistNextStage = true;
					race.nextStageId = s.StageId;
					race.nextAreaId = NowArea.GetId((int)difficulty);
					race.isOpenNextStage = s.CanPlay;
					break;
				}
			}

			// At an area's last stage, the next area's first stage is used if that area is
			// playable; otherwise nothing next is recorded.
			if (!race.isExistNextStage)
			{
				foreach (Area areaData in areas)
				{
					if (areaData.Num == areaNumber + 1 && areaData.GetCanPlay((int)difficulty))
					{
						race.nextStageId = areaData.Stages[0].StageId;
						race.nextAreaId = areaData.GetId((int)difficulty);
						race.isExistNextStage = true;
						race.isOpenNextStage = true;
						break;
					}
				}
			}
		}

		private void SetCampaignLabel(List<CampaignResponse> campaigns)
		{
			var areaId = NowArea.GetId((int)difficulty);
			
			// Hidden by default; only a matching campaign turns it back on.
			campaign.SetActive(false);
			isCampaign = false;

			// Returns early, so the label stays hidden for this stage after the breakthrough
			// tutorial.
			if (TutorialScreen.Instance.GetIsAfterBreakthroughTutorial(NowStage.StageId))
				return;

			if (campaigns != null)
			{
				for (int i = 0; i < campaigns.Count; i++)
				{
					// Only stamina campaigns whose target ids include this area's server id show
					// the label; a later match overwrites the image and period.
					if (campaigns[i].kind == ((int)CampaignResponse.CampaignKind.STAMINA_NOT_DECREASE).ToString())
					{
						for (int j = 0; j < campaigns[i].target_ids.Length; j++)
						{
							if (campaigns[i].target_ids[j] == areaId.ToString())
							{
								campaign.SetActive(true);
                                campaignImage.sprite = AssetData.GetCampaignLabel(campaigns[i].image_path);
								isCampaign = true;
								campaignStartPeriod = CampaignUtitlty.GetCampaignPeriod(campaigns, i, true);
								campaignEndPeriod = CampaignUtitlty.GetCampaignPeriod(campaigns, i, false);
							}
						}
					}
				}
			}
		}
	}
}
