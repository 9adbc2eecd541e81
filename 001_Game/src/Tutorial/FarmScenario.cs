/*
 * Runs the farm-screen tutorial as a chain of prompts chosen by the player's saved tutorial step.
 * Run arms a one-shot dispatch in Update. That dispatch waits until no CommonScene effect is
 * active, then picks an entry method from the step and the selected team's state. The public
 * Complete* methods queue later segments through TutorialScreen.AddStep. Each SetV, SetW, SetX or
 * SetAB method shows one focus, message window, tips page or tap guide and passes the next method
 * as its callback, so the chain advances as the player responds. Timed gaps go through SetWait,
 * whose single pending callback Update fires after an unscaled delay that excludes time spent
 * paused.
 */
using UnityEngine;

namespace Tutorial {
	public class FarmScenario : MonoBehaviour {

		/// <summary>
		/// Screen offsets and sizes passed to TutorialScreen's focus, message and tap-guidance
		/// calls. The LEADER_ICON_*1 variants go with leaderButton1 in SetAB14 to SetAB17, and the
		/// unnumbered ones go with leaderButton in SetAB9 to SetAB11 and SetAB18.
		/// </summary>
		public static readonly Vector2 ACCORDION_SIZE = new Vector2(1350f, 140f);

		public static readonly Vector2 ACCORDION_POSITION = new Vector2(-116, -190);

		public static readonly Vector2 LEADER_ICON_SIZE = new Vector2(145f, 200f);

		public static readonly Vector2 LEADER_ICON_POSITION = new Vector2(-706f, -2f);

		public static readonly Vector2 LEADER_ICON_POSITION1 = new Vector2(-264f, -2f);

		public static readonly Vector2 LEADER_ICON_ARROW_POSITION = new Vector2(-784, -121);

		public static readonly Vector2 LEADER_ICON_ARROW_POSITION1 = new Vector2(-342, -121);

		public static readonly Vector2 LEADER_CHARACTERISTICS_SIZE = new Vector2(1610, 90);

		public static readonly Vector2 LEADER_CHARACTERISTICS_POSITION = new Vector2(0, -280);

		public static readonly Vector2 LEVEL_UP_POSITION = new Vector2(236, -61);

		public static readonly Vector2 LEVEL_UP_SIZE = new Vector2(490, 190);

		public static readonly Vector2 CHARACTER_EXP_POSITION = new Vector2(-471, -21);

		public static readonly Vector2 CHARACTER_EXP_SIZE = new Vector2(370, 104);

		public static readonly Vector2 COURSE_SELECTION_POSITION = new Vector2(347, -99);

		public static readonly Vector2 COURSE_SELECTION_SIZE = new Vector2(750, 564);

		public static readonly Vector2 EXP_POSITION = new Vector2(-205, -330);

		public static readonly Vector2 EXP_SIZE = new Vector2(296, 134);

		public static readonly Vector2 BUTTON_EXECUTION_ARROW_POSITION = new Vector2(74, -390);

		public static readonly Vector2 BUTTON_EXECUTION_SIZE = new Vector2(520, 165);

		public static readonly Vector2 YES_BUTTON_ARROW_POSITION = new Vector2(422, -264);

		public static readonly Vector2 DIALOG_BUTTON_SIZE = new Vector2(380f, 175f);

		public static readonly Vector2 OK_BUTTON_ARROW_POSITION = new Vector2(184f, -308f);

        /// <summary>
        /// Inspector-assigned targets for tap guidance. teamCharacter, charactermenuContent1 and
        /// rankUpEffect are also driven directly through their own methods.
        /// </summary>
        [SerializeField]
        Transform closeButton;

        [SerializeField]
        Transform replace1;

        [SerializeField]
        Farm.TeamCharacter teamCharacter;
        [SerializeField]
        Transform teamCharacter1;

        [SerializeField]
        Transform leaderButton;
        [SerializeField]
		Transform leaderButton1;

        [SerializeField]
        Transform buttonTraining;

        [SerializeField]
        Transform buttonStart1;
        [SerializeField]
        Transform trainingConfirmYesButton;

        [SerializeField]
        Transform trainingStartCloseButton;

        [SerializeField]
        Transform buttonKikan1;
        [SerializeField]
        Transform trainingReturnYesButton;

        [SerializeField]
        Transform trainingFinishCloseButton;

        [SerializeField]
        Transform backButton;

        [SerializeField]
        Transform buttonLevelUp;
        [SerializeField]
        Transform levelUpCloseButton;

