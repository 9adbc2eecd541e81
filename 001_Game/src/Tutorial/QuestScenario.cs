/*
 * Drives the tutorial explanations on the quest screen, keyed on the player's stored tutorial
 * step. Public entry points are called on quest-screen events such as tapping the character, the
 * end of a move effect, closing popups, a successful item change and the end of an area-opening
 * effect. Each picks a chain of explanation steps for the current step value and schedules its
 * first link through SetWait. Update fires that single pending callback once the wait has elapsed,
 * the UI is unlocked and no common-scene effect is playing. Each link opens a message window,
 * tips, a focus or tap guidance on TutorialScreen and passes the next link as its completion
 * callback, pausing tutorial time while text is read and restarting it before the player must act.
 */
using System.Collections;
using UnityEngine;

namespace Tutorial {
    /// <summary>
    /// クエストに於ての解説演出を管理するスクリプト。
    /// </summary>
    [RequireComponent(typeof(UnscaledTime))]
    public class QuestScenario : MonoBehaviour {
        /// <summary>エリア0のステージ１を指をさすターゲットの位置調整用のゲームオブジェクトです。</summary>
        [SerializeField]
        private Transform area0Stage1 = null;

        /// <summary>エリア0のステージ２を指をさすターゲットの位置調整用のゲームオブジェクトです。</summary>
        [SerializeField]
        private Transform area0Stage2 = null;

        /// <summary>エリア0のステージ３を指をさすターゲットの位置調整用のゲームオブジェクトです。</summary>
        [SerializeField]
        private Transform area0Stage3 = null;

        /// <summary>出発を指をさすターゲットの位置調整用のゲームオブジェクトです。</summary>
        [SerializeField]
        private Transform departureButton = null;

        /// <summary>チーム出発を指をさすターゲットの位置調整用のゲームオブジェクトです。</summary>
        [SerializeField]
        private Transform teamDepartureButton = null;

        /// <summary>チーム解説から次にすすむ矢印用ボタン</summary>
        [SerializeField]
        private Transform teamConfirmationButton = null;

        /// <summary>おめでとうを指をさすターゲットの位置調整用のゲームオブジェクトです。</summary>
        [SerializeField]
        private Transform congraturationsButton = null;

        /// <summary>おめでとうのゲームオブジェクトです。</summary>
        [SerializeField]
        private GameObject congraturations = null;

        /// <summary>次のエリアを指をさすターゲットの位置調整用のゲームオブジェクトです。</summary>
        [SerializeField]
        private Transform nextAreaButton = null;

        /// <summary>雲</summary>
        [SerializeField]
        Transform cloud = null;

        /// <summary>主人公の行動イベント</summary>
        private Transform character;

        /// <summary>移動第二段階待ち</summary>
        private bool isStage2WaitEnd = false;

        /// <summary>移動第三段階待ち</summary>
        private bool isStage3WaitEnd = false;

        /// <summary>操作を受け付けない時間</summary>
        private float waitTime;

        /// <summary>待ち時間後の実行コールバック</summary>
        private System.Action onClose;

        /// <summary>タイマー用</summary>
        private UnscaledTime unscaledTime;

        /// <summary>ポーズ中か</summary>
        private bool pauseStatus = false;

        // チュートリアルのステップで進行不可能な状態になることがあるので、エラー判定
        private static bool isError = false;
        private static System.Action cachedCallback;

        #region パブリックメソッド

        /// <summary>
        /// このスクリプトを使用して解説を行えるか否かを取得を行います。
        /// <returns>有無</returns>
        /// </summary>
        public bool GetCanStart() {
            // Step 13 is accepted here even though the explanation entry points act on 14 only;
            // step 13 matters in ConnectChangeItem.
            switch (UserData.GetPlayerData().step) {
                case 4:
                case 5:
                case 7:
                case 8:
                case 10:
                case 11:
                case 13:
                case 14: {
                    return true;
                }

            }

            return false;
        }

