/*
 * Scripts the three tutorial races (stages 101001, 101002 and 101003) as chains of small step
 * methods, where each step shows something through TutorialScreen and names the next step as its
 * callback. A step either waits for a UI callback, such as a closed message window, a finished tap
 * guidance or a flick, or arms a single trigger with SetWait (elapsed unscaled time) or SetTargetX
 * (the player's local x position). LateUpdate polls that trigger and fires the stored callback.
 * LateUpdate also forwards one-shot stop-time and restart-time requests and keeps the tutorial
 * camera in place. Callers are expected to run StartScenario first, which caches players and UI
 * transforms used by every later step, then StartDash to hand the chain over to position triggers,
 * and SetRaceFinish at the end.
 */
namespace Tutorial {
    using System;
    using System.Linq;
    using UnityEngine;
    using Base.Ui;
    using Base.Util;

    /// <summary>
    /// Awake fetches UnscaledTime with GetComponent and SetWait uses it without a null check, so
    /// this attribute keeps the component present on the same GameObject.
    /// </summary>
    [RequireComponent(typeof(UnscaledTime))]
    public class RaceScenario : MonoBehaviour, IEscapeHandler {

        /// <summary>
        /// Offset and size pairs passed to TutorialScreen focus, message and tap-guidance calls;
        /// each OFFSET is paired with the SIZE of the same element when a highlighted target is
        /// framed.
        /// </summary>
        public static readonly Vector2 OBSTACLE_SIZE = new Vector2(250f, 210f);
        public static readonly Vector2 OBSTACLE_OFFSET = new Vector2(0f, 74f);
        public static readonly Vector2 CHICK_BOX_SIZE = new Vector2(260f, 270f);
        public static readonly Vector2 CHICK_BOX_OFFSET = new Vector2(0f, 94f);
        public static readonly Vector2 TREASURE_CHEST_SIZE = new Vector2(310f, 230f);
        public static readonly Vector2 TREASURE_CHEST_OFFSET = new Vector2(0f, 85f);
        public static readonly Vector2 RACE_INFO_PANEL_SIZE = new Vector2(1070f, 200f);
        public static readonly Vector2 PANEL_SIZE = new Vector2(200f, 155f);
        public static readonly Vector2 PANEL_PLAYER_POSITION = new Vector2(313f, 448f);
        public static readonly Vector2 PANEL_ENEMY_POSITION = new Vector2(101f, 448f);
        public static readonly Vector2 BOOST_OFFSET = new Vector2(2f, 163f);
        public static readonly Vector2 BOOST_SIZE = new Vector2(410f, 340f);
        public static readonly Vector2 ITEM_ARROW_OFFSET = new Vector2(148f, 217f);
        public static readonly Vector2 ITEM_FOCUS_TAP_OFFSET = new Vector2(1f, 18f);
        public static readonly Vector2 ITEM_FOCUS_OFFSET = new Vector2(1f, 136f);
        public static readonly Vector2 ITEM_SIZE = new Vector2(370f, 290f);
        public static readonly Vector2 RACE_BAR_OFFSET = new Vector2(500f, -78f);
        public static readonly Vector2 SKILL_ARROW_OFFSET = new Vector2(96f, 289f);
        public static readonly Vector2 SKILL_LARGE_ARROW_OFFSET = new Vector2(96f, 309f);
        public static readonly Vector2 SKILL_FOCUS_OFFSET = new Vector2(-1f, 123f);
        public static readonly Vector2 SKILL_FOCUS_LARGE_OFFSET = new Vector2(-1f, 143f);
        public static readonly Vector2 SKILL_FOCUS_SIZE = new Vector2(312f, 260f);
        public static readonly Vector2 SKILL_LARGE_FOCUS_SIZE = new Vector2(360f, 300f);
        public static readonly Vector2 SKILL_LARGE_GAUGE_OFFSET = new Vector2(0f, 42f);
        public static readonly Vector2 SKILL_LARGE_GAUGE_SIZE = new Vector2(360f, 105f);
        public static readonly Vector2 SKILL_GAUGE_OFFSET = new Vector2(0f, 42f);
        public static readonly Vector2 SKILL_GAUGE_SIZE = new Vector2(312f, 105f);
        public static readonly Vector2 TREASURE_OFFSET = new Vector2(120f, -78f);
        public static readonly Vector2 TREASURE_SIZE = new Vector2(280f, 140f);
        public static readonly Vector2 PLAYER_GAUGE_OFFSET = new Vector2(0f, 91f);
        public static readonly Vector2 PLAYER_GAUGE_SIZE = new Vector2(190f, 90f);
        public static readonly Vector2 PLAYER_WEIGHT_OFFSET = new Vector2(0f, 39f);
        public static readonly Vector2 PLAYER_WEIGHT_SIZE = new Vector2(186f, 138f);
        public static readonly Vector2 ENEMY2_GAUGE_OFFSET = new Vector2(0f, 30f);
        public static readonly Vector2 ENEMY2_GAUGE_SIZE = new Vector2(170f, 130f);

        /// <summary>
        /// Scene references assigned in the inspector: the camera that TutorialScreen positions,
        /// the transform highlighted in the stage 101002 treasure step, and the two rank panels
        /// focused in stage 101003.
        /// </summary>
        [SerializeField]
        private Camera mainCamera;
        [SerializeField]
        private Transform treasure;
        [SerializeField]
        private Transform rankerPlayer;
        [SerializeField]
        private Transform rankerEnemy;

