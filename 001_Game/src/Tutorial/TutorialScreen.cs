/*
 * Central tutorial controller, reached through the static Instance that Awake sets. It forwards
 * focus, arrow, flick and message requests to MessageWindow and tip requests to Tips, and it
 * pauses and resumes game time. It also drives the tutorial step: every step change is a request
 * whose response step is written into PlayerData, reported to analytics for new steps up to 30,
 * and followed by BaseSystem exception handling. GetReturnPointScene uses the saved step to pick
 * the scene to resume in, advancing the step first where that step's work was already done. Skip
 * requests move the player past stages and save the quest position locally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Base.Util;
using Game;
using Game.Core.Net;

namespace Tutorial
{
	/// <summary>
	/// チュートリアル画面
	/// </summary>
	public class TutorialScreen : MonoBehaviour
	{

        /// <summary>
        /// ステップの定義.
        /// (進捗管理上務めている値は、Step番号-1の順に処理する事)
        /// </summary>
        public enum Step
        {
			/// <summary>
			/// Numbering starts at 1, so values run from First = 1 to ArenaRelease = 30, matching
			/// the values compared with PlayerData.step.
			/// </summary>
			First = 1,
            NameDetermination,
            HomeScreen,
            Race1Start,
            Race1End,
            Race1Result,
            Race2Start,
            Race2End,
            Race2Result,
            Race3Start,
            Race3End,
            Race3Result,
            AreaClearPopup,
            AreaSelectionScreen,
            HomeFarmIndependentTray,
            AutonomousTray,
            VoluntaryCompletion,
            LevelUpRankUp,
            LevelUpHomeMove,
            ExecutionOfGachaTopGacha,
            GachaProduction,
            GachaTop,
            FarmScreen,
            SwapCharacter,
			LeaderCharacteristics,
			ChangeLeader,
			TightenTheTutorial,
			AnnouncementBanner,
			CampaignActivation,
			ArenaRelease
        }

		/// <summary>
		/// メッセージウィンドウ
		/// </summary>
		[SerializeField]
		private MessageWindow messageWindow;

		/// <summary>
		/// チュートリアルスキップ1ポップアップ
		/// </summary>
		[SerializeField]
		private TutorialSkip1Window tutorialSkip1Window;

		/// <summary>
		/// チュートリアルスキップ2ポップアップ
		/// </summary>
		[SerializeField]
		private TutorialSkip2Window tutorialSkip2Window;

		/// <summary>
		/// ヘルプタップ説明ボタンのフォーカスサイズ
		/// </summary>
		public static readonly Vector2 HOME_BUTTON_FOCUS_SIZE = new Vector2(178.0f, 200.0f);
		/// <summary>
		/// ヘルプタップ説明ボタンのフォーカスオフセット
		/// </summary>
		public static readonly Vector2 HOME_BUTTON_FOCUS_OFFSET = new Vector2(0.0f, 0.0f);
		/// <summary>
		/// ヘルプタップ説明ボタンの押下位置
		/// </summary>
		public static readonly Vector2 HOME_BUTTON_ARROW_POSITION = new Vector2 (110.0f, 122.0f);

		/// <summary>
		/// Tips
		/// </summary>
		[SerializeField]
		private Tutorial.Tips tips;

		/// <summary>
		/// コントローラーブロック
		/// </summary>
		[SerializeField]
		private GameObject block;
        /// <summary>
        /// pushストップ時のtimeScale値
        /// </summary>
        private float nowTimeScale;

        /// <summary>
        /// チュートリアルステージID 1回目
        /// </summary>
        public const int TUTORIAL_STAGE1_ID = 101001;

        /// <summary>
        /// チュートリアルステージID 2回目
        /// </summary>
        public const int TUTORIAL_STAGE2_ID = 101002;

        /// <summary>
        /// チュートリアルステージID 3回目
        /// </summary>
        public const int TUTORIAL_STAGE3_ID = 101003;

        /// <summary>
        /// チュートリアル後のエリア1のID
        /// </summary>
        public const int AREA1_NORMAL_ID = 102001;

        /// <summary>
        /// カメラマネージャー
        /// </summary>
        [SerializeField]
        private Camera mainCamera;

        /// <summary>
        /// ベースカメラのポジション
        /// </summary>
        private Vector3 mainCameraPosition;

        /// <summary>
        /// ベースカメラのOrthographicSizeポジション
        /// </summary>
        private float mainCameraOrthographicSize;

        /// <summary>
        /// 自身のインスタンス
        /// </summary>
        private static TutorialScreen instance;

        /// <summary>
        /// 前回のステップ保持
        /// </summary>
        private int prevStep;

        /// <summary>
        /// 自身のインスタンス取得
        /// </summary>
        public static TutorialScreen Instance
        {
            // Null until Awake has run, and ConnectSkipMember also depends on it.
            get { return instance; }
        }

		/// <summary>
		/// SDチュートリアルステップ数
		/// (チュートリアルスタートがIDが1で始まる)
		/// </summary>
		private const int TUTORIAL_STEP_MAX = 30;

        /// <summary>
        /// ステップ長取得.
        /// Step.の列挙型数から1を引いた値を返す
        /// </summary>
        /// <returns>The step length.</returns>
        public int GetStepLength()
        {
			// With 30 Step names this returns 29.
			int c = Enum.GetNames(typeof(Step)).Length - 1;
            return c;
        }

        /// <summary>
        /// チュートリアル中かどうかを取得
        /// </summary>
        /// <returns></returns>
        public bool GetIsTutorial()
        {
			// Steps 1 to 28 count as tutorial; CampaignActivation (29) and ArenaRelease (30) do
			// not.
			return UserData.GetPlayerData().step < 29;
        }

        ///=============================
        ///チュートリアルメッセージ
        ///=============================
        /// <summary>
        /// メッセージウィンドウを開く
        /// </summary>
        /// <param name="id"></param>
        /// <param name="onSkip"></param>
        /// <param name="onClose"></param>
        /// <param name="optionMessage"></param>
	    public void OpenMessageWindow(int id, Action<int> onSkip, Action onClose = null, string optionMessage = null)
	    {
			// This method and the overloads below pass their arguments unchanged to MessageWindow,
			// which does the display work.
			messageWindow.Open(id, onSkip, onClose, optionMessage);
	    }

        public void OpenMessageWindow(int id, Action<int> onSkip, Vector2 focusPosition, Vector2 focusSize, Action onClose = null, string optionMessage = null, Transform target = null)
        {
			messageWindow.Open(id, onSkip, focusPosition, focusSize, onClose, optionMessage, target);
        }
        
	    public void OpenMessageWindow(int id, Action<int> onSkip, Vector2 focusPosition, Vector2 focusSize, Vector2 subFocusPosition, Vector2 subFocusSize, 
        	Action onClose = null, string optionMessage = null, Transform target = null, Transform subTarget = null)
        {
			messageWindow.Open(id, onSkip, 
				focusPosition, focusSize, subFocusPosition, subFocusSize, 
				onClose, optionMessage, target, subTarget);
        }
        
	    public void OpenMessageWindow(int id, Action<int> onSkip, Transform target, Vector2 arrowPosition, MessageWindow.Direction direction, Vector2 focusSize, Action onClose = null, string optionMessage = null, Transform optionTarget = null)
	    {
			messageWindow.Open(id, onSkip, target, arrowPosition, direction, focusSize, onClose, optionMessage, optionTarget);
	    }

        /// <summary>
        /// テキストウィンドウの設定
        /// </summary>
        /// <param name="target"></param>
        /// <param name="onClose"></param>
        public void SetDialog(Transform target, Action onClose = null)
        {
            this.messageWindow.SetDialog(target, onClose);
        }

        /// <summary>
        /// 画面タップイベントのセッティング
        /// </summary>
        /// <param name="onTapScreen"></param>
        public void SetTouchScreen(Action onTapScreen = null)
        {
            this.messageWindow.SetTouchScreen(onTapScreen);
        }

        /// <summary>
        /// 対象オブジェクトタップイベントのセッティング
        /// </summary>
        /// <param name="target"></param>
        /// <param name="onClose"></param>
        public void SetTouchScreen(Transform target, Action onClose = null)
        {
            this.messageWindow.SetTouchScreen(target, onClose);
        }

        /// <summary>
        /// チュートリアル終了時、画面の初期化をおこなう
        /// </summary>
        public void SetEndTouchScreen()
        {
            this.messageWindow.SetEndTouchScreen();
        }

        /// <summary>
        /// チュートリアル用タップガイドの設定
        /// </summary>
        /// <param name="target"></param>
        /// <param name="arrowPosition"></param>
        /// <param name="direction"></param>
        /// <param name="focusSize"></param>
        /// <param name="onClose"></param>
        /// <param name="optionTarget"></param>
        /// <param name="isArrowOffset"></param>
        public void SetTapGuidance(Transform target, Vector2 arrowPosition, MessageWindow.Direction direction, Vector2 focusSize, Action onClose = null, Transform optionTarget = null, bool isArrowOffset = false)
        {
            this.messageWindow.SetTapGuidance(target, arrowPosition, direction, focusSize, onClose, optionTarget, isArrowOffset);
        }

		/// <summary>
		/// チュートリアル用タップガイドの設定(Focusポジション指定)
		/// </summary>
		/// <param name="target"></param>
		/// <param name="arrowPosition"></param>
		/// <param name="focusPosition"></param>
		/// <param name="direction"></param>
		/// <param name="focusSize"></param>
		/// <param name="onClose"></param>
		/// <param name="optionTarget"></param>
		/// <param name="isArrowOffset"></param>
		public void SetTapGuidance(Transform target, Vector2 arrowPosition, Vector2 focusPosition, MessageWindow.Direction direction, Vector2 focusSize, Action onClose = null, Transform optionTarget = null, bool isArrowOffset = false)
		{
			this.messageWindow.SetTapGuidance(target, arrowPosition, focusPosition, direction, focusSize, onClose, optionTarget, isArrowOffset);
		}

        /// <summary>
        /// チュートリアル用フォーカスの設定
        /// </summary>
        /// <param name="position">座標</param>
        /// <param name="size">サイズ</param>
        /// <param name="onClose">次のチュートリアルに進めるアクション</param>
        /// <param name="target">次のチュートリアルに進むタップ位置</param>
        public void SetFocus(Vector2 position, Vector2 size, Action onClose = null, Transform target = null)
        {
            this.messageWindow.SetFocus(position, size, onClose, target);
        }

		/// <summary>
		/// チュートリアル用フォーカスの設定(2つ指定版)
		/// </summary>
		/// <param name="position">座標</param>
		/// <param name="size">サイズ</param>
		/// <param name="subPosition">2つ目の座標</param>
		/// <param name="subSize">2つ目のサイズ</param>
		/// <param name="onClose">次のチュートリアルに進めるアクション</param>
		/// <param name="target">次のチュートリアルに進むタップ位置</param>
		/// <param name="subTarget">2つ目の次のチュートリアルに進むタップ位置</param>
		public void SetFocus(Vector2 position, Vector2 size, Vector2 subPosition, Vector2 subSize, Action onClose = null, Transform target = null, Transform subTarget = null)
		{
			this.messageWindow.SetFocus(position, size, subPosition, subSize, onClose, target, subTarget);
		}

        /// <summary>
        /// チュートリアル用フォーカスの設定_フリックアニメ付き
        /// </summary>
        /// <param name="position"></param>
        /// <param name="size"></param>
        /// <param name="isFlickOn"></param>
        /// <param name="target"></param>
        /// <param name="onClose"></param>
        public void SetFocus(Vector2 position, Vector2 size, bool isFlickOn, Transform target, Action onClose = null, Transform offsetTarget = null)
        {
            this.messageWindow.SetFocus(position, size, isFlickOn, target, onClose, offsetTarget);
        }

        /// <summary>
        /// フリックアニメーションのセット
        /// </summary>
        /// <param name="isFlickOn"></param>
        /// <param name="target"></param>
        /// <param name="onClose"></param>
        public void SetFlickAnimation(bool isFlickOn, Transform target, Action onClose = null)
        {
            this.messageWindow.SetFlickAnimation(isFlickOn, target, onClose);
        }

        /// <summary>
        /// フリックアニメーションの終了判定
        /// </summary>
        /// <returns></returns>
        public bool GetIsFlickAnimation()
        {
            return this.messageWindow.GetIsFlickAnimation();
        }

        /// <summary>
        /// フリック終了アクション
        /// </summary>
        /// <param name="isFlickOn"></param>
        /// <returns></returns>
        public bool SetEndFlickAnimation(bool isFlickOn)
        {
            return this.messageWindow.SetEndFlickAnimation(isFlickOn);
        }

        /// <summary>
        /// フリックアニメ取得
        /// </summary>
        /// <returns></returns>
        public FlickAnimation GetFlickanimation()
        {
            return messageWindow.GetFlickAnimation();
        }

        /// <summary>
		/// タップ範囲に追加する
		/// </summary>
		/// <param name="target"></param>
		public void SetOptionTargetAdd(Transform target)
		{
			messageWindow.SetOptionTargetAdd(target);
		}

        /// <summary>
        /// チュートリアルをstopする
        /// </summary>
        public bool SetStopTime()
        {
            // A scale of zero or less means time is already stopped, and returning false keeps the
            // saved scale from being overwritten with 0.
            if (Time.timeScale <= 0)
            {
                return false;
            }
            // For example, at scale 1, nowTimeScale becomes 1 and the game pauses; SetRestartTime
            // then restores 1 and clears the saved value.
            nowTimeScale = Time.timeScale;
            Time.timeScale = 0;
            return true;
        }

        /// <summary>
        /// stopさせたチュートリアルをrestartする
        /// </summary>
        public bool SetRestartTime()
        {
            // Zero means no stop is pending, so a restart without a matching stop does nothing and
            // returns false.
            if(nowTimeScale <= 0)
            {
                return false;
            }
            Time.timeScale = nowTimeScale;
            // Clearing the saved value makes a second restart call do nothing.
            nowTimeScale = 0;
            return true;
        }

        /// <summary>
        /// チュートリアルブロック設定処理
        /// </summary>
        /// <param name="isActive"></param>
        public void SetBlock(bool isActive)
        {
            this.block.SetActive(isActive);
        }

        /// <summary>
        /// チュートリアルブロック取得処理
        /// </summary>
        /// <returns></returns>
        public bool GetIsBlock()
        {
            // Reports the block object's own active flag, not whether it is active in the
            // hierarchy.
            return this.block.activeSelf;
        }


        /// <summary>
        /// チュートリアルの終了(Step31が存在しないので、MessageWindowにSetEnd()追加した)
        /// </summary>
        public void SetEnd()
        {
            this.messageWindow.SetEnd();
        }

        /// <summary>
		/// チュートリアル途中でアプリを終了した際に戻る
		/// </summary>
		/// <param name="onEnd">On end.</param>
		public void GetReturnPointScene(Action<string> onEnd) {
			// Maps the step saved in PlayerData to the scene to resume in, and onEnd receives the
			// scene name. Where AddStep is used, onEnd runs only from its completion callback, so
			// only after a successful step request.
			int step = UserData.GetPlayerData ().step;
			switch (step) {
			case (int)Step.NameDetermination:
				// At NameDetermination the step is advanced once before going home.
				AddStep (() => {
					if (onEnd != null) {
						onEnd (Constants.SCENE_HOME);
					}
				});
				break;
			case (int)Step.First:
			case (int)Step.HomeScreen:
			case (int)Step.TightenTheTutorial:
				if (onEnd != null) {
					onEnd (Constants.SCENE_HOME);
				}
				break;
			case (int)Step.HomeFarmIndependentTray:
				// 育成中の候補者が存在していたらFarm
				StartCoroutine (ConnectUnitList (new Action<UnitListResponse> (response => {
					foreach (UnitListResponse.UnitData unitResponse in response.units) {
						if (unitResponse.character1.flg_training != "0" || unitResponse.character2.flg_training != "0" || unitResponse.character3.flg_training != "0") {
							AddStep (() => {
								if (onEnd != null) {
									onEnd (Constants.SCENE_FARM);
								}
							}, true);
							return;
						}
					}
					if (onEnd != null) {
						onEnd (Constants.SCENE_HOME);
					}
				})));
				break;
			case (int)Step.Race1End:
				// Race end steps ask the quest area whether the matching stage (1 to 3) is already
				// cleared; ConnectQuestArea decides whether to advance.
				StartCoroutine (ConnectQuestArea (1, onEnd));
				break;
			case (int)Step.Race2End:
				StartCoroutine (ConnectQuestArea (2, onEnd));
				break;
			case (int)Step.Race3End:
				StartCoroutine (ConnectQuestArea (3, onEnd));
				break;
			case (int)Step.Race1Start:
			case (int)Step.Race2Start:
			case (int)Step.Race3Start:
					if (onEnd != null) {
						onEnd (Constants.SCENE_QUEST);
					}
				break;
			case (int)Step.AreaSelectionScreen:
				// The footprint flag is cleared before the quest scene is entered again at area
				// selection.
				UserData.GetPlayerData().isSetFootprint = false;
				if (onEnd != null) {
					onEnd (Constants.SCENE_QUEST);
				}
				break;
			case (int)Step.Race1Result:
			case (int)Step.Race2Result:
			case (int)Step.Race3Result:
			case (int)Step.AreaClearPopup:
				// Result and area-clear steps are advanced once before the quest scene is entered
				// again.
				AddStep (() => {
					if (onEnd != null) {
						onEnd (Constants.SCENE_QUEST);
					}
				});
				break;
			case (int)Step.ExecutionOfGachaTopGacha:
			case (int)Step.GachaTop:
				if (onEnd != null) {
					onEnd (Constants.SCENE_GACHA);
				}
				break;
			case (int)Step.GachaProduction:
				AddStep (() => {
					if (onEnd != null) {
						onEnd (Constants.SCENE_GACHA);
					}
				});
				break;
			case (int)Step.AutonomousTray:
			case (int)Step.VoluntaryCompletion:
			case (int)Step.LevelUpRankUp:
			case (int)Step.LevelUpHomeMove:
			case (int)Step.FarmScreen:
			case (int)Step.SwapCharacter:
			case (int)Step.LeaderCharacteristics:
			case (int)Step.ChangeLeader:
				if (onEnd != null) {
					onEnd (Constants.SCENE_FARM);
				}
				break;
			case (int)Step.AnnouncementBanner:
				if (onEnd != null) {
					onEnd (Constants.SCENE_ANNOUNCEMENT);
				}
				break;
			// Any step not listed, including values outside the enum range, resumes at home.
			default:
				if (onEnd != null) {
					onEnd (Constants.SCENE_HOME);
				}
				break;
			}
		}

		/// <summary>
		/// Tipsを開く
		/// </summary>
		/// <param name="timing"></param>
		/// <param name="onClose"></param>
		public void OpenTips(Tips.Timing timing, Action onClose = null)
		{
			this.tips.Open (timing, onClose);
		}

		/// <summary>
		/// ステップを進める
		/// </summary>
		/// <param name="onComplete"></param>
		/// <param name="isErrorHandling"></param>
		public void AddStep(Action onComplete = null, bool isErrorHandling = true) {
			// Sends a single step request, and the new step comes from the response, not from the
			// caller.
			StartCoroutine (ConnectStepMember (onComplete, isErrorHandling));
		}

		/// <summary>
		/// tutorial skip
		/// </summary>
		/// <param name="stageNumber"></param>
		/// <param name="step"></param>
		/// <param name="onComplete"></param>
		/// <param name="onError"></param>
		public void SetSkipStage(int stageNumber, int step, Action onComplete = null, Action onError = null) {
			// The step advance starts only after the skip request succeeds, and onError is called
			// if either request fails.
			StartCoroutine (ConnectSkipMember (stageNumber, () => {
				StartCoroutine (ConnectStepMember (step, onComplete, onError));
			}, () => {
				if (onError != null) {
					onError();
				}
			},
				true
			));
		}
			
		/// <summary>
		/// チュートリアルスキップ1ポップアップを開く
		/// </summary>
		/// <param name="endAct"></param>
		public void OpenSkip1Window(Action endAct) {
			this.tutorialSkip1Window.Open (endAct);
		}

		/// <summary>
		/// チュートリアルスキップ2ポップアップを開く
		/// </summary>
		/// <param name="endAct"></param>
		public void OpenSkip2Window(Action endAct) {
			this.tutorialSkip2Window.Open (endAct);
		}
		/// <summary>
		/// チュートリアルスキップ1
		/// </summary>
		/// <param name="nextAction"></param>
		public void SetSkipStep1(Action nextAction)
		{
			StartCoroutine (ConnectTutorialSkip1Member(nextAction));
		}

		/// <summary>
		/// チュートリアルスキップ2
		/// </summary>
		public void SetSkipStep2()
		{
			StartCoroutine (ConnectTutorialSkip2Member());
		}

        /// <summary>
        /// チュートリアルバトル、ブレイクスルー後のバトルかどうか
        /// </summary>
        /// <param name="stageId">ステージID</param>
        /// <returns>判定結果</returns>
        public bool GetIsAfterBreakthroughTutorial(int stageId)
        {
            // True only for stage IDs 101001, 101002 and 101003.
            switch(stageId)
            {
                case TUTORIAL_STAGE1_ID:
                case TUTORIAL_STAGE2_ID:
                case TUTORIAL_STAGE3_ID:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// カメラ位置の設定
        /// </summary>
        /// <param name="targetCamera"></param>
        public void SetCameraPosition(Camera targetCamera)
        {
            // Copies another camera's view; SetInitCameraPosition undoes this with the values
            // captured in Awake.
            this.mainCamera.transform.position = targetCamera.transform.position;
            this.mainCamera.orthographicSize = targetCamera.orthographicSize;
        }

        /// <summary>
        /// カメラ位置を初期位置へ
        /// </summary>
        public void SetInitCameraPosition()
        {
            this.mainCamera.transform.position = this.mainCameraPosition;
            this.mainCamera.orthographicSize = this.mainCameraOrthographicSize;
        }

		/// <summary>
		/// ステップを更新
		/// </summary>
		/// <param name="step"></param>
		/// <param name="onComplete"></param>
		/// <param name="onError"></param>
		/// <returns></returns>
		private IEnumerator ConnectStepMember(int step, Action onCompete = null, Action onError = null)
        {
            // エラーフラグ
            bool isError = false;

            PlayerData data = UserData.GetPlayerData();
			// Requests are sent one at a time until PlayerData.step equals the target. If the
			// local step is already at or past the target, nothing is sent and onCompete runs at
			// once. For example, step 5 with target 7 sends two requests if each response raises
			// the step by one.
			if (data.step  < step) {
				while (step != data.step) {
					MemberStepConnection connection = new MemberStepConnection ();
					connection.Connect (true);
					while (!connection.isDone) {
						yield return null;
					}
					if (string.IsNullOrEmpty (connection.error) && connection.responseCode == HttpStatus.OK) {
						UserData.GetPlayerData ().step = StringUtil.ToInt (connection.GetResponse ().member.step);
						int nowStep = UserData.GetPlayerData ().step;
						// Analytics are sent only for a step above the last one recorded and not
						// beyond TUTORIAL_STEP_MAX, so a repeated step is not reported twice.
						if (nowStep > prevStep && nowStep <= TUTORIAL_STEP_MAX) {
							yield return StartCoroutine (Analytics.TrackEvent (Analytics.TUTORIAL, nowStep.ToString(), 1));
							Analytics.AdjustTrackEvent (nowStep.ToString ());
							Analytics.TapJoyTutorialTrackEvent (nowStep.ToString ());
						}
						prevStep = nowStep;
					} else {
						// 例外確認
						if (BaseSystem.GetException () == null) {
							BaseSystem.SetException (new Exception ());
						}

						isError = true;
						// The loop stops at the first failure, and the remaining steps are not
						// requested.
						break;
					}
				}
			}

            // Only one of onError and onCompete runs, and exception handling follows either one.
            if(isError)
            {
                // 失敗時
                if (onError != null)
                {
                    onError();
                }
            }
            else
            { 
                // 成功
                if (onCompete != null)
                {
                    onCompete();
                }
            }

            // ハンドリングが必要な例外があるか
            BaseSystem.HandlingException();

            yield return null;
        }

		/// <summary>
		/// スキップ更新
		/// </summary>
		/// <param name="stageNumber"></param>
		/// <param name="onComplete"></param>
		/// <param name="onError"></param>
		/// <param name="isErrorHandling"></param>
		/// <returns></returns>
		public static IEnumerator ConnectSkipMember(int stageNumber, Action onComplete = null, Action onError = null, bool isErrorHandling = false)
		{
			// The stage number becomes a tutorial stage ID; for example, 2 gives 101002
			// (TUTORIAL_STAGE2_ID).
			int stageId = 101000 + stageNumber;
			MemberSkipConnection connection = new MemberSkipConnection (stageId);
			connection.Connect (true);
			while (!connection.isDone) {
				yield return null;
			}

			if (string.IsNullOrEmpty (connection.error) && connection.responseCode == HttpStatus.OK) {
				UserData.GetPlayerData ().step = StringUtil.ToInt (connection.GetResponse ().member.step);

				SaveData saveData = SaveData.GetInstance ();
				// The skipped stage number is saved locally as the current quest stage.
				saveData.questNowStage = stageNumber;
				saveData.Save ();

				int nowStep = UserData.GetPlayerData ().step;
				// This is a static method, so it reads and updates prevStep through instance,
				// which Awake must already have set.
				if (nowStep > instance.prevStep && nowStep <= TUTORIAL_STEP_MAX) {
					yield return instance.StartCoroutine (Analytics.TrackEvent (Analytics.TUTORIAL, nowStep.ToString(), 1));
					Analytics.AdjustTrackEvent (nowStep.ToString ());
					Analytics.TapJoyTutorialTrackEvent (nowStep.ToString ());
				}
				instance.prevStep = nowStep;

				if (onComplete != null) {
					onComplete ();
				}
			} else {
				// 例外確認
				if (BaseSystem.GetException () == null) {
					BaseSystem.SetException (new Exception ());
				}
					
				if (onError != null) {
					onError ();
				}
				// Time is restarted only when the request got an OK status code but still reported
				// an error string.
				if (connection.responseCode == HttpStatus.OK) {
					Instance.SetRestartTime ();
				}
			}

			// Exception handling is left to the caller unless isErrorHandling is true, and
			// SetSkipStage passes true.
			if (isErrorHandling) {
				BaseSystem.HandlingException ();
			}
		}

        /// <summary>
        /// 初期化
        /// </summary>
        private void Awake()
        {
            // The camera's position and size are captured once here as the values
            // SetInitCameraPosition returns to.
            instance = this;
            mainCameraPosition = this.mainCamera.transform.position;
            mainCameraOrthographicSize = this.mainCamera.orthographicSize;
        }


        //---------------------------
		// Private method
		//---------------------------
		/// <summary>
		/// チュートリアルスキップ1通信処理
		/// </summary>
		/// <param name="nextAction"></param>
		/// <returns></returns>
		private IEnumerator ConnectTutorialSkip1Member(Action nextAction) {
			MemberTutorialSkip1Connection con = new MemberTutorialSkip1Connection ();
			con.Connect (true);
			while (!con.isDone) {
				yield return null;
			}

			if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK) {
				SaveData save = SaveData.GetInstance ();
				// After skip 1 the quest resumes at stage 1 of area AREA1_NORMAL_ID, and
				// nextAction runs only on success.
				save.questNowStage = 1;
				save.questNowAreaId = AREA1_NORMAL_ID;
				save.Save ();

				if (nextAction != null) {
					nextAction ();
				}
			} else {
				// 例外確認
				if (BaseSystem.GetException () == null) {
					BaseSystem.SetException (new Exception ());
				}
			}
			BaseSystem.HandlingException ();
		}

		/// <summary>
		/// チュートリアルスキップ2通信処理
		/// </summary>
		/// <returns></returns>
		private IEnumerator ConnectTutorialSkip2Member() {
			MemberTutorialSkip2Connection con = new MemberTutorialSkip2Connection ();
			con.Connect (true);
			while (!con.isDone) {
				yield return null;
			}

			if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK) {
				// On success, time is resumed and the unit list is reloaded into PlayerData before
				// the home scene is loaded.
				SetRestartTime ();
				yield return StartCoroutine (GetUnitList ());
				CommonScene.GetInstance().ChangeScene(Constants.SCENE_HOME, false, false);
			} else {
				// 例外確認
				if (BaseSystem.GetException () == null) {
					BaseSystem.SetException (new Exception ());
				}
			}
			BaseSystem.HandlingException ();
		}

		/// <summary>
		/// ユニットデータ取得
		/// </summary>
		/// <returns></returns>
		IEnumerator GetUnitList()
		{
			UnitListConnection con = new UnitListConnection ();
			con.Connect (true);
			while (!con.isDone) {
				yield return null;
			}

			// Only the error string is checked here, and its text goes into the exception that the
			// caller's HandlingException then processes.
			if (string.IsNullOrEmpty (con.error)) {
				UnitListResponse res = con.GetResponse ();
				UserData.GetPlayerData().SetUnitResponse(res);
			} else {
				if (BaseSystem.GetException () == null) {
					BaseSystem.SetException (new Exception (con.error));
				}
			}
		}

		/// <summary>
		/// ステップを更新
		/// </summary>
		/// <param name="onComplete"></param>
		/// <param name="isErrorHandling"></param>
		/// <returns></returns>
		private IEnumerator ConnectStepMember(Action onComplete = null, bool isErrorHandling = true)
		{
			MemberStepConnection connection = new MemberStepConnection ();
			connection.Connect (true);
			while (!connection.isDone) {
				yield return null;
			}

			if (string.IsNullOrEmpty (connection.error) && connection.responseCode == HttpStatus.OK) {
				UserData.GetPlayerData ().step = StringUtil.ToInt (connection.GetResponse ().member.step);
				string step = UserData.GetPlayerData ().step.ToString ();
				// Unlike the targeted overload, this reports any step up to TUTORIAL_STEP_MAX,
				// even one equal to prevStep.
				if (int.Parse (step) <= TUTORIAL_STEP_MAX) {
					yield return StartCoroutine (Analytics.TrackEvent (Analytics.TUTORIAL, step.ToString(), 1));
					Analytics.AdjustTrackEvent (step.ToString());
					Analytics.TapJoyTutorialTrackEvent (step.ToString());
				}
				prevStep = int.Parse (step);
				if (onComplete != null) {
					onComplete ();
				}
			} else {
				// 例外確認
				if (BaseSystem.GetException () == null) {
					BaseSystem.SetException (new Exception ());
				}
			}

			// Any pending exception, including one set elsewhere, resumes time and removes the
			// block.
			if (BaseSystem.GetException () != null) {
				SetRestartTime ();
				SetBlock (false);
			}

			if (isErrorHandling) {
				BaseSystem.HandlingException ();
			}
		}


		/// <summary>
		/// 自分のユニット情報取得
		/// </summary>
		/// <returns></returns>
		private IEnumerator ConnectUnitList(Action<UnitListResponse> onComplete)
		{
			UnitListConnection connection = new UnitListConnection ();
			connection.Connect (true);
			while (!connection.isDone) {
				yield return null;
			}

			if (string.IsNullOrEmpty (connection.error) && connection.responseCode == HttpStatus.OK) {
				UnitListResponse unitListResponse = connection.GetResponse ();

				if (onComplete != null) {
					onComplete (unitListResponse);
				}
			} else {
				// 例外確認
				if (BaseSystem.GetException () == null) {
					BaseSystem.SetException (new Exception ());
				}
			}

			BaseSystem.HandlingException();
		}

		/// <summary>
		/// クエスト更新
		/// </summary>
		/// <param name="stageNumber"></param>
		/// <returns></returns>
		private IEnumerator ConnectQuestArea(int stageNumber, Action<string> onEnd)
		{
			QuestAreaConnection connection = new QuestAreaConnection ();
			connection.Connect (true);
			while (!connection.isDone) {
				yield return null;
			}

			if (string.IsNullOrEmpty (connection.error) && connection.responseCode == HttpStatus.OK) {
				QuestAreaResponse response = connection.GetResponse ();
				QuestStagesResponseData[] stages = response.stages;
				// stageNumber 1 to 3 reads stages[0] to stages[2], and a flag other than "0" means
				// the stage is cleared.
				if (stages[stageNumber - 1].flg_clear != "0") {
					// A cleared stage advances two steps in turn, with the second request started
					// only from the first one's completion callback; for example, Race1End to
					// Race1Result to Race2Start if each request raises the step by one.
					AddStep (() => {
						AddStep (() => {
							if (onEnd != null) {
								onEnd (Constants.SCENE_QUEST);
							}
						}, true);
					}, true);
				} else {
					if (onEnd != null) {
						onEnd (Constants.SCENE_QUEST);
					}
				}
			} else {
				// 例外確認
				if (BaseSystem.GetException () == null) {
					BaseSystem.SetException (new Exception ());
				}
			}

			BaseSystem.HandlingException();
		}
	}
}