        [SerializeField]
        Farm.RankUpEffect rankUpEffect;

        [SerializeField]
        Transform rankUpCloseButton;

        [SerializeField]
        Farm.CharacterMenuContent charactermenuContent1;

        /// <summary>
        /// Watched by Update during step 16; once it is active, the training-finish branch takes
        /// over the chain.
        /// </summary>
        [SerializeField]
        GameObject trainingFinish;

        [SerializeField]
        private Camera mainCamera;

        /// <summary>
        /// Delay in seconds for the pending onClose; only SetWait sets it.
        /// </summary>
        float waitTime;
        /// <summary>
        /// The single pending callback. A later SetWait replaces it, and Update clears it after it
        /// fires unless the callback scheduled another wait itself.
        /// </summary>
        System.Action onClose;

        /// <summary>
        /// Assigned through SetInSetCharacter and read only by SetAB3, so it must be set before
        /// that guide is shown.
        /// </summary>
        Transform inSetCharacter;
        /// <summary>
        /// Latches the step-16 training-finish branch in Update so that it runs only once.
        /// </summary>
        bool isVoluntaryCompletion;

        /// <summary>
        /// Unscaled time at which the current wait began. Update zeroes it just before invoking
        /// onClose so it can tell whether the callback rescheduled.
        /// </summary>
        float startTime;
        /// <summary>
        /// Paused seconds accumulated during the current wait and subtracted from elapsed time;
        /// SetWait resets it to zero.
        /// </summary>
        float pauseTime;
        /// <summary>
        /// Unscaled time at which the most recent pause began; it is used on resume to add the
        /// paused span.
        /// </summary>
        float pauseStartTime;

        /// <summary>
        /// Set on resume so that the next Update in Run state folds the pause into pauseTime
        /// exactly once.
        /// </summary>
        bool isReturn;
        /// <summary>
        /// Keeps CompleteRemoveNew from starting the SetV4 chain more than once at step 15.
        /// </summary>
        bool isSetV4;
		/// <summary>
		/// Holds the last OnApplicationPause value; while it is true, Update returns immediately.
		/// </summary>
		bool pauseStatus;

        /// <summary>
        /// The scenario stays in None until Run is called. Wait dispatches on the first Update with
        /// no active effect, and the scenario then stays in Run while the wait timer ticks.
        /// </summary>
        public enum State
        {
            None,
            Wait,
            Run,
        }

        State state;

        /// <summary>
        /// True from SetW5 until the coin acquisition animation object has been hidden.
        /// </summary>
        bool isPlayCoinAnimation;

        /// <summary>
        /// Only arms the dispatch. Calling it again after the Run state makes the next Update
        /// re-dispatch on the current step.
        /// </summary>
        public void Run()
        {
            state = State.Wait;
        }

        public void SetInSetCharacter(Transform inSetCharacter)
        {
            this.inSetCharacter = inSetCharacter;
        }