        /// <summary>
        /// Invoked by SetEndSkip once a skip completes; stored by StartScenario only for the three
        /// tutorial stages.
        /// </summary>
        private Action onSkip;
        /// <summary>
        /// Filled by SetCommonStartScenario from GameController player slots 4, 2, 3 and 1; steps
        /// dereference them without checks, so no step may run before that call.
        /// </summary>
        private Player targetEnemy;
        private Player enemy1;
        private Player enemy2;
        private Player player;
        /// <summary>
        /// Skill buttons 0 to 2 of the racer selector, used as targets for focus and tap guidance
        /// and for pausing their Animators.
        /// </summary>
        private Transform skillTransform0;
        private Transform skillTransform1;
        private Transform skillTransform2;
        private Transform playerTagController;
        private Transform enemy2TagController;
        private Transform dashButton;
        private Transform itemButton;
        /// <summary>
        /// Set by SetC29 to the first active treasure and reused as the highlight target by SetC30
        /// to SetC32.
        /// </summary>
        private Transform treasureBox;
        /// <summary>
        /// Seconds of unscaled time SetWait waits for; compared with UnscaledTime's elapsed time in
        /// LateUpdate.
        /// </summary>
        private float waitTime;
        /// <summary>
        /// The single pending trigger callback; arming a new trigger replaces it, so only one wait
        /// or position target is active at a time.
        /// </summary>
        private Action onClose;
        private Transform target;
        /// <summary>
        /// Speed maximum of the target enemy's active racer, captured once at scenario start;
        /// SetTargetEnemySpeed scales this base value rather than the current speed.
        /// </summary>
        private float targetEnemyMaxSpeed;
        private Transform touchArea;
        private GameController gameController;
        /// <summary>
        /// One saved Animator slot for a button under tap guidance, with its prior enabled state; a
        /// second disable before the matching enable would overwrite the saved state.
        /// </summary>
        private Animator targetAnimator;
        private bool isTargetAnimatorEnable = false;
        private UnscaledTime unscaledTime;
        /// <summary>
        /// While true, LateUpdate asks TutorialScreen to position mainCamera every frame; skipping
        /// and finishing the race turn it off.
        /// </summary>
        private bool isZoomCamera = false;
        /// <summary>
        /// Selects how LateUpdate tests onClose: true compares unscaled elapsed time with waitTime,
        /// false compares the player's x with targetX.
        /// </summary>
        private bool isTimeMode = false;
        /// <summary>
        /// Player local x that fires onClose in position mode; LateUpdate resets it to 0 before
        /// firing, and 0 also marks that no position target is armed.
        /// </summary>
        private float targetX;
        /// <summary>
        /// One-shot requests consumed by LateUpdate, so steps can ask to stop or restart time from
        /// inside callbacks and have it applied on the next LateUpdate pass.
        /// </summary>
        private bool isSetRestartTime = false;
        private bool isSetStopTime = false;
        /// <summary>
        /// Mirrors OnApplicationPause; while true LateUpdate does nothing, so triggers neither fire
        /// nor forward time requests.
        /// </summary>
        private bool pauseStatus = false;
        /// <summary>
        /// Set when the skip request reports an error; it stops all LateUpdate processing for the
        /// rest of this component's life.
        /// </summary>
        private bool isError = false;

        /// <summary>
        /// Branches on the current stage id; only the three tutorial stages cache state and block
        /// input, and any other stage just restores the menu button outside multiplayer and
        /// unblocks the screen.
        /// </summary>
        public void StartScenario(GameController gameController, Action onSkip) {
            switch (UserData.GetRaceData().stageId) {
                // Stage 101001 has no start-dash lead-in of its own here, so SetL2 arms the
                // opening timed wait right away.
                case 101001: {
                    this.onSkip = onSkip;
                    this.gameController = gameController;

                    SetCommonStartScenario();
                    SetL2();
                    break;
                }
                case 101002: {
                    this.onSkip = onSkip;
                    this.gameController = gameController;
                    // Stages 101002 and 101003 need the touch area for flick and tap-through focus
                    // steps; the true argument lets GetComponentInChildren find it even while
                    // inactive.
                    touchArea = gameController.transform.root.GetComponentInChildren<Race.Ui.TouchArea>(true).transform;

                    // Above step 8 the chest steps are not played (SetC28 routes every step except
                    // 7 and 8 past them), so active treasures are hidden to keep them out of this
                    // run.
                    if (UserData.GetPlayerData().step > 8) {
                        var dictionary = gameController.treasureManager.GetActiveTreasureList();
                        foreach(var o in dictionary.Keys) {
                            o.SetActive(false);
                        }
                    }
                    SetCommonStartScenario();
                    break;
                }
                case 101003: {
                    this.onSkip = onSkip;
                    this.gameController = gameController;
                    touchArea = gameController.transform.root.GetComponentInChildren<Race.Ui.TouchArea>(true).transform;

                    // At steps 10 and 11 every gimmick in the course is deactivated before the
                    // common setup.
                    switch (UserData.GetPlayerData().step) {
                        case 10:
                        case 11:
                            var gimmickList = gameController.gimmickManager.gimmickList;
                            foreach (var g in gimmickList) {
                                g.gameObject.SetActive(false);
                            }
                            break;
                    }
                    SetCommonStartScenario();
                    break;
                }
                // Non-tutorial stages: onSkip and gameController are not stored, and no step
                // method should be reached.
                default: {
                    if (!UserData.GetRaceData().IsMulti()) {
                        gameController.menuButton.gameObject.SetActive(true);
                    }
                    TutorialScreen.Instance.SetBlock(false);
                    break;
                }
            }
        }
        ////////////////////////////////////////////
        /// L
        ////////////////////////////////////////////
        public void SetL2() {
            // Waits 6.4 seconds of unscaled time before the race rules tips, then continues
            // through L3 to L6, which restarts time.
            SetWait(6.4f, SetL3);
        }
        /// <summary>
        /// Stops time and shows the race rules tips; closing them opens message 12.
        /// </summary>
        private void SetL3() {
            isSetStopTime = true;
            TutorialScreen.Instance.OpenTips(Tips.Timing.RaceRules, SetL4);
        }
        private void SetL4() {
            // Every message window also receives SetSkip, which takes the skip number the window
            // reports.
            TutorialScreen.Instance.OpenMessageWindow(12, SetSkip, SetL5);
        }
        private void SetL5() {
            TutorialScreen.Instance.OpenMessageWindow(13, SetSkip, SetL6);
        }
        private void SetL6() {
            // The chain ends here with only a restart request; the next step comes from an outside
            // call to SetL7 and then StartDash.
            TutorialScreen.Instance.OpenTips(Tips.Timing.StartDash, () => {
                isSetRestartTime = true;
            });
        }

        /// <summary>
        /// Stops time and points a message at the start dash button; its window id depends on the
        /// stage (14, 30 or 54). No continuation is passed, so play resumes when StartDash is
        /// called.
        /// </summary>
        public void SetL7(Transform startDashButton) {
            switch (UserData.GetRaceData().stageId) {
                case 101001:
                    isSetStopTime = true;
                    TutorialScreen.Instance.OpenMessageWindow(14, SetSkip, startDashButton, new Vector2(839f, 173f), MessageWindow.Direction.BottomLeft, new Vector2(500f, 200f), null);
                    break;
                case 101002:
                    isSetStopTime = true;
                    TutorialScreen.Instance.OpenMessageWindow(30, SetSkip, startDashButton, new Vector2(839f, 173f), MessageWindow.Direction.BottomLeft, new Vector2(500f, 200f), null);
                    break;
                case 101003:
                    isSetStopTime = true;
                    TutorialScreen.Instance.OpenMessageWindow(54, SetSkip, startDashButton, new Vector2(839f, 173f), MessageWindow.Direction.BottomLeft, new Vector2(500f, 200f), null);
                    break;
            }
        }