        /// <summary>
        /// クエスト画面で主人公をタップすると説明演出が出現する。
        /// </summary>
        public void StartFirstExplanation(Transform character) {
            // 進行不可能ならスキップ
            if (isError) {
                return;
            }

            // Each pair of step values starts the same chain. Steps 4/5 show the J chain after 1.5
            // s, 7/8 and 10/11 only count this tap toward the two-event gates, 14 starts the U
            // chain after 1 s, and any other step does nothing. The character transform is kept
            // for the guidance that points from the character to a stage.
            switch (UserData.GetPlayerData().step) {
                case 4:
                case 5: {
                    this.character = character;

                    SetWait(1.5f, SetJ1);
                    break;
                }

                case 7:
                case 8: {
                    this.character = character;

                    SetStage2WaitEnd();
                    break;
                }

                case 10:
                case 11: {
                    this.character = character;

                    SetStage3WaitEnd();
                    break;
                }

                case 14: {
                    SetWait(1f, SetU1);
                    break;
                }


            }
        }

        /// <summary>
        /// 移動演出の終了通知を送る
        /// </summary>
        public void SetMovingEffectEnd() {
            // Whichever of this call and the character tap comes second schedules the next
            // explanation. If the tap comes first, it sets isStage2WaitEnd, and this call then
            // finds the flag set and schedules N2 after 1.5 s.
            switch (UserData.GetPlayerData().step) {
                case 7:
                case 8: {
                    SetStage2WaitEnd();
                    break;
                }

                case 10:
                case 11: {

                    SetStage3WaitEnd();
                    break;
                }
            }
        }

        /// <summary>
        /// クエストエリアのポップアップを閉じた段階で呼ばれる。
        /// </summary>
        public void CompleteQuestArea() {
            switch (UserData.GetPlayerData().step) {
                case 14: {
                    // Only step 14 reacts here, scheduling U4 after 2 s.
                    SetWait(2f, SetU4);
                    break;
                }
            }

        }

        /// <summary>
        /// Jポップアップを消した後にK解説する用。
        /// </summary>
        public void CompleteQuestStageConnection() {
            // Steps 7/8 jump straight to K5, the departure-button guidance that ends the K chain,
            // instead of replaying K1 to K4. Steps 10/11 go to Q4.
            switch (UserData.GetPlayerData().step) {
                case 4:
                case 5: {
                    SetWait(1f, SetK1);
                    break;
                }

                case 7:
                case 8: {
                    SetWait(1f, SetK5);
                    break;
                }

                case 10:
                case 11: {
                    SetWait(1f, SetQ4);
                    break;
                }
            }
        }

        /// <summary>
        /// アイテムチェンジ（ゲート）成功時に呼ばれる。
        /// </summary>
        public void CompleteUnitData() {
            switch (UserData.GetPlayerData().step) {
                case 10:
                case 11: {
                    // Starts the Q6 chain one second after the item change.
                    SetWait(1f, SetQ6);
                    break;
                }
            }
        }

        /// <summary>
        /// エリアオープン後の演出終了通知を受け取る
        /// </summary>
        public void CompleteAreaOpeningEffect() {
            // 進行不可能ならスキップ
            if (isError) {
                return;
            }

            // Scheduling goes through TutorialScreen.AddStep, and U1 is queued 0.5 s after that
            // callback runs.
            TutorialScreen.Instance.AddStep(delegate () {
                SetWait(0.5f, SetU1);
            }, true);
        }

        #endregion

        #region UnityEvent
        /// <summary>
        /// Awake
        /// </summary>
        private void Awake() {
            unscaledTime = GetComponent<UnscaledTime>();
        }