        /// <summary>
        /// True when the saved step lies in 15–19 or 23–26.
        /// </summary>
        public bool GetIsFarmTutorial()
        {
            switch (UserData.GetPlayerData().step)
            {
                case 15:
                case 16:
                case 17:
                case 18:
                case 19:
                case 23:
                case 24:
                case 25:
                case 26:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Step 15 starts the explanation chain at SetV4, and step 23 points at the replace control
        /// through SetAB4. Every other step does nothing.
        /// </summary>
        public void CompleteRemoveNew()
        {
            switch (UserData.GetPlayerData().step)
            {
                case 15:
                    if (isSetV4 == false)
                    {
                        SetV4();
                        isSetV4 = true;
                    }
                    break;
                case 23:
                    SetAB4();
                    break;
            }
        }

        /// <summary>
        /// Only at step 15: queues a step that waits one second, then guides the player to close
        /// the training-start dialog in SetV16.
        /// </summary>
        public void CompleteTrainingStart()
        {
            if (UserData.GetPlayerData().step == 15)
            {
                TutorialScreen.Instance.AddStep(() =>
                {
                    SetWait(1, SetV16);
                }, true);
            }
        }

        /// <summary>
        /// Only at step 18: queues a half-second wait before SetW6 guides the player to the
        /// level-up dialog's close button.
        /// </summary>
        public void CompleteLevelup()
        {
            if (UserData.GetPlayerData().step == 18)
            {
                TutorialScreen.Instance.AddStep(() =>
                {
                    SetWait(0.5f, SetW6);
                }, true);
            }
        }

        /// <summary>
        /// Each step resumes the team-editing chain at a different point: step 23 at SetAB6 after
        /// one second, step 24 at SetAB15 immediately, and step 25 at SetAB19 after one second.
        /// Other steps queue nothing.
        /// </summary>
        public void CompleteUnitChange()
        {
            switch (UserData.GetPlayerData().step)
            {
                case 23:
				TutorialScreen.Instance.AddStep(() =>
                {
                    SetWait(1.0f, SetAB6);
                }, true);
                    break;
                case 24:
				TutorialScreen.Instance.AddStep(() =>
                    {
                        SetAB15();
                    }, true);
                    break;
                case 25:
				TutorialScreen.Instance.AddStep(() =>
                    {
                        SetWait(1, SetAB19);
                    }, true);
                    break;
            }
        }

        public void OnClickHelp()
        {
            Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_BUTTON);
            HelpScreen.Instance.Open(HelpScreen.Timing.TipsCollection);
        }

        /// <summary>
        /// Calls SetBlock(true) for steps 16–19 and 23–26. Step 15 is not in this list, although
        /// GetIsFarmTutorial counts it.
        /// </summary>
        void OnEnable()
        {
            switch (UserData.GetPlayerData().step)
            {
                case 16:
                case 17:
                case 18:
                case 19:
                case 23:
                case 24:
                case 25:
                case 26:
				TutorialScreen.Instance.SetBlock(true);
                    break;
            }

        }

		/// <summary>
		/// On pause, records when the pause started. On resume, it only flags isReturn and leaves
		/// the arithmetic to Update.
		/// </summary>
		void OnApplicationPause(bool pauseStatus)
		{
			this.pauseStatus = pauseStatus;

			if (pauseStatus)
			{
				pauseStartTime = Time.unscaledTime;
			}
			else 
			{
				isReturn = true;
            }
        }

        private void Update()
        { 
            // Neither the wait timer nor the coin polling advances while the application is
            // reported paused.
            if (pauseStatus)
            {
                return;
            }

            // Polls each frame until the coin animation object deactivates, then refreshes the
            // coin display and points at the level-up button, finishing what SetW5 started.
            if (isPlayCoinAnimation == true)
            {
                if (CommonMenuScene.GetInstance().AcquisitionCoinAnimator.gameObject.activeSelf == false)
                {
                    charactermenuContent1.RefreshCoin();
                    TutorialScreen.Instance.SetTapGuidance(buttonLevelUp, new Vector2(15, -199), LEVEL_UP_POSITION, MessageWindow.Direction.UpperRight, LEVEL_UP_SIZE);
                    isPlayCoinAnimation = false;
                }
            }

            if (state == State.Wait)
            {
                // select_team is read only by the branches for steps 16, 18, 23, 24 and 25.
                TeamData select_team = PlayerData.GetSelectTeamData();
                TutorialScreen tutorialScreen = TutorialScreen.Instance;

                // While a CommonScene effect is active, state stays Wait and the dispatch is
                // retried on the next frame.
                if (CommonScene.GetInstance().IsActiveEffect() == false)
                {
                    switch (UserData.GetPlayerData().step)
        {
        case 15:

						SetWait (1.5f, SetV2);

            break;

                        case 16:
                            {
                                // If the first character already has experience above zero, the
                                // queued path runs SetVoluntaryCompletion and reaches SetV23.
                                // Otherwise this opens the character and its training menu
                                // directly, and after one second the chain resumes at SetV17.
                                if (select_team.characterList[0].exp > 0)
                                {
                                    tutorialScreen.AddStep(() =>
                                    {
							SetVoluntaryCompletion();
                                    }, true);
                                }
                                else
                                {
                                    teamCharacter.OnClick();
						charactermenuContent1.OnClickTraining();
                                    SetWait(1, SetV17);
                                }
                            }
                            break;

                        case 17:
                            SetVoluntaryCompletion();
                            break;

                        case 18:
                            {
                                // If the first character is above level 1, the queued step jumps
                                // to the rank-up tips. Otherwise this opens the character and
                                // starts the level-up walkthrough at SetW1 after one second.
                                if (select_team.characterList[0].level > 1)
                                {
                                    tutorialScreen.AddStep(() =>
                                    {
                                SetLevelUpHomeMove();
                                    }, true);
                                }
                                else
                                {
                                    teamCharacter.OnClick();
                                    SetWait(1, SetW1);
                                }
                            }
                            break;
                        case 19:
                            SetLevelUpHomeMove();
                            break;
                        case 23:
                            {
                                // Compares the second team slot with a fixed character id, so the
                                // selected team needs at least two entries here. On a match, the
                                // chain starts at SetAB1 after two seconds; otherwise it skips to
                                // the swap explanation.
                                if (select_team.characterList[1].characterId == 100021)
                                {
                                    SetWait(2, SetAB1);
                                }
                                else
                                {
                                    tutorialScreen.AddStep(() =>
                                    {
                                SetSwapCharacter();
                                    }, true);
                                }
                            }
                            break;
                        case 24:
                            {
                                // A leader above level 1 goes straight to the swap explanation;
                                // otherwise the leader-characteristics segment is queued.
                                if (select_team.characterList[select_team.leaderIndex].level > 1)
                                {
                                    SetSwapCharacter();
                                }
                                else
                                {
                                    tutorialScreen.AddStep(() =>
                                    {
                                SetLeaderCharacteristics();
                                    }, true);
                                }
                            }
                            break;
                        case 25:
                            {
                                // A leader above level 1 queues the change-leader ending;
                                // otherwise the leader-characteristics segment starts directly.
                                if (select_team.characterList[select_team.leaderIndex].level > 1)
                                {
                                    tutorialScreen.AddStep(() =>
                                    {
                                SetChangeLeader();
                                    }, true);
                                }
                                else
                                {
                                    SetLeaderCharacteristics();
                                }
                            }
                            break;
                        case 26:
                            SetChangeLeader();
                            break;
                    }

                    // Setting Run here makes the dispatch above happen once per call to Run,
                    // whichever step matched.
                    state = State.Run;
                }
            }
            
            if (state == State.Run)
            {
                // Folds a finished pause into pauseTime. For example, with a wait started at 10, a
                // pause at 12 and a resume at 15, the next frame sees diff 5 and pauseTime 3, so
                // elapsed wait time is 2.
                if (isReturn == true)
                {
                    var diff = Time.unscaledTime - startTime;
                    pauseTime += Time.unscaledTime - pauseStartTime;
                    // Resets pauseTime when the accumulated pause exceeds the time since
                    // startTime, for example a pause that began before the current SetWait.
                    // Without the reset, that span would push the callback later than waitTime.
                    if (pauseTime > diff)
                    {
                        pauseTime = 0;
                    }
                    isReturn = false;
                }

                // Still at step 16 and not yet on the voluntary path: the appearance of the
                // training-finish object ends the current prompt and queues guidance for its close
                // button.
                if (UserData.GetPlayerData().step == 16 && isVoluntaryCompletion == false && trainingFinish != null && trainingFinish.activeSelf)
                {
                    // Drops any pending wait so an earlier chain callback cannot fire over the
                    // finish guidance.
                    onClose = null;
                    TutorialScreen.Instance.SetEnd();
					TutorialScreen.Instance.SetRestartTime();
                    TutorialScreen.Instance.AddStep(() =>
                    {
                        SetWait(1, SetV22);
                    }, true);
                    isVoluntaryCompletion = true;
                }

                if (onClose != null)
                {
			// Fires once unpaused elapsed time reaches waitTime. For example, SetWait(1, f) at
			// 10.0 with no pause fires on the first frame at or after 11.0, provided no effect is
			// active.
			if (Time.unscaledTime - startTime - pauseTime >= waitTime)
			{
				if (CommonScene.GetInstance().IsActiveEffect() == false)
				{
					// If onClose calls SetWait, startTime becomes the current time, which is above
					// zero, so the new callback survives. Otherwise onClose is cleared and nothing
					// fires again.
					startTime = 0;
					onClose();
					if (startTime <= 0)
					{
                        onClose = null;
					}
				}
			}
                }
            }
            
        }

        /// <summary>
        /// Opens the character and its training menu, then after one second continues at SetV23.
        /// This bypasses the course selection and start dialogs.
        /// </summary>
        void SetVoluntaryCompletion()
        {
            teamCharacter.OnClick();
            charactermenuContent1.OnClickTraining();
            SetWait(1, SetV23);
        }

        /// <summary>
        /// Opens the character, then after two seconds jumps to the rank-up tips at SetX1,
        /// bypassing the level-up walkthrough.
        /// </summary>
        void SetLevelUpHomeMove()
        {
            teamCharacter.OnClick();
            SetWait(2, SetX1);
        }

        /// <summary>
        /// Each of these three wrappers waits two seconds before entering the team-editing chain:
        /// SetAB6 here, SetAB15 and SetAB19 in the next two.
        /// </summary>
        void SetSwapCharacter()
        {
            SetWait(2, SetAB6);
        }

        void SetLeaderCharacteristics()
        {
            SetWait(2, SetAB15);
        }

        void SetChangeLeader()
        {
            SetWait(2, SetAB19);
        }

        /// <summary>
        /// Message windows are generally preceded by SetStopTime, with SetRestartTime called again
        /// by the next method that shows an interactive guide or focus.
        /// </summary>
        void SetV2()
        {
            TutorialScreen.Instance.SetStopTime();
            TutorialScreen.Instance.OpenMessageWindow(79, null, () =>
            {SetV3();});
        }

        void SetV3()
        {
            TutorialScreen.Instance.SetRestartTime();
            TutorialScreen.Instance.SetTapGuidance(teamCharacter.transform, new Vector2(-684, -87), MessageWindow.Direction.UpperRight, new Vector2(270, 280));
        }

        /// <summary>
        /// Focuses one rectangle, and SetV5 repeats the same rectangle for its message so the
        /// highlighted area does not change.
        /// </summary>
        void SetV4()
        {
            TutorialScreen.Instance.SetFocus(new Vector2(235, -41), new Vector2(880, 570), SetV5);
        }

        void SetV5()
        {
            TutorialScreen.Instance.SetStopTime();
            TutorialScreen.Instance.OpenMessageWindow(80, null, new Vector2(235, -41), new Vector2(880, 570), () =>
            {SetV6();});
        }

        void SetV6()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;

            tutorialScreen.SetRestartTime();
            // Passes two position and size pairs, experience and level-up. SetV7 and SetV8 reuse
            // both pairs for their messages.
            tutorialScreen.SetFocus(CHARACTER_EXP_POSITION, CHARACTER_EXP_SIZE, LEVEL_UP_POSITION, LEVEL_UP_SIZE, SetV7);
        }