        /// <summary>
        /// Speeds the target enemy to 1.16 times its captured maximum (for example 10 becomes 11.6)
        /// so it pulls ahead, then stops time for messages 15 and 16.
        /// </summary>
        private void SetL8() {
            SetTargetEnemySpeed(1.16f);
            isSetStopTime = true;
            TutorialScreen.Instance.OpenMessageWindow(15, SetSkip, SetL9);

        }
        private void SetL9() {
            TutorialScreen.Instance.OpenMessageWindow(16, SetSkip, SetL10);
        }
        /// <summary>
        /// Two chained position triggers: at x 56 the target enemy changes lane, and SetTargetX
        /// then re-arms at 66. Because targetX is above 0 after the callback, LateUpdate keeps the
        /// new onClose.
        /// </summary>
        private void SetL10() {
            isSetRestartTime = true;
            SetTargetX(56f, () => {
                targetEnemy.ChangeLaneDir(1, false, false);
                SetTargetX(66f, SetL1011);
            });
        }
        /// <summary>
        /// Switches each opponent to its racer with the highest stamina ratio and restores the
        /// target enemy's normal speed before the next target at x 78.
        /// </summary>
        private void SetL1011() {
            enemy1.SetActiveRacerInfo(GetNextRacer(enemy1).index);
            enemy2.SetActiveRacerInfo(GetNextRacer(enemy2).index);
            SetTargetEnemySpeed(1.0f);
            targetEnemy.SetActiveRacerInfo(GetNextRacer(targetEnemy).index);
            SetTargetX(78f, SetL11);
        }
        private void SetL11() {
            isSetStopTime = true;

            // Two nested 0.01 second waits let LateUpdate forward the stop request set above
            // before the window opens. This step itself runs from a LateUpdate callback, after
            // that frame's flags were already handled.
            SetWait(0.01f, () => {
                SetWait(0.01f, () => {
                    TutorialScreen.Instance.OpenMessageWindow(17, SetSkip, PLAYER_GAUGE_OFFSET, PLAYER_GAUGE_SIZE, SKILL_LARGE_GAUGE_OFFSET, SKILL_LARGE_GAUGE_SIZE, SetL12, null, playerTagController, skillTransform0);
                });
            });
        }
        private void SetL12() {
            TutorialScreen.Instance.OpenMessageWindow(18, SetSkip, PLAYER_GAUGE_OFFSET, PLAYER_GAUGE_SIZE, SKILL_LARGE_GAUGE_OFFSET, SKILL_LARGE_GAUGE_SIZE, SetL13, null, playerTagController, skillTransform0);
        }
        /// <summary>
        /// Pauses the skill button's Animator while the tap guidance is shown and restores it, then
        /// restarts time, once the player taps.
        /// </summary>
        private void SetL13() {
            SetDisnableAnimator(skillTransform1);
            TutorialScreen.Instance.SetTapGuidance(skillTransform1, SKILL_ARROW_OFFSET, SKILL_FOCUS_OFFSET, MessageWindow.Direction.BottomLeft, SKILL_FOCUS_SIZE, () => {
                SetEnableAnimator();
                isSetRestartTime = true;
                SetTargetX(84f, SetL14);
            });
        }
        private void SetL14() {
            SetTargetEnemySpeed(1.16f);
            isSetStopTime = true;
            TutorialScreen.Instance.OpenMessageWindow(19, SetSkip, SetL15);

        }
        private void SetL15() {
            TutorialScreen.Instance.OpenMessageWindow(20, SetSkip, () => {
                isSetRestartTime = true;
                SetTargetX(105f, SetL16);
            });
        }
        /// <summary>
        /// Highlights the dash button with the boost frame; messages 21 and 22 and the boost tips
        /// follow before the tap guidance in SetL20.
        /// </summary>
        private void SetL16() {
            isSetStopTime = true;
            TutorialScreen.Instance.SetFocus(BOOST_OFFSET, BOOST_SIZE, SetL17, dashButton);
        }
        private void SetL17() {
            TutorialScreen.Instance.OpenMessageWindow(21, SetSkip, BOOST_OFFSET, BOOST_SIZE, SetL18, null, dashButton);
        }
        private void SetL18() {
            TutorialScreen.Instance.OpenMessageWindow(22, SetSkip, BOOST_OFFSET, BOOST_SIZE, SetL19, null, dashButton);
        }
        private void SetL19() {
            TutorialScreen.Instance.OpenTips(Tips.Timing.Boost, SetL20);
        }
        private void SetL20() {
            // The tap guidance here uses literal offsets close to the boost constants; the focus
            // offset differs from BOOST_OFFSET.
            TutorialScreen.Instance.SetTapGuidance(dashButton, new Vector2(145f, 244f), new Vector2(2f, 55), MessageWindow.Direction.BottomLeft, new Vector2(410f, 340f), () => {
                isSetRestartTime = true;
                SetTargetX(142f, SetL21);
            });
        }
        private void SetL21() {
            SetTargetEnemySpeed(1.0f);
            isSetStopTime = true;
            TutorialScreen.Instance.OpenMessageWindow(23, SetSkip, SetL22);
        }
        private void SetL22() {
            TutorialScreen.Instance.OpenMessageWindow(24, SetSkip, SetL23);
        }
        private void SetL23() {
            TutorialScreen.Instance.OpenMessageWindow(25, SetSkip, SetL24);
        }
        private void SetL24() {
            isSetRestartTime = true;
            SetTargetX(145f, SetL2425);
        }
        /// <summary>
        /// Same racer swap as SetL1011, without changing the target enemy's speed.
        /// </summary>
        private void SetL2425() {
            enemy1.SetActiveRacerInfo(GetNextRacer(enemy1).index);
            enemy2.SetActiveRacerInfo(GetNextRacer(enemy2).index);
            targetEnemy.SetActiveRacerInfo(GetNextRacer(targetEnemy).index);
            SetTargetX(151f, SetL25);
        }
        private void SetL25() {
            isSetStopTime = true;
            SetWait(0.01f, () => {
                SetWait(0.01f, () => {
                    TutorialScreen.Instance.OpenMessageWindow(26, SetSkip, PLAYER_GAUGE_OFFSET, PLAYER_GAUGE_SIZE, SKILL_GAUGE_OFFSET, SKILL_GAUGE_SIZE, SetL26, null, playerTagController, skillTransform0);
                });
            });
        }
        private void SetL26() {
            TutorialScreen.Instance.OpenMessageWindow(27, SetSkip, PLAYER_GAUGE_OFFSET, PLAYER_GAUGE_SIZE, SKILL_GAUGE_OFFSET, SKILL_GAUGE_SIZE, SetL27, null, playerTagController, skillTransform0);
        }
        private void SetL27() {
            // Skill button 0 gets the tap guidance this time, with the smaller focus frame and
            // skill gauge constants set by SetL25.
            SetDisnableAnimator(skillTransform0);
            TutorialScreen.Instance.SetTapGuidance(skillTransform0, SKILL_ARROW_OFFSET, SKILL_FOCUS_OFFSET, MessageWindow.Direction.BottomLeft, SKILL_FOCUS_SIZE, () => {
                SetEnableAnimator();
                isSetRestartTime = true;
                SetTargetX(173f, SetL29);
            });
        }
        private void SetL29() {
            isSetStopTime = true;
            TutorialScreen.Instance.OpenMessageWindow(28, SetSkip, () => {
                isSetRestartTime = true;
                SetTargetX(183f, SetCharaChange);
            });
        }
        /// <summary>
        /// Last step of stage 101001: after the final tap it only restarts time and arms no further
        /// trigger, so the scripted chain ends here.
        /// </summary>
        private void SetCharaChange() {
            enemy1.SetActiveRacerInfo(GetNextRacer(enemy1).index);
            enemy2.SetActiveRacerInfo(GetNextRacer(enemy2).index);
            targetEnemy.SetActiveRacerInfo(GetNextRacer(targetEnemy).index);

            SetDisnableAnimator(skillTransform2);
            isSetStopTime = true;
            TutorialScreen.Instance.SetTapGuidance(skillTransform2, SKILL_ARROW_OFFSET, SKILL_FOCUS_OFFSET, MessageWindow.Direction.BottomLeft, SKILL_FOCUS_SIZE, () => {
                SetEnableAnimator();
                isSetRestartTime = true;
            });
        }
        ////////////////////////////////////////////
        /// C
        ////////////////////////////////////////////
        private void SetC2() {
            // First step of the stage 101002 chain, reached from StartDash at x 75. After the tap,
            // a target at x 84 switches the target enemy's racer and x 89 leads to the obstacle
            // focus.
            SetDisnableAnimator(skillTransform1);
            isSetStopTime = true;
            TutorialScreen.Instance.SetTapGuidance(skillTransform1, SKILL_ARROW_OFFSET, SKILL_FOCUS_OFFSET, MessageWindow.Direction.BottomLeft, SKILL_FOCUS_SIZE, () => {
                SetEnableAnimator();
                isSetRestartTime = true;
                SetTargetX(84f, () => {
                    targetEnemy.SetActiveRacerInfo(GetNextRacer(targetEnemy).index);
                    SetTargetX(89f, SetC3);
                });
            });
        }
        private void SetC3() {
            isSetStopTime = true;
            SetWait(0.01f, () => {
                SetWait(0.01f, () => {
                    // Gimmick index 1 is the obstacle framed by OBSTACLE_OFFSET and OBSTACLE_SIZE;
                    // an index past the list end would throw here.
                    TutorialScreen.Instance.SetFocus(OBSTACLE_OFFSET, OBSTACLE_SIZE, SetC4, gameController.gimmickManager.gimmickList[1].transform);
                });
            });

        }
        private void SetC4() {
            TutorialScreen.Instance.OpenMessageWindow(31, SetSkip, OBSTACLE_OFFSET, OBSTACLE_SIZE, SetC5, null, gameController.gimmickManager.gimmickList[1].transform);
        }
        private void SetC5() {
            TutorialScreen.Instance.OpenTips(Tips.Timing.LaneMovement, SetC6);
        }
        private void SetC6() {
            enemy2.SetActiveRacerInfo(GetNextRacer(enemy2).index);
            // The true flag and touchArea are passed with the obstacle focus. Its continuation
            // restarts time and arms x 99, so the race resumes only when TutorialScreen calls
            // back.
            TutorialScreen.Instance.SetFocus(OBSTACLE_OFFSET, OBSTACLE_SIZE, true, touchArea, () => {
                isSetRestartTime = true;
                SetTargetX(99f, SetC7);
            }
            , gameController.gimmickManager.gimmickList[1].transform);
        }
        private void SetC7() {
            isSetStopTime = true;
            TutorialScreen.Instance.OpenMessageWindow(32, SetSkip, SetC8);
        }
        private void SetC8() {
            // Plays the flick animation on the touch area; restart and the next target wait for
            // its callback. OnEscape can complete the same flick from the back key.
            TutorialScreen.Instance.SetFlickAnimation(false, touchArea, () => {
                isSetRestartTime = true;
                SetTargetX(111f, SetC9);
            });
        }
        private void SetC9() {
            // Moves enemy 1 one lane in the -1 direction before messages 33 and 34.
            enemy1.ChangeLaneDir(-1, false, false);
            isSetStopTime = true;
            TutorialScreen.Instance.OpenMessageWindow(33, SetSkip, SetC10);
        }
        private void SetC10() {
            TutorialScreen.Instance.OpenMessageWindow(34, SetSkip, () => {
                SetC10Sub1();
            });
        }
        private void SetC10Sub1() {
            isSetRestartTime = true;
            SetTargetX(117f, () => {
                SetC10Sub2();
            });
        }
        private void SetC10Sub2() {
            // At x 117 the target enemy moves one lane, then time stops for the skill 0 tap
            // guidance that leads to SetC10Sub4.
            targetEnemy.ChangeLaneDir(1, false, false);
            SetDisnableAnimator(skillTransform0);
            isSetStopTime = true;
            TutorialScreen.Instance.SetTapGuidance(skillTransform0, SKILL_ARROW_OFFSET, SKILL_FOCUS_OFFSET, MessageWindow.Direction.BottomLeft, SKILL_FOCUS_SIZE, SetC10Sub4);
        }
        private void SetC10Sub4() {
            SetEnableAnimator();
            isSetRestartTime = true;
            SetTargetX(125f, SetC11);
        }
        private void SetC11() {
            // At x 125 enemy 1 changes lane back, both other opponents swap racers, and after the
            // double wait gimmick index 2 is framed with the chick box constants.
            enemy1.ChangeLaneDir(1, false, false);
            enemy2.SetActiveRacerInfo(GetNextRacer(enemy2).index);
            targetEnemy.SetActiveRacerInfo(GetNextRacer(targetEnemy).index);
            isSetStopTime = true;
            SetWait(0.01f, () => {
                SetWait(0.01f, () => {
                    TutorialScreen.Instance.SetFocus(CHICK_BOX_OFFSET, CHICK_BOX_SIZE, SetC12, gameController.gimmickManager.gimmickList[2].transform);
                });
            });
        }
        private void SetC12() {
            TutorialScreen.Instance.OpenMessageWindow(35, SetSkip, CHICK_BOX_OFFSET, CHICK_BOX_SIZE, SetC13, null, gameController.gimmickManager.gimmickList[2].transform);
        }
        private void SetC13() {
            TutorialScreen.Instance.OpenMessageWindow(36, SetSkip, CHICK_BOX_OFFSET, CHICK_BOX_SIZE, () => {
                isSetRestartTime = true;
                SetTargetX(132f, SetC14);

            }, null, gameController.gimmickManager.gimmickList[2].transform);
        }
        private void SetC14() {
            isSetStopTime = true;
            TutorialScreen.Instance.SetFocus(ITEM_FOCUS_OFFSET, ITEM_SIZE, SetC15, itemButton);
        }
        private void SetC15() {
            TutorialScreen.Instance.OpenMessageWindow(37, SetSkip, ITEM_FOCUS_OFFSET, ITEM_SIZE, SetC16, null, itemButton);
        }
        private void SetC16() {
            // After the item tap, focus moves to the player's gauge head and skill 0 gauge at
            // once; only when that focus closes does the race restart toward x 139.
            TutorialScreen.Instance.SetTapGuidance(itemButton, ITEM_ARROW_OFFSET, ITEM_FOCUS_TAP_OFFSET, MessageWindow.Direction.BottomLeft, ITEM_SIZE, () => {
                TutorialScreen.Instance.SetFocus(PLAYER_GAUGE_OFFSET, PLAYER_GAUGE_SIZE, SKILL_LARGE_GAUGE_OFFSET, SKILL_LARGE_GAUGE_SIZE, () => {
                    isSetRestartTime = true;
                    SetTargetX(139f, SetC17);

                }, playerTagController, skillTransform0);
            });
        }
        private void SetC17() {
            isSetStopTime = true;
            SetWait(0.01f, () => {
                SetWait(0.01f, () => {
                    TutorialScreen.Instance.OpenMessageWindow(38, SetSkip, PLAYER_GAUGE_OFFSET, PLAYER_GAUGE_SIZE, SKILL_LARGE_GAUGE_OFFSET, SKILL_LARGE_GAUGE_SIZE, SetC18, null, playerTagController, skillTransform0);
                });
            });
        }
        private void SetC18() {
            // Makes the target enemy's active racer dash, then restarts toward x 143 (enemy 1
            // swap) and x 150 (target enemy lane change) before stopping again at x 154.
            targetEnemy.GetActiveRacer().Dash();
            isSetRestartTime = true;
            SetTargetX(143f, () => {
                enemy1.SetActiveRacerInfo(GetNextRacer(enemy1).index);
                SetTargetX(150f, SetC18Sub1);
            });
        }
        private void SetC18Sub1() {
            targetEnemy.ChangeLaneDir(1, false, false);
            SetTargetX(154f, SetC19);
        }
        private void SetC19() {
            isSetStopTime = true;
            TutorialScreen.Instance.OpenMessageWindow(39, SetSkip, SetC20);
        }
        private void SetC20() {
            TutorialScreen.Instance.OpenMessageWindow(40, SetSkip, SetC21);
        }
        private void SetC21() {
            TutorialScreen.Instance.SetFocus(SKILL_FOCUS_LARGE_OFFSET, SKILL_LARGE_FOCUS_SIZE, SetC22, skillTransform0);
        }
        private void SetC22() {
            TutorialScreen.Instance.OpenMessageWindow(41, SetSkip, SKILL_FOCUS_LARGE_OFFSET, SKILL_LARGE_FOCUS_SIZE, SetC23, null, skillTransform0);
        }
        private void SetC23() {
            TutorialScreen.Instance.OpenMessageWindow(42, SetSkip, SKILL_FOCUS_LARGE_OFFSET, SKILL_LARGE_FOCUS_SIZE, SetC24, null, skillTransform0);
        }
        private void SetC24() {
            SetDisnableAnimator(skillTransform0);
            // Skill 0 is framed with the large arrow and focus constants here, unlike the smaller
            // skill constants used in the other tap guidance steps.
            TutorialScreen.Instance.SetTapGuidance(skillTransform0, SKILL_LARGE_ARROW_OFFSET, SKILL_FOCUS_LARGE_OFFSET, MessageWindow.Direction.BottomLeft, SKILL_LARGE_FOCUS_SIZE, () => {
                SetEnableAnimator();
                isSetRestartTime = true;
                SetTargetX(164f, SetC25);
            });
        }
        private void SetC25() {
            isSetStopTime = true;
            TutorialScreen.Instance.OpenMessageWindow(43, SetSkip, SetC26);
        }
        private void SetC26() {
            TutorialScreen.Instance.OpenMessageWindow(44, SetSkip, SetC27);

        }
        private void SetC27() {
            TutorialScreen.Instance.OpenMessageWindow(45, SetSkip, SetC27Sub1);
        }
        private void SetC27Sub1() {
            isSetRestartTime = true;
            SetTargetX(170f, () => {
                SetC27Sub2();
            });
        }
        private void SetC27Sub2() {
            SetDisnableAnimator(skillTransform2);
            isSetStopTime = true;
            TutorialScreen.Instance.SetTapGuidance(skillTransform2, SKILL_ARROW_OFFSET, SKILL_FOCUS_OFFSET, MessageWindow.Direction.BottomLeft, SKILL_FOCUS_SIZE, SetC28);
        }