        /// <summary>
        /// 更新
        /// </summary>
        private void Update() {
            // While the application is paused, no pending callback fires.
            if (pauseStatus) {
                return;
            }

            if (onClose != null) {
                // ゲーム操作をブロックしたタイミングなら追加しない
                if (Base.Ui.UiLocker.IsLocked()) {
                    return;
                }
                
                // 待ち時間が終わったら
                if (unscaledTime.GetElapsedTime() >= waitTime) {

                    // エフェクト再生しているなら追加しない
                    if (CommonScene.GetInstance().IsActiveEffect()) {
                        // An active common-scene effect likewise delays the callback without
                        // resetting the timer, so the callback fires on the first free frame after
                        // the wait.
                        return;
                    }

                    // The timer is ended before the callback runs, so a callback that calls
                    // SetWait again starts a fresh timer and installs its own onClose.
                    unscaledTime.EndTime();

                    onClose();

                    // If the callback restarted the timer through SetWait, onClose now holds the
                    // new callback and must be kept. Otherwise the finished callback is cleared so
                    // that it runs only once.
                    if (!unscaledTime.GetIsStart()) {
                        onClose = null;
                    }
                }
            }
        }

        /// <summary>
        /// OnApplicationPause.
        /// </summary>
        /// <param name="pauseStatus">ポーズ中か</param>
        private void OnApplicationPause(bool pauseStatus) {
            this.pauseStatus = pauseStatus;
        }

        /// <summary>
        /// OnEnable
        /// </summary>
        private void OnEnable() {
            // SetBlock receives true while the step is 14 or below and false beyond that, each
            // time this component is enabled.
            TutorialScreen.Instance.SetBlock(UserData.GetPlayerData().step <= 14);
        }
        #endregion

        #region サブルーチン

        /// <summary>
        /// どちらか一方が終了するとコールバックを実行する。
        /// </summary>
        private void SetStage2WaitEnd() {
            // The first of the two events sets the flag, and the second finds it set and
            // schedules. The flag is not cleared after scheduling, so any further call from either
            // source schedules N2 again.
            if (isStage2WaitEnd) {
                SetWait(1.5f, SetN2);
            } else {
                isStage2WaitEnd = true;
            }
        }

        /// <summary>
        /// どちらか一方が終了するとコールバックを実行する。
        /// </summary>
        private void SetStage3WaitEnd() {
            // The same two-event gate for stage 3, ending in Q2.
            if (isStage3WaitEnd) {
                SetWait(1.5f, SetQ2);
            } else {
                isStage3WaitEnd = true;
            }
        }

        /// <summary>
        /// First link of the J chain. Time stops and message 7 opens at the given rect, then J2
        /// shows the AreaAndRacePoints tips and J3 shows message 8. Finally J4 restarts time and
        /// points at stage 1.
        /// </summary>
        private void SetJ1() {

            // チュートリアル画面の取得を行います。
            TutorialScreen tutorialScreen = TutorialScreen.Instance;

            // チュートリアル画面の一時停止を行います。
            tutorialScreen.SetStopTime();

            // メッセージボックスの表示を行います。
            tutorialScreen.OpenMessageWindow(7, null, new Vector2(-225f, 33f), new Vector2(220f, 240f), SetJ2);
        }

        private void SetJ2() {

            // チュートリアル画面の取得を行います。
            TutorialScreen tutorialScreen = TutorialScreen.Instance;

            // メッセージボックスの表示を行います。
            tutorialScreen.OpenTips(Tips.Timing.AreaAndRacePoints, SetJ3);
        }

        private void SetJ3() {

            // チュートリアル画面の取得を行います。
            TutorialScreen tutorialScreen = TutorialScreen.Instance;

            // メッセージボックスの表示を行います。
            tutorialScreen.OpenMessageWindow(8, null, new Vector2(-225f, 33f), new Vector2(220f, 240f), delegate () {
                // レースエリアのステージ1の位置を指し示す。
                SetJ4();
            });
            return;
        }

        private void SetJ4() {

            // チュートリアル画面の取得を行います。
            TutorialScreen tutorialScreen = TutorialScreen.Instance;

            // チュートリアル画面の一時停止を再開します。
            tutorialScreen.SetRestartTime();

            // Guidance targets area0Stage1 together with the stored character transform, and the
            // cloud is then added as an extra target. N3 and Q3 repeat this for stages 2 and 3,
            // shifting both the arrow and the rect 265 units right per stage (-225, 40, 305).
            tutorialScreen.SetTapGuidance(area0Stage1, new Vector2(-100f, -82f), new Vector2(-225f, 33f), MessageWindow.Direction.UpperLeft, new Vector2(220f, 240f), null, character);
            tutorialScreen.SetOptionTargetAdd(cloud);
        }