        void SetV7()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;

            tutorialScreen.SetStopTime();
            tutorialScreen.OpenMessageWindow(81, null, CHARACTER_EXP_POSITION, CHARACTER_EXP_SIZE, LEVEL_UP_POSITION, LEVEL_UP_SIZE, () =>
            { SetV8(); });
        }

        void SetV8()
        {
            TutorialScreen.Instance.OpenMessageWindow(82, null, CHARACTER_EXP_POSITION, CHARACTER_EXP_SIZE, LEVEL_UP_POSITION, LEVEL_UP_SIZE, () =>
            {SetV9();});
        }

        void SetV9()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetRestartTime();
            // Once the training button is tapped, the callback opens the autonomous tray tips, and
            // the chain continues at SetV12.
            tutorialScreen.SetTapGuidance(buttonTraining, new Vector2(125, 0), MessageWindow.Direction.UpperLeft, new Vector2(300, 200), () =>
            {
                SetV10();
            });
        }

        void SetV10()
        {
            TutorialScreen.Instance.OpenTips(Tips.Timing.AutonomousTray, SetV12);
        }

        void SetV12()
        {
            TutorialScreen.Instance.SetFocus(COURSE_SELECTION_POSITION, COURSE_SELECTION_SIZE, SetV13);
        }

        void SetV13()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetStopTime();
            tutorialScreen.OpenMessageWindow(83, null, COURSE_SELECTION_POSITION, COURSE_SELECTION_SIZE, () =>
            {
                SetV14();
            });
        }

        void SetV14()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetRestartTime();
            // After the start button is tapped, waits half a second before SetV15 points at the
            // confirmation Yes button.
            tutorialScreen.SetTapGuidance(buttonStart1, BUTTON_EXECUTION_ARROW_POSITION, MessageWindow.Direction.UpperRight, BUTTON_EXECUTION_SIZE, ()=>{
                SetWait(0.5f, SetV15);
            });
        }

        /// <summary>
        /// Has no callback. CompleteTrainingStart at step 15 continues the chain at SetV16.
        /// </summary>
        void SetV15()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetTapGuidance(trainingConfirmYesButton, YES_BUTTON_ARROW_POSITION, MessageWindow.Direction.BottomLeft, DIALOG_BUTTON_SIZE);
        }

        void SetV16()
        {
            TutorialScreen.Instance.SetTapGuidance(trainingStartCloseButton, OK_BUTTON_ARROW_POSITION, MessageWindow.Direction.BottomLeft, DIALOG_BUTTON_SIZE, ()=>
            {
                SetV17();
            });
        }

        /// <summary>
        /// Reached from SetV16's close-button guide, or directly from Update's step-16 branch when
        /// the first character has no experience.
        /// </summary>
        void SetV17()
        {
            TutorialScreen.Instance.SetFocus(EXP_POSITION, EXP_SIZE, SetV18);
        }

        void SetV18()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetStopTime();
            tutorialScreen.OpenMessageWindow(84, null, EXP_POSITION, EXP_SIZE, () =>
            {
                SetV19();
            });
        }

        void SetV19()
        {
            TutorialScreen.Instance.OpenMessageWindow(85, null, () =>
            {
                SetV20();
            });
        }

        void SetV20()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetRestartTime();
            tutorialScreen.SetTapGuidance(buttonKikan1, BUTTON_EXECUTION_ARROW_POSITION, MessageWindow.Direction.UpperRight, BUTTON_EXECUTION_SIZE, () =>
            {
                SetWait(0.5f, SetV21);
            });
        }

        /// <summary>
        /// Has no callback. The next segment comes from Update's step-16 check of trainingFinish,
        /// which queues SetV22.
        /// </summary>
        void SetV21()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetTapGuidance(trainingReturnYesButton, YES_BUTTON_ARROW_POSITION, MessageWindow.Direction.BottomLeft, DIALOG_BUTTON_SIZE);
        }

        void SetV22()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetTapGuidance(trainingFinishCloseButton, OK_BUTTON_ARROW_POSITION, MessageWindow.Direction.BottomLeft, DIALOG_BUTTON_SIZE, () =>
            {
                SetV23();
            });
        }

        /// <summary>
        /// Shared end of both step-16 paths: the finish-dialog path through SetV22 and
        /// SetVoluntaryCompletion.
        /// </summary>
        void SetV23()
        {
            TutorialScreen.Instance.SetFocus(EXP_POSITION, EXP_SIZE, SetV24);
        }

        void SetV24()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetStopTime();
            tutorialScreen.OpenMessageWindow(86, null, EXP_POSITION, EXP_SIZE, () =>
            {
                SetV25();
            });
        }

        /// <summary>
        /// Once the back button is tapped, queues the level-up tips at SetW1 through AddStep
        /// instead of calling SetW1 directly.
        /// </summary>
        void SetV25()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetRestartTime();
            tutorialScreen.SetTapGuidance(backButton, new Vector2(-161, -84), MessageWindow.Direction.UpperRight, new Vector2(280, 110), () =>
            {
                tutorialScreen.AddStep(() =>
                {
                    SetW1();
                }, true);
            }, null, true);
        }

        /// <summary>
        /// Entered from SetV25's queued step, or from Update at step 18 when the first character is
        /// still level 1.
        /// </summary>
        void SetW1()
        {
            TutorialScreen.Instance.OpenTips(Tips.Timing.LevelUp, SetW2);
        }

        void SetW2()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetStopTime();
            tutorialScreen.OpenMessageWindow(87, null, LEVEL_UP_POSITION, LEVEL_UP_SIZE, () =>
            {
                SetW3();
            });
        }

        void SetW3()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.OpenMessageWindow(88, null, LEVEL_UP_POSITION, LEVEL_UP_SIZE, () =>
            {
                SetW4();
            });
        }

        void SetW4()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.OpenMessageWindow(89, null, LEVEL_UP_POSITION, LEVEL_UP_SIZE, () =>
            {
                SetW5();
            });
        }

        /// <summary>
        /// Plays the coin sound, updates the player's coin data and starts the acquisition
        /// animation. It then sets isPlayCoinAnimation so that Update points at the level-up button
        /// once the animation object hides.
        /// </summary>
        void SetW5()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;

            tutorialScreen.SetRestartTime();

            Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_SHOP_COIN);
            UserData.GetPlayerData().SetRealCoin();
            CommonMenuScene.PlayCoinAcquisitionAnimation();
            isPlayCoinAnimation = true;
        }
            

        /// <summary>
        /// After the close button is tapped, every screen touch is routed to the rank-up effect
        /// until that effect reports it has finished.
        /// </summary>
        void SetW6()
		{
			TutorialScreen.Instance.SetTapGuidance(levelUpCloseButton, OK_BUTTON_ARROW_POSITION, MessageWindow.Direction.BottomLeft, DIALOG_BUTTON_SIZE, ()=>
            {
				TutorialScreen.Instance.SetTouchScreen(()=>
                {
                    // Each tap advances the rank-up effect. Touch mode ends, and SetW7 follows one
                    // second later, only when IsFinish is true; taps before then just keep
                    // advancing the effect.
                    rankUpEffect.OnClick();

                    if (rankUpEffect.IsFinish)
                    {
                        TutorialScreen.Instance.SetEndTouchScreen();
                        SetWait(1, SetW7);
                    }
                });
			});
		}

        void SetW7()
		{
			TutorialScreen.Instance.SetTapGuidance(rankUpCloseButton, OK_BUTTON_ARROW_POSITION, MessageWindow.Direction.BottomLeft, DIALOG_BUTTON_SIZE, ()=>
            {
                SetX1();
			});
		}

        /// <summary>
        /// Reached from SetW7's close guide, or from SetLevelUpHomeMove when the character has
        /// already leveled. It resets the camera before showing the rank-up tips.
        /// </summary>
        void SetX1()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetInitCameraPosition();
            tutorialScreen.SetRestartTime();
            tutorialScreen.OpenTips(Tips.Timing.RankUp, SetX2);
        }

        void SetX2()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetStopTime();
            tutorialScreen.OpenMessageWindow(90, null, () =>
            {SetX3();});
        }

        void SetX3()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.OpenMessageWindow(91, null, () =>
			{
				SetX5();
            });
        }

        void SetX5()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.OpenMessageWindow(93, null, () =>
            {SetX6();});
        }

        /// <summary>
        /// Final guide of the level-up stretch: points at the parent of the home button and passes
        /// no callback.
        /// </summary>
        void SetX6()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetRestartTime();
            TutorialScreen.Instance.SetTapGuidance(CommonMenuScene.GetInstance().HomeButton.transform.parent, TutorialScreen.HOME_BUTTON_ARROW_POSITION, TutorialScreen.HOME_BUTTON_FOCUS_OFFSET, MessageWindow.Direction.BottomLeft, TutorialScreen.HOME_BUTTON_FOCUS_SIZE, null, null, true);
        }

        /// <summary>
        /// Start of the step-23 chain, dispatched only when the second team slot already holds the
        /// fixed character id.
        /// </summary>
        void SetAB1()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetStopTime();

            tutorialScreen.OpenMessageWindow(96, null, () =>
                                             {
                SetAB2();
            });
        }

        void SetAB2()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetRestartTime();
            tutorialScreen.SetTapGuidance(closeButton, new Vector2(350, -283), MessageWindow.Direction.BottomLeft, new Vector2(680, 170), () =>
            {
                SetWait(1, SetAB3);
            });

        }



        /// <summary>
        /// Needs inSetCharacter from SetInSetCharacter. It has no callback, and CompleteRemoveNew
        /// at step 23 continues the chain with SetAB4.
        /// </summary>
        void SetAB3()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetTapGuidance(inSetCharacter, new Vector2(380, -69), MessageWindow.Direction.UpperRight, new Vector2(360, 320));
        }

        void SetAB4()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetTapGuidance(replace1, new Vector2(691, -98), new Vector2(430, -228), MessageWindow.Direction.BottomLeft, new Vector2(520, 170), () =>
            {
                SetAB5();
            });
        }

        /// <summary>
        /// Turns off leaderButton1's Button while the guide points at teamCharacter1. It stays off
        /// until SetAB6 turns it back on.
        /// </summary>
        void SetAB5()
        {
			leaderButton1.GetComponent<UnityEngine.UI.Button>().enabled = false;

			TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetTapGuidance(teamCharacter1, new Vector2(-306, 265), MessageWindow.Direction.BottomRight, new Vector2(440, 440));
        }

        /// <summary>
        /// Entry point for step 23 through CompleteUnitChange and for SetSwapCharacter. It first
        /// re-enables the button that SetAB5 turned off.
        /// </summary>
        void SetAB6()
        {
			leaderButton1.GetComponent<UnityEngine.UI.Button>().enabled = true;
			TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetStopTime();
            tutorialScreen.OpenMessageWindow(97, null, () =>
            {
                SetAB7();
            });
        }

        void SetAB7()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetRestartTime();
            tutorialScreen.SetFocus(ACCORDION_POSITION, ACCORDION_SIZE, SetAB8);
        }

        void SetAB8()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetStopTime();
            tutorialScreen.OpenMessageWindow(98, null, ACCORDION_POSITION, ACCORDION_SIZE, () =>
                                             {
                SetAB89();
                                             });
        }

		/// <summary>
		/// Restarts time before the tips page opens, then continues at SetAB9 to focus the leader
		/// icon.
		/// </summary>
		void SetAB89()
		{
			TutorialScreen tutorialScreen = TutorialScreen.Instance;
			tutorialScreen.SetRestartTime();

			tutorialScreen.OpenTips(Tips.Timing.FourHighCapacityValue, SetAB9);
		}

        void SetAB9()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetFocus(LEADER_ICON_POSITION, LEADER_ICON_SIZE, SetAB10);
        }

        void SetAB10()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetStopTime();
            tutorialScreen.OpenMessageWindow(99, null, LEADER_ICON_POSITION, LEADER_ICON_SIZE, () =>
            {
                SetAB11();
            });
        }

        void SetAB11()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetStopTime();
            tutorialScreen.OpenMessageWindow(100, null, LEADER_ICON_POSITION, LEADER_ICON_SIZE, () =>
            {
                SetAB12();
            });
        }

        void SetAB12()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetRestartTime();
            tutorialScreen.SetFocus(LEADER_CHARACTERISTICS_POSITION, LEADER_CHARACTERISTICS_SIZE, SetAB13);
        }

        void SetAB13()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetStopTime();
            tutorialScreen.OpenMessageWindow(101, null, LEADER_CHARACTERISTICS_POSITION, LEADER_CHARACTERISTICS_SIZE, () =>
            {
                SetAB14();
            });
        }

        /// <summary>
        /// Has no callback. CompleteUnitChange at step 24 continues at SetAB15.
        /// </summary>
        void SetAB14()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetRestartTime();
            tutorialScreen.SetTapGuidance(leaderButton1, LEADER_ICON_ARROW_POSITION1, LEADER_ICON_POSITION1, MessageWindow.Direction.UpperRight, LEADER_ICON_SIZE);
        }

        void SetAB15()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetFocus(LEADER_ICON_POSITION1, LEADER_ICON_SIZE, LEADER_CHARACTERISTICS_POSITION, LEADER_CHARACTERISTICS_SIZE, SetAB16);
        }

        void SetAB16()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetStopTime();
            tutorialScreen.OpenMessageWindow(102, null, LEADER_ICON_POSITION1, LEADER_ICON_SIZE, LEADER_CHARACTERISTICS_POSITION, LEADER_CHARACTERISTICS_SIZE, () =>
            {
                SetAB17();
            });
        }

        void SetAB17()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.OpenMessageWindow(103, null, LEADER_ICON_POSITION1, LEADER_ICON_SIZE, LEADER_CHARACTERISTICS_POSITION, LEADER_CHARACTERISTICS_SIZE, () =>
            {
                SetAB18();
            });
        }

        /// <summary>
        /// Has no callback. CompleteUnitChange at step 25 resumes at SetAB19.
        /// </summary>
        void SetAB18()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetRestartTime();
            tutorialScreen.SetTapGuidance(leaderButton, LEADER_ICON_ARROW_POSITION, LEADER_ICON_POSITION, MessageWindow.Direction.UpperRight, LEADER_ICON_SIZE);
        }

        /// <summary>
        /// Resets the camera before the closing message of the team-editing stretch.
        /// </summary>
        void SetAB19()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetInitCameraPosition();
            tutorialScreen.SetStopTime();
            tutorialScreen.OpenMessageWindow(104, null, () =>
            {
                SetAB20();
            });
        }

        /// <summary>
        /// Once the home button is tapped, AddStep is called with no action and false, which ends
        /// this chain.
        /// </summary>
        void SetAB20()
        {
            TutorialScreen tutorialScreen = TutorialScreen.Instance;
            tutorialScreen.SetRestartTime();
            TutorialScreen.Instance.SetTapGuidance(CommonMenuScene.GetInstance().HomeButton.transform.parent, TutorialScreen.HOME_BUTTON_ARROW_POSITION, TutorialScreen.HOME_BUTTON_FOCUS_OFFSET, MessageWindow.Direction.BottomLeft, TutorialScreen.HOME_BUTTON_FOCUS_SIZE, () =>
            {
                TutorialScreen.Instance.AddStep(null, false);
            }, null, true);
        }

        /// <summary>
        /// Only one wait can be pending. Each call overwrites the delay and callback of any earlier
        /// wait and restarts the clock with zero accumulated pause. Update fires the callback only
        /// while state is Run.
        /// </summary>
        void SetWait(float waitTime, System.Action onClose)
        {
            this.waitTime = waitTime;
            this.onClose = onClose;

            startTime = Time.unscaledTime;
            pauseTime = 0;
        }
    }
}