        private void SetC28() {
            SetEnableAnimator();
            isSetRestartTime = true;
            // Steps 7 and 8 play the treasure chest segment through SetC29; every other step takes
            // SetC29Sub1, which skips to the same SetC35 ending via targets 214 and 226.
            switch (UserData.GetPlayerData().step) {
                case 7:
                case 8: {
                        SetTargetX(200f, SetC29);
                        break;
                    }
                default: {
                        SetTargetX(200f, SetC29Sub1);
                        break;
                    }
            }
        }
        private void SetC29() {
            enemy1.SetActiveRacerInfo(GetNextRacer(enemy1).index);
            enemy2.SetActiveRacerInfo(GetNextRacer(enemy2).index);
            // Only the first active treasure is used; the loop breaks after one key. If the list
            // is empty, no trigger is armed, so LateUpdate clears onClose and the chain stops.
            var dictionary = gameController.treasureManager.GetActiveTreasureList();
            foreach(var o in dictionary.Keys) {
                treasureBox = o.transform;
                isSetStopTime = true;
                // The lambda reads the treasureBox field when it runs, after the two waits, so it
                // frames the transform stored just above.
                SetWait(0.01f, () => {
                    SetWait(0.01f, () => {
                        TutorialScreen.Instance.SetFocus(TREASURE_CHEST_OFFSET, TREASURE_CHEST_SIZE, SetC30, treasureBox);
                    });
                });
                break;
            }
        }
        private void SetC29Sub1() {
            enemy1.SetActiveRacerInfo(GetNextRacer(enemy1).index);
            enemy2.SetActiveRacerInfo(GetNextRacer(enemy2).index);
            SetTargetX(214, SetC29Sub2);
        }
        private void SetC29Sub2() {
            targetEnemy.SetActiveRacerInfo(GetNextRacer(targetEnemy).index);
            SetTargetX(226, SetC35);
        }
        private void SetC30() {
            TutorialScreen.Instance.OpenMessageWindow(46, SetSkip, TREASURE_CHEST_OFFSET, TREASURE_CHEST_SIZE, SetC31, null, treasureBox);
        }
        private void SetC31() {
            TutorialScreen.Instance.OpenMessageWindow(47, SetSkip, TREASURE_CHEST_OFFSET, TREASURE_CHEST_SIZE, SetC32, null, treasureBox);
        }
        private void SetC32() {
            // Same tap-through focus as SetC6 but on the treasure chest; the callback restarts
            // toward x 214.
            TutorialScreen.Instance.SetFocus(TREASURE_CHEST_OFFSET, TREASURE_CHEST_SIZE, true, touchArea, () => {
                isSetRestartTime = true;
                SetTargetX(214f, SetC33);
            }, treasureBox);
        }
        private void SetC33() {
            targetEnemy.SetActiveRacerInfo(GetNextRacer(targetEnemy).index);
            isSetStopTime = true;
            // Focuses the inspector-assigned treasure transform after the chest, with message 48
            // explaining it before the run continues to x 226.
            TutorialScreen.Instance.SetFocus(TREASURE_OFFSET, TREASURE_SIZE, SetC34, treasure);
        }
        private void SetC34() {
            TutorialScreen.Instance.OpenMessageWindow(48, SetSkip, TREASURE_OFFSET, TREASURE_SIZE, () => {
                isSetRestartTime = true;
                SetTargetX(226f, SetC35);
            }, null, treasure);
        }
        private void SetC35() {
            // Final skill 1 tap guidance of stage 101002; SetC36 restores the Animator and
            // restarts time and arms nothing, which ends the chain.
            SetDisnableAnimator(skillTransform1);
            isSetStopTime = true;
            TutorialScreen.Instance.SetTapGuidance(skillTransform1, SKILL_ARROW_OFFSET, SKILL_FOCUS_OFFSET, MessageWindow.Direction.BottomLeft, SKILL_FOCUS_SIZE, SetC36);
        }
        private void SetC36() {
            SetEnableAnimator();
            isSetRestartTime = true;
        }