        /// <summary>
        /// K chain: messages 9, 10 and 92 play in sequence with time stopped. K3 then restarts time
        /// and focuses the description rect, and only after that focus completes does K4 stop time
        /// again for message 11 over the same rect.
        /// </summary>
        private void SetK1() {

            // チュートリアル画面の取得を行います。
            TutorialScreen tutorialScreen = TutorialScreen.Instance;

            // チュートリアル画面の一時停止を行います。
            tutorialScreen.SetStopTime();

            // メッセージボックスの表示を行います。
            tutorialScreen.OpenMessageWindow(9, null, delegate () {
                SetK2();
            });
        }

        private void SetK2() {

            // チュートリアル画面の取得を行います。
            TutorialScreen tutorialScreen = TutorialScreen.Instance;

            // メッセージボックスの表示を行います。
            tutorialScreen.OpenMessageWindow(10, null, delegate () {
                tutorialScreen.OpenMessageWindow(92, null, delegate () {
                    SetK3();
                });
            });
        }

        private void SetK3() {

            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetRestartTime();
            tutorialScreen.SetFocus(DESCRIPTION_POSITION, DESCRIPTION_SIZE, delegate () {
                SetK4();
            });
        }

        private void SetK4() {

            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetStopTime();

            tutorialScreen.OpenMessageWindow(11, null, DESCRIPTION_POSITION, DESCRIPTION_SIZE, delegate () {
                SetK5();
            });
        }

        /// <summary>
        /// Ends the K chain with guidance on the departure button; this is also the direct target
        /// for steps 7/8.
        /// </summary>
        private void SetK5() {

            // チュートリアル画面の取得を行います。
            TutorialScreen tutorialScreen = TutorialScreen.Instance;

            // チュートリアル画面の一時停止を再開します。
            tutorialScreen.SetRestartTime();

            // チュートリアルを促すターゲットを設定を行います。
            tutorialScreen.SetTapGuidance(departureButton, new Vector2(770f, -221f), MessageWindow.Direction.BottomLeft, new Vector2(545f, 200f));
        }

        /// <summary>
        /// Opens message 29 with time stopped, then hands over to N3.
        /// </summary>
        private void SetN2() {

            // チュートリアル画面の取得を行います。
            TutorialScreen tutorialScreen = TutorialScreen.Instance;

            // チュートリアル画面の一時停止を行います。
            tutorialScreen.SetStopTime();

            // メッセージボックスの表示を行います。
            tutorialScreen.OpenMessageWindow(29, null, delegate () {
                // レースエリアのステージ2の位置を指し示す。
                SetN3();
            });
        }

        private void SetN3() {

            // チュートリアル画面の取得を行います。
            TutorialScreen tutorialScreen = TutorialScreen.Instance;

            // チュートリアル画面の一時停止を再開します。
            tutorialScreen.SetRestartTime();

            tutorialScreen.SetTapGuidance(area0Stage2, new Vector2(165f, -82f), new Vector2(40f, 33f), MessageWindow.Direction.UpperLeft, new Vector2(220f, 240f), null, character);
            tutorialScreen.SetOptionTargetAdd(cloud);
        }

        /// <summary>
        /// Message 49 leads to the stage 3 guidance in Q3.
        /// </summary>
        private void SetQ2() {

            // チュートリアル画面の取得を行います。
            TutorialScreen tutorialScreen = TutorialScreen.Instance;

            // チュートリアル画面の一時停止を行います。
            tutorialScreen.SetStopTime();

            // メッセージボックスの表示を行います。
            tutorialScreen.OpenMessageWindow(49, null, delegate () {
                SetQ3();
            });
        }