        ////////////////////////////////////////////
        /// R
        ////////////////////////////////////////////
        private void SetR2() {
            // Reached from StartDash at x 39 in stage 101003; repeats the restart request and arms
            // x 48 for messages 55 and 56.
            isSetRestartTime = true;
            SetTargetX(48, SetR3);
        }
        private void SetR3() {
            isSetStopTime = true;
            TutorialScreen.Instance.OpenMessageWindow(55, SetSkip, SetR4);
        }
        private void SetR4() {
            TutorialScreen.Instance.OpenMessageWindow(56, SetSkip, SetR5);
        }
        private void SetR5() {
            isSetRestartTime = true;
            SetTargetX(58, SetR5Sub1);
        }
        private void SetR5Sub1() {
            targetEnemy.SetActiveRacerInfo(GetNextRacer(targetEnemy).index);
            SetTargetX(65, SetR6);
        }
        private void SetR6() {
            // At x 65 enemy 1 switches racer and time stops for messages 57 to 59, followed by a
            // skill 1 tap guidance.
            enemy1.SetActiveRacerInfo(GetNextRacer(enemy1).index);
            isSetStopTime = true;
            TutorialScreen.Instance.OpenMessageWindow(57, SetSkip, SetR7);
        }
        private void SetR7() {
            TutorialScreen.Instance.OpenMessageWindow(58, SetSkip, SetR8);
        }
        private void SetR8() {
            TutorialScreen.Instance.OpenMessageWindow(59, SetSkip, SetR9);
        }
        private void SetR9() {
            SetDisnableAnimator(skillTransform1);
            TutorialScreen.Instance.SetTapGuidance(skillTransform1, SKILL_ARROW_OFFSET, SKILL_FOCUS_OFFSET, MessageWindow.Direction.BottomLeft, SKILL_FOCUS_SIZE, SetR10);
        }
        private void SetR10() {
            // After the tap, the target enemy moves one lane and the race runs to x 74, where the
            // target enemy dashes.
            targetEnemy.ChangeLaneDir(1, false, false);
            SetEnableAnimator();
            isSetRestartTime = true;
            SetTargetX(74f, SetR11);
        }
        private void SetR11() {
            targetEnemy.GetActiveRacer().Dash();
            isSetStopTime = true;
            TutorialScreen.Instance.OpenMessageWindow(60, SetSkip, SetR12);
        }
        private void SetR12() {
            TutorialScreen.Instance.OpenMessageWindow(61, SetSkip, SetR13);
        }
        private void SetR13() {
            TutorialScreen.Instance.OpenMessageWindow(62, SetSkip, SetR14);
        }
        private void SetR14() {
            isSetRestartTime = true;
            SetTargetX(97, SetR14Sub1);
        }
        private void SetR14Sub1() {
            targetEnemy.SetActiveRacerInfo(GetNextRacer(targetEnemy).index);
            SetTargetX(108, SetR15);
        }
        private void SetR15() {
            enemy1.SetActiveRacerInfo(GetNextRacer(enemy1).index);
            isSetStopTime = true;
            TutorialScreen.Instance.OpenMessageWindow(63, SetSkip, SetR16);
        }
        private void SetR16() {
            TutorialScreen.Instance.OpenMessageWindow(64, SetSkip, SetR17);
        }
        private void SetR17() {
            SetDisnableAnimator(skillTransform0);
            TutorialScreen.Instance.SetTapGuidance(skillTransform0, SKILL_ARROW_OFFSET, SKILL_FOCUS_OFFSET, MessageWindow.Direction.BottomLeft, SKILL_FOCUS_SIZE, () => {
                SetEnableAnimator();
                isSetRestartTime = true;
                enemy2.ChangeLaneDir(1, false, false);
                SetTargetX(115, SetR18);
            });
        }
        private void SetR18() {
            enemy2.SetActiveRacerInfo(GetNextRacer(enemy2).index);
            isSetStopTime = true;
            // Highlights the race info panel and then points at it with a tap guidance whose arrow
            // opens to the upper left.
            TutorialScreen.Instance.SetFocus(RACE_BAR_OFFSET, RACE_INFO_PANEL_SIZE, SetR19, gameController.RaceInfoPanel.transform);
        }
        private void SetR19() {
            TutorialScreen.Instance.OpenMessageWindow(65, SetSkip, RACE_BAR_OFFSET, RACE_INFO_PANEL_SIZE, SetR20, null, gameController.RaceInfoPanel.transform);
        }
        private void SetR20() {
            TutorialScreen.Instance.SetTapGuidance(gameController.RaceInfoPanel.transform, new Vector2(1055f, -208f), RACE_BAR_OFFSET, MessageWindow.Direction.UpperLeft, RACE_INFO_PANEL_SIZE, SetR21);
        }