        private void SetQ3() {

            // チュートリアル画面の取得を行います。
            TutorialScreen tutorialScreen = TutorialScreen.Instance;

            // チュートリアル画面の一時停止を再開します。
            tutorialScreen.SetRestartTime();

            tutorialScreen.SetTapGuidance(area0Stage3, new Vector2(430f, -82f), new Vector2(305f, 33f), MessageWindow.Direction.UpperLeft, new Vector2(220f, 240f), null, character);
            tutorialScreen.SetOptionTargetAdd(cloud);
        }

        /// <summary>
        /// Shows message 50, then Q5 points at the team confirmation button.
        /// </summary>
        private void SetQ4() {

            // チュートリアル画面の取得を行います。
            TutorialScreen tutorialScreen = TutorialScreen.Instance;

            // チュートリアル画面の一時停止を行います。
            tutorialScreen.SetStopTime();

            // メッセージボックスの表示を行います。
            tutorialScreen.OpenMessageWindow(50, null, delegate () {
                SetQ5();
            });
        }

        private void SetQ5() {

            // チュートリアル画面の取得を行います。
            TutorialScreen tutorialScreen = TutorialScreen.Instance;

            // チュートリアル画面の一時停止を再開します。
            tutorialScreen.SetRestartTime();

            tutorialScreen.SetTapGuidance(teamConfirmationButton, new Vector2(230f, -91f), MessageWindow.Direction.UpperLeft, new Vector2(420f, 150f), null, null, true);
        }

        /// <summary>
        /// Q6 to Q12 run after an item change: message 51, the team confirmation tips, a focus on
        /// the item rect, messages 52 and 53 over that rect, then guidance to the team departure
        /// button. Time stays stopped through Q7, restarts for the focus in Q9, stops in Q10 and
        /// restarts in Q12.
        /// </summary>
        private void SetQ6() {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetStopTime();

            tutorialScreen.OpenMessageWindow(51, null, delegate () {
                SetQ7();
            });
        }



        private void SetQ7() {

            // チュートリアル画面の取得を行います。
            TutorialScreen tutorialScreen = TutorialScreen.Instance;

            // メッセージボックスの表示を行います。
            tutorialScreen.OpenTips(Tips.Timing.TeamConfirmation, delegate () {
                SetQ9();
            });
        }

        private void SetQ9() {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetRestartTime();
            tutorialScreen.SetFocus(ITEM_POSITION, ITEM_SIZE, delegate () {
                SetQ10();
            });
        }

        private void SetQ10() {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetStopTime();

            tutorialScreen.OpenMessageWindow(52, null, ITEM_POSITION, ITEM_SIZE, delegate () {
                SetQ11();
            });
        }

        private void SetQ11() {

            // チュートリアル画面の取得を行います。
            TutorialScreen tutorialScreen = TutorialScreen.Instance;

            // メッセージボックスの表示を行います。
            tutorialScreen.OpenMessageWindow(53, null, ITEM_POSITION, ITEM_SIZE, delegate () {
                SetQ12();
            });

        }

        private void SetQ12() {

            // チュートリアル画面の取得を行います。
            TutorialScreen tutorialScreen = TutorialScreen.Instance;

            // チュートリアル画面の一時停止を再開します。
            tutorialScreen.SetRestartTime();

            tutorialScreen.SetTapGuidance(teamDepartureButton, new Vector2(265f, -284f), MessageWindow.Direction.BottomLeft, new Vector2(545f, 185f));
        }

        /// <summary>
        /// U1 to U3 show messages 74 and 75 with time stopped, then guide the player to the next
        /// area button.
        /// </summary>
        private void SetU1() {

            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetStopTime();

            // メッセージボックスの表示を行います。
            tutorialScreen.OpenMessageWindow(74, null, delegate () {
                SetU2();
            });
        }

        private void SetU2() {

            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetStopTime();

            // メッセージボックスの表示を行います。
            tutorialScreen.OpenMessageWindow(75, null, delegate () {
                SetU3();
            });
        }

        private void SetU3() {

            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetRestartTime();

            tutorialScreen.SetTapGuidance(nextAreaButton, new Vector2(651f, -107f), new Vector2(814f, -208f), MessageWindow.Direction.BottomRight, new Vector2(290f, 210f));
        }