        private void SetR21() {
            // Two-target focus: the player's rank panel with the player's gauge head, then SetR23
            // repeats it for the enemy rank panel with gauge head 3.
            TutorialScreen.Instance.SetFocus(Vector2.zero, PANEL_SIZE, PLAYER_WEIGHT_OFFSET, PLAYER_WEIGHT_SIZE, SetR22, rankerPlayer, playerTagController);
        }
        private void SetR22() {
            TutorialScreen.Instance.OpenMessageWindow(66, SetSkip, Vector2.zero, PANEL_SIZE, PLAYER_WEIGHT_OFFSET, PLAYER_WEIGHT_SIZE, SetR23, null, rankerPlayer, playerTagController);
        }
        private void SetR23() {
            TutorialScreen.Instance.SetFocus(Vector2.zero, PANEL_SIZE, ENEMY2_GAUGE_OFFSET, ENEMY2_GAUGE_SIZE, SetR24, rankerEnemy, enemy2TagController);
        }
        private void SetR24() {
            TutorialScreen.Instance.OpenMessageWindow(67, SetSkip, Vector2.zero, PANEL_SIZE, ENEMY2_GAUGE_OFFSET, ENEMY2_GAUGE_SIZE, SetR25, null, rankerEnemy, enemy2TagController);
        }
        private void SetR25() {
            TutorialScreen.Instance.OpenMessageWindow(68, SetSkip, Vector2.zero, PANEL_SIZE, ENEMY2_GAUGE_OFFSET, ENEMY2_GAUGE_SIZE, SetR26, null, rankerEnemy, enemy2TagController);
        }
        private void SetR26() {
            // Time stays stopped until the flick animation completes; only then does the race
            // restart toward x 119.
            TutorialScreen.Instance.SetFlickAnimation(false, touchArea, () => {
                isSetRestartTime = true;
                SetTargetX(119, SetR27);
            });
        }
        private void SetR27() {
            isSetStopTime = true;
            TutorialScreen.Instance.OpenMessageWindow(69, SetSkip, SetR28);
        }
        private void SetR28() {
            TutorialScreen.Instance.OpenMessageWindow(70, SetSkip, SetR29);
        }
        private void SetR29() {
            isSetRestartTime = true;
            SetTargetX(121, SetR30);
        }
        private void SetR30() {
            SetDisnableAnimator(skillTransform1);
            isSetStopTime = true;
            TutorialScreen.Instance.SetTapGuidance(skillTransform1, SKILL_ARROW_OFFSET, SKILL_FOCUS_OFFSET, MessageWindow.Direction.BottomLeft, SKILL_FOCUS_SIZE, SetR30Sub1);
        }
        private void SetR30Sub1() {
            // After the skill 1 tap the target enemy moves one lane in the -1 direction, then
            // skill 2 guidance follows at x 144.
            targetEnemy.ChangeLaneDir(-1, false, false);
            SetEnableAnimator();
            isSetRestartTime = true;
            SetTargetX(144, SetR30Sub2);
        }
        private void SetR30Sub2() {
            SetDisnableAnimator(skillTransform2);
            isSetStopTime = true;
            TutorialScreen.Instance.SetTapGuidance(skillTransform2, SKILL_ARROW_OFFSET, SKILL_FOCUS_OFFSET, MessageWindow.Direction.BottomLeft, SKILL_FOCUS_SIZE, SetR30Sub3);
        }
        private void SetR30Sub3() {
            SetEnableAnimator();
            isSetRestartTime = true;
            SetTargetX(163, SetR30Sub4);
        }
        private void SetR30Sub4() {
            targetEnemy.SetActiveRacerInfo(GetNextRacer(targetEnemy).index);
            SetTargetX(174, SetR31);
        }
        private void SetR31() {
            enemy1.SetActiveRacerInfo(GetNextRacer(enemy1).index);
            enemy2.SetActiveRacerInfo(GetNextRacer(enemy2).index);
            isSetStopTime = true;
            TutorialScreen.Instance.OpenMessageWindow(71, SetSkip, SetR32);
        }
        private void SetR32() {
            TutorialScreen.Instance.OpenMessageWindow(72, SetSkip, SetR33);
        }
        private void SetR33() {
            isSetStopTime = true;
            // Item tap guidance; its continuation restarts time and runs to x 188, where message
            // 73 is the last step and only restarts time.
            TutorialScreen.Instance.SetTapGuidance(itemButton, ITEM_ARROW_OFFSET, ITEM_FOCUS_TAP_OFFSET, MessageWindow.Direction.BottomLeft, ITEM_SIZE, () => {
                isSetRestartTime = true;
                SetTargetX(188, SetR34);
            });
        }
        private void SetR34() {
            isSetStopTime = true;
            TutorialScreen.Instance.OpenMessageWindow(73, SetSkip, () => {
                isSetRestartTime = true;
            });
        }