        /// <summary>
        /// U4 to U7 show messages 76 and 77 over the stage 7 icon rect and then message 78. They
        /// end with guidance on the home button's parent transform, whose completion advances the
        /// step through AddStep with no further callback.
        /// </summary>
        private void SetU4() {

            // チュートリアル画面の取得を行います。
            TutorialScreen tutorialScreen = TutorialScreen.Instance;

            // チュートリアル画面の一時停止を行います。
            tutorialScreen.SetStopTime();

            // メッセージボックスの表示を行います。
            tutorialScreen.OpenMessageWindow(76, null, STAGE7_ICON_POSITION, STAGE7_ICON_SIZE, delegate () {
                SetU5();
            });
        }

        private void SetU5() {

            // チュートリアル画面の取得を行います。
            TutorialScreen tutorialScreen = TutorialScreen.Instance;

            // メッセージボックスの表示を行います。
            tutorialScreen.OpenMessageWindow(77, null, STAGE7_ICON_POSITION, STAGE7_ICON_SIZE, delegate () {
                SetU6();

            });
        }

        private void SetU6() {

            // チュートリアル画面の取得を行います。
            TutorialScreen tutorialScreen = TutorialScreen.Instance;

            // メッセージボックスの表示を行います。
            tutorialScreen.OpenMessageWindow(78, null, delegate () {
                SetU7();
            });
        }

        private void SetU7() {

            // チュートリアル画面の取得を行います。
            TutorialScreen tutorialScreen = TutorialScreen.Instance;

            // チュートリアル画面の一時停止を再開します。
            tutorialScreen.SetRestartTime();

            tutorialScreen.SetTapGuidance(CommonMenuScene.GetInstance().HomeButton.transform.parent, TutorialScreen.HOME_BUTTON_ARROW_POSITION, TutorialScreen.HOME_BUTTON_FOCUS_OFFSET, MessageWindow.Direction.BottomLeft, TutorialScreen.HOME_BUTTON_FOCUS_SIZE, delegate () {
                // ｽﾃｯﾌﾟを一つ進める。
                TutorialScreen.Instance.AddStep(null);
            }, null, true);
        }

        private void SetStep() {
            // This method registers itself as the AddStep callback while the step is below 27, so
            // it continues only as long as each round raises the step, and it stops at 27 or more.
            if (UserData.GetPlayerData().step < 27) {
                TutorialScreen.Instance.AddStep(SetStep, true);
            }
        }

        /// <summary>
        /// Only restarts tutorial time.
        /// </summary>
        private void CompleteChangeItem() {
            // チュートリアル画面の取得を行います。
            TutorialScreen tutorialScreen = TutorialScreen.Instance;

            // チュートリアル画面の一時停止を再開します。
            tutorialScreen.SetRestartTime();
        }

        #endregion

        #region 条件判定

        /// <summary>
        /// 待つです。
        /// </summary>
        /// <param name="waitTime">待ち時間の長さ</param>
        /// <param name="onClose">完了時に呼ばれる処理</param>
        private void SetWait(float waitTime, System.Action onClose) {
            // Only one wait can be pending at a time. A second call before the first fires
            // replaces both the delay and the callback, and it restarts the timer.
            this.waitTime = waitTime;
            this.onClose = onClose;
            unscaledTime.StartTime();
        }

        #endregion

        #region 非同期コルーチン