        ////////////////////////////////////////////
        /// Other
        ////////////////////////////////////////////
        private void Awake() {
            // Cached for SetWait and the time-mode check in LateUpdate.
            unscaledTime = GetComponent<UnscaledTime>();
        }
        private void LateUpdate() {
            // Nothing runs while the app is paused or after a skip error, so pending flags and
            // triggers wait until both clear.
            if (pauseStatus || isError) {
                return;
            }
            // Stop is forwarded before restart, so if a step set both flags in one frame the net
            // effect is that time runs again.
            if (isSetStopTime) {
                TutorialScreen.Instance.SetStopTime();
                isSetStopTime = false;
            }
            if (isSetRestartTime) {
                TutorialScreen.Instance.SetRestartTime();
                isSetRestartTime = false;
            }

            // Reapplies the tutorial camera each frame from scenario start until skip or race
            // finish.
            if (isZoomCamera) {
                TutorialScreen.Instance.SetCameraPosition(mainCamera);
            }
            if (onClose != null) {
                if (isTimeMode) {
                    // Time mode: the timer is ended before the callback, so a SetWait inside the
                    // callback starts a fresh timer.
                    if (unscaledTime.GetElapsedTime() >= waitTime) {
                        unscaledTime.EndTime();
                        onClose();
                        // Keeps onClose only if the callback armed a new trigger: SetTargetX
                        // leaves targetX above 0, SetWait restarts the timer; otherwise the
                        // finished callback is cleared so it cannot fire again.
                        if (targetX <= 0 && !unscaledTime.GetIsStart()) {
                            onClose = null;
                        }
                    }
                } else {
                    // Position mode fires on the first frame the player's local x reaches targetX;
                    // with targetX 84 and x at 84.3 it fires, then targetX is reset.
                    if (player.transform.localPosition.x >= targetX) {
                        // Reset before the call so a SetTargetX inside the callback can set the
                        // next target and the check below can tell that it did.
                        targetX = 0f;
                        onClose();
                        if (targetX <= 0 && !unscaledTime.GetIsStart()) {
                            onClose = null;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Unity calls this with true when the app pauses and false when it resumes; LateUpdate
        /// reads the stored value.
        /// </summary>
        void OnApplicationPause(bool pauseStatus) {
            this.pauseStatus = pauseStatus;
        }
        /// <summary>
        /// Resets the camera so the tutorial camera placement does not carry over after this
        /// component is gone.
        /// </summary>
        void OnDestroy() {
            TutorialScreen.Instance.SetInitCameraPosition();
        }

        /// <summary>
        /// True only for the three tutorial stage ids.
        /// </summary>
        public bool GetCanStart() {
            switch (UserData.GetRaceData().stageId) {
                case 101001:
                case 101002:
                case 101003:
                    return true;
                default:
                    return false;
            }
        }

        public void SetRaceFinish() {
            // Only steps 4, 5, 7, 8, 10 and 11 advance the tutorial step and reset the camera; the
            // screen block is lifted for every step.
            switch (UserData.GetPlayerData().step) {
                case 4:
                case 5:
                case 7:
                case 8:
                case 10:
                case 11:
                    TutorialScreen.Instance.AddStep();
                    isZoomCamera = false;
                    TutorialScreen.Instance.SetInitCameraPosition();
                    break;
            }

            TutorialScreen.Instance.SetBlock(false);
        }
        /// <summary>
        /// Item id for the two stages with an item tutorial, parsed from fixed strings; any other
        /// stage returns 0.
        /// </summary>
        public int GetItemSelcectID() {
            switch (UserData.GetRaceData().stageId) {
                case 101002:
                    return StringUtil.ToInt("910001");
                case 101003:
                    return StringUtil.ToInt("910004");
                default:
                    return 0;
            }
        }

        public void StartDash() {
            var tutorialScreen = TutorialScreen.Instance;
            // Closes the start-dash display first, then restarts time and arms the stage's first
            // position trigger. Stages without a case change nothing further.
            tutorialScreen.SetEnd();
            switch (UserData.GetRaceData().stageId) {
                case 101001:
                    isSetRestartTime = true;
                    SetTargetX(36f, SetL8);
                    break;
                case 101002:
                    isSetRestartTime = true;
                    // Stage 101002 passes x 13 and 60 with no action, switches enemy 1's racer at
                    // 68, and enters SetC2 at 75; each callback re-arms before the previous one
                    // returns.
                    SetTargetX(13, () => {
                        SetTargetX(60, () => {
                            SetTargetX(68, () => {
                                enemy1.SetActiveRacerInfo(GetNextRacer(enemy1).index);
                                SetTargetX(75, SetC2);
                            });
                        });
                    });
                    break;
                case 101003:
                    isSetRestartTime = true;
                    // Stage 101003 passes x 37 with no action and enters SetR2 at 39.
                    SetTargetX(37, () => {
                        SetTargetX(39, SetR2);

                    });
                    break;
            }
        }
        /// <summary>
        /// Arms a time trigger and starts the unscaled timer, replacing any pending trigger;
        /// LateUpdate calls onClose once the elapsed time reaches waitTime.
        /// </summary>
        private void SetWait(float waitTime, Action onClose) {
            this.waitTime = waitTime;
            this.onClose = onClose;
            unscaledTime.StartTime();
            isTimeMode = true;
        }
        /// <summary>
        /// Arms a position trigger, replacing any pending one. The target must be above 0, since
        /// LateUpdate treats targetX &lt;= 0 as no target when deciding whether to keep onClose.
        /// </summary>
        private void SetTargetX(float targetX, Action onClose) {
            this.targetX = targetX;
            this.onClose = onClose;
            isTimeMode = false;
        }
        /// <summary>
        /// Resets the camera and stops zooming before skipping. Up to step 13 the skip is sent with
        /// the stage number relative to 101000 (101002 gives 2) and the window's skip number; later
        /// steps end the skip at once.
        /// </summary>
        private void SetSkip(int skipNumber) {
            TutorialScreen.Instance.SetInitCameraPosition();
            isZoomCamera = false;
            if (UserData.GetPlayerData().step <= 13) {
                TutorialScreen.Instance.SetSkipStage(UserData.GetRaceData().stageId - 101000, skipNumber, SetEndSkip, () => {
                    // A failed skip request sets isError, which freezes LateUpdate so no further
                    // trigger or time request runs.
                    isError = true;
                });
            } else {
                SetEndSkip();
            }
        }
        private void SetEndSkip() {
            // Time is restarted in case the skip came while a window had it stopped, then the
            // caller's skip action runs.
            isSetRestartTime = true;
            if (onSkip != null) {
                onSkip();
            }
        }
        private void SetTargetEnemySpeed(float rate) {
            // Scales from the speed captured at start, not the current speed, so 1.16 followed by
            // 1.0 returns exactly to that value; the same value is written to the active racer
            // info's speedMax.
            targetEnemy.speed = targetEnemyMaxSpeed * rate;
            targetEnemy.GetActiveRacerInfo().speedMax = targetEnemy.speed;
        }

        private Character GetNextRacer(Player player) {
            // Picks the racer with the highest stamina-to-maximum ratio, so one at 0.8 beats one
            // at 0.5; equal ratios are ordered by a new Guid each call, which picks randomly among
            // them. First throws on an empty racer list.
            return player.racerList.OrderByDescending(r => r.stamina / r.info.staminaMax).ThenBy(i => Guid.NewGuid()).First();
        }

        private void SetDisnableAnimator(Transform button) {
            // Searches the button and its children; if no Animator is found, nothing is paused and
            // SetEnableAnimator does nothing.
            targetAnimator = button.GetComponentInChildren<Animator>();
            if (targetAnimator != null) {
                isTargetAnimatorEnable = targetAnimator.enabled;
                targetAnimator.enabled = false;
            }
        }
        private void SetEnableAnimator() {
            // Restores the state saved by SetDisnableAnimator and clears the slot, so a second
            // call does nothing.
            if (targetAnimator != null) {
                targetAnimator.enabled = isTargetAnimatorEnable;
                targetAnimator = null;
            }
        }
        private void SetCommonStartScenario() {
            var tutorialScreen = TutorialScreen.Instance;
            // Blocks input and turns on the per-frame camera placement for the whole tutorial run;
            // the commentary and menu button are hidden.
            tutorialScreen.SetBlock(true);
            isZoomCamera = true;
            gameController.Commentary.gameObject.SetActive(false);
            gameController.menuButton.gameObject.SetActive(false);

            // Player slots used by the steps: 4 is the enemy whose speed and lane are scripted, 2
            // and 3 the other opponents, 1 the player whose x drives SetTargetX.
            targetEnemy = gameController.GetPlayer(4);
            enemy1 = gameController.GetPlayer(2);
            enemy2 = gameController.GetPlayer(3);
            player = gameController.GetPlayer(1);
            // Must be read before any SetTargetEnemySpeed call, since that call overwrites the
            // racer info's speedMax.
            targetEnemyMaxSpeed = targetEnemy.GetActiveRacerInfo().speedMax;

            // The parents of the dash and item buttons are used, so highlights frame the whole
            // button group.
            dashButton = gameController.DashButton.transform.parent;
            itemButton = gameController.ItemButton.transform.parent;
            skillTransform0 = gameController.RacerSelector.SkillButtons[0].transform;
            skillTransform1 = gameController.RacerSelector.SkillButtons[1].transform;
            skillTransform2 = gameController.RacerSelector.SkillButtons[2].transform;
            // Gauge heads 0 and 3 are the player's and enemy 2's tags used in the gauge and rank
            // focus steps.
            playerTagController = gameController.PlayerTagController.GetGaugeHead(0).transform;
            enemy2TagController = gameController.PlayerTagController.GetGaugeHead(3).transform;

            // Places the camera once immediately; LateUpdate keeps it in place afterwards while
            // isZoomCamera is true.
            tutorialScreen.SetCameraPosition(mainCamera);
        }

        public bool OnEscape() {
            // The back key is handled only while the flick animation is shown; otherwise it
            // returns false so other handlers can take it.
            var flickAnimation = TutorialScreen.Instance.GetFlickanimation();
            if (!flickAnimation.gameObject.activeSelf) {
                return false;
            }

            // Moves the player up or down to match the flick direction being shown, which
            // completes the same guidance as a real flick, and consumes the escape.
            if (flickAnimation.IsFlickOn) {
                player.Up(false);
            } else {
                player.Down(false);
            }
            return true;
        }

    }
}