        /// <summary>
        /// 変更アイテムの追加。
        /// </summary>
        public static IEnumerator ConnectChangeItem(System.Action onClose = null) {

            // Steps 10/11 give the selected team an item when it has none, and steps 13/14 refresh
            // item counts from the server; any other step makes no request. onClose runs at the
            // end in every case, failures included.
            switch (UserData.GetPlayerData().step) {
                case 10:
                case 11: {

                    // A team that already holds items is left as it is.
                    if (PlayerData.GetSelectTeamData().itemCount == 0) {

                        // ゲートでアイテムを持ってない時に
                        if (UserData.GetPlayerData().step == 11) {
                            // その場からスキップボタンを押してどこかに行こうとしている
                            // スキップ処理に時間がかかりアイテムがなくなった後に
                            // ゲートで変更アイテムの付与をしてしまうかもしれないので
                            // スキップ処理が終わるまで待つ。
                            yield return TutorialScreen.ConnectSkipMember(2); ;
                        }

                        // ユニットに適当なアイテムを持たせる。
                        Game.Core.Net.UnitChangeConnection con = new Game.Core.Net.UnitChangeConnection(PlayerData.GetSelectTeamData().id,
                            null,
                            null,
                            null,
                            null,
                            "910004");

                        // The item id string is sent in the last argument. On success, that same
                        // string parsed with StringUtil.ToInt indexes raceItems, whose count is
                        // set to 1, and the unit data from the response replaces the stored unit.
                        con.Connect(true);

                        while (!con.isDone) {
                            yield return null;
                        }

                        if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK) {
                            // 所持アイテムの数を正す。
                            UserData.GetPlayerData().raceItems[Base.Util.StringUtil.ToInt("910004")].count = 1;

                            // ユニット情報更新
                            Game.Core.Net.UnitListResponse.UnitData data = con.GetResponse().unit;
                            UserData.GetPlayerData().SetUnitResponse(data);
                        } else {

                            // isError is set only when no exception is already pending, so a
                            // failure during an already failing flow leaves the flag unchanged.
                            if (BaseSystem.GetException() == null) {
                                isError = true;
                                BaseSystem.SetException(new System.Exception());
                            }
                        }
                    }

                    break;
                }

                case 13:
                case 14: {

                    Game.Core.Net.MemberItemsConnection con = new Game.Core.Net.MemberItemsConnection();
                    con.Connect(true);

                    while (!con.isDone) {
                        yield return null;
                    }

                    if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK) {
                        // 新たに所持していることになったアイテムの個数を与える。
                        Game.Core.Net.MemberItemsResponse response = con.GetResponse();

                        // アイテムの所持状況を更新
                        UserData.GetPlayerData().SetItemResponse(response);

                        // データオブジェクトに情報を当て込む
                        TeamData teamData = PlayerData.GetSelectTeamData();

                        // Only the first race item whose parsed id matches the team's item id has
                        // its count copied; if none matches, nothing is copied.
                        foreach(Game.Core.Net.MemberItemResponseData temp in response.member_items.race) {
                            int itemId = Base.Util.StringUtil.ToInt(temp.item_id);
                            if (teamData.itemId == itemId) {
                                PlayerData.SetRaceItemCount(itemId, Base.Util.StringUtil.ToInt(temp.item_num));
                                break;
                            }
                        }

                    } else {
                        if (BaseSystem.GetException() == null) {
                            isError = true;
                            BaseSystem.SetException(new System.Exception());
                        }
                    }

                    // Processes any exception recorded in this branch before the callback runs.
                    BaseSystem.HandlingException();

                    break;
                }
            }

            if (onClose != null) {
                onClose();
            }
        }

        #endregion

        /// <summary>アイテムの大きさ</summary>
        public static readonly Vector2 ITEM_SIZE = new Vector2(220f, 200f);

        /// <summary>アイテムの位置</summary>
        public static readonly Vector2 ITEM_POSITION = new Vector2(702f, 25f);

        /// <summary>エリアアイコンの大きさ</summary>
        public static readonly Vector2 STAGE7_ICON_SIZE = new Vector2(200f, 180f);

        /// <summary>エリアアイコンの位置</summary>
        public static readonly Vector2 STAGE7_ICON_POSITION = new Vector2(702f, 79f);

        /// <summary>説明文の大きさ</summary>
        public static readonly Vector2 DESCRIPTION_SIZE = new Vector2(545f, 340f);

        /// <summary>説明文の位置</summary>
        public static readonly Vector2 DESCRIPTION_POSITION = new Vector2(500f, -256f);

    }
}
