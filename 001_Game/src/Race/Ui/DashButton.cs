/*
 * Shows the local player's boost gauge and dash button. Update fills the gauge from
 * dashPower/maxPower, ends the timed lock, and mirrors the ant lion, confine and sandstorm states
 * on the penalty, gray and sandstorm marks. It also turns the button on when the gauge is full and
 * no mark blocks it. SetEnabled is the one place that sets canDash, the sprites, interactable and
 * the boost effect together. OnClick checks the race state and racer flags again before asking the
 * controller to dash. Nothing runs in Update until SetPlayer has been called.
 */
using Game.Sound;
using Spine.Unity;
using UnityEngine;
using System;

namespace Race.Ui
{
	public class DashButton : MonoBehaviour
	{
		[SerializeField]
		private UnityEngine.UI.Image bgImage;

		[SerializeField]
		private UnityEngine.UI.Image boostGaugeImage;

		[SerializeField]
		private UnityEngine.UI.Image hiyokoImage;

		[SerializeField]
		private GameObject boostOffText;

		[SerializeField]
		private GameObject boostEffect;

		[SerializeField]
		private SkeletonGraphic boostDecreaseEffect;

		[SerializeField]
		private SkeletonGraphic boostRecoveryEffect;

		[SerializeField]
		private GameObject penalty;

		[SerializeField]
		private GameObject sandstormMark;

		[SerializeField]
		private GameObject grayButton;

		[SerializeField]
		private Sprite bgSpriteOn;

		[SerializeField]
		private Sprite bgSpriteOff;

		[SerializeField]
		private Sprite hiyokoSpriteOn;

		[SerializeField]
		private Sprite hiyokoSpriteOff;

		private RaceScene gameScene;

		private RaceController gameController;

		private UnityEngine.UI.Button button;

		private Player myPlayer;

		private bool canDash;

		private float unusableStartTime;

		private float unavailableTime;

		private Action unavailabilityEnd;

		public float UnusableStartTime
		{
			get
			{
				return unusableStartTime;
			}
		}

		private void Start()
		{
			gameScene = transform.root.GetComponent<RaceScene>();
			gameController = gameScene.gameController;
			button = GetComponent<UnityEngine.UI.Button>();
			Init();
		}

		private void Update()
		{
			if (!(myPlayer == null))
			{
				// The fill goes from 0 to 1 as dashPower reaches maxPower.
				boostGaugeImage.fillAmount = myPlayer.dashPower / myPlayer.maxPower;
				if (unusableStartTime > 0f && Time.time - unusableStartTime >= unavailableTime)
				{
					EndUnusable();
				}
				else if (unusableStartTime == 0f)
				{
					penalty.SetActive(myPlayer.isEnterAntLion || myPlayer.isEnterConfine);
					grayButton.SetActive(myPlayer.isEnterAntLion && canDash);
					grayButton.SetActive(myPlayer.isEnterConfine && canDash);
					// sandstormMark still holds the previous frame's state here, because it is
					// refreshed below.
					if (penalty.GetActive() || sandstormMark.GetActive())
					{
						SetEnabled(b: false);
					}
				}
				if (IsSandStorm())
				{
					sandstormMark.SetActive(value: true);
				}
				else
				{
					sandstormMark.SetActive(value: false);
				}
				if (myPlayer.dashPower >= myPlayer.maxPower)
				{
					// This branch runs only on the change from not ready, so the full sound and
					// the enable happen once per fill, and the sound only during a running race.
					if (!canDash && !penalty.GetActive() && !sandstormMark.GetActive())
					{
						if (!myPlayer.isGoaled && gameController.isStarted && !gameController.isGoaled)
						{
							SoundPlayer.PlaySe(SoundConstants.SE_RACE_FULL);
						}
						SetEnabled(b: true);
					}
					else if (!canDash && (penalty.GetActive() || sandstormMark.GetActive()))
					{
						grayButton.SetActive(value: true);
						boostOffText.SetActive(value: false);
					}
					// Before the start or after the goal the button cannot be pressed, even with a
					// full gauge.
					if (!gameController.isStarted || gameController.isGoaled)
					{
						button.interactable = false;
						canDash = false;
					}
				}
				else
				{
					// Below full, the button is turned off again every frame.
					SetEnabled(b: false);
					boostOffText.SetActive(value: true);
					grayButton.SetActive(value: false);
				}
			}
		}

		public void Init()
		{
			// SetEnabled can read myPlayer, so it is skipped until a player is set.
			if (myPlayer != null)
			{
				SetEnabled(b: false);
			}
			button.interactable = true;
		}

		public void SetPlayer(Player player)
		{
			myPlayer = player;
		}

		public void StartBoostDecreaseEffect()
		{
			boostDecreaseEffect.AnimationState.ClearTracks();
			boostDecreaseEffect.AnimationState.SetAnimation(0, boostDecreaseEffect.startingAnimation, loop: false);
		}

		public void StartBoostRecoveryEffect()
		{
			boostRecoveryEffect.AnimationState.ClearTracks();
			boostRecoveryEffect.AnimationState.SetAnimation(0, boostRecoveryEffect.startingAnimation, loop: false);
		}

		public void StartUnusable(float unavailableTime, Action unavailabilityEnd)
		{
			// This uses the same accumulating lock as the item button. The start time is kept
			// while a lock is pending, and the duration grows.
			if (this.unavailableTime == 0f)
			{
				unusableStartTime = Time.time;
			}
			this.unavailabilityEnd = unavailabilityEnd;
			this.unavailableTime += unavailableTime;
			penalty.SetActive(value: true);
			// The gray button appears only if the gauge was already full.
			grayButton.SetActive(myPlayer.dashPower >= myPlayer.maxPower);
			SetEnabled(b: false);
		}

		public void EndUnusable()
		{
			if (unavailabilityEnd != null)
			{
				unavailabilityEnd();
				unavailabilityEnd = null;
			}
			unavailableTime = 0f;
			unusableStartTime = 0f;
			penalty.SetActive(value: false);
			grayButton.SetActive(value: false);
			SetEnabled(b: false);
		}

		private void SetEnabled(bool b)
		{
			canDash = b;
			if (b)
			{
				hiyokoImage.sprite = hiyokoSpriteOn;
				bgImage.sprite = bgSpriteOn;
			}
			else
			{
				hiyokoImage.sprite = hiyokoSpriteOff;
				bgImage.sprite = bgSpriteOff;
			}
			button.interactable = b;
			// The off text is hidden when enabled, and also when a full gauge is blocked by a
			// penalty or sandstorm, since the gray button covers that case.
			boostOffText.SetActive(!b && !((penalty.GetActive() || sandstormMark.GetActive()) && myPlayer.dashPower >= myPlayer.maxPower));
			boostEffect.SetActive(b);
		}

		public void OnClick()
		{
			if (gameController.isStarted && !gameController.isGoaled && !(unusableStartTime > 0f))
			{
				// In a sandstorm, only a racer whose personality type array contains 11 may dash.
				// Spin and change states always block the dash.
				bool flag = canDash && !myPlayer.isSpin && !myPlayer.isChange && (!gameController.CheckWeather(WeatherData.Type.SANDSTORM) || Array.IndexOf(myPlayer.GetActiveRacerInfo().master.personality.type, 11) >= 0);
				if (!flag)
				{
					SoundPlayer.PlaySe(SoundConstants.SE_BUTTON_CANCEL);
					return;
				}
				SetEnabled(b: false);
				gameController.Dash(myPlayer);
				gameController.AddCommentary(CommentaryMaster.Condition.USE_BOOST);
			}
		}

		private bool IsSandStorm()
		{
			// The sandstorm mark comes from the active racer's abnormal state, while OnClick
			// checks the race weather.
			return myPlayer.GetActiveRacer().IsAbnormalState(WeatherData.Type.SANDSTORM);
		}
	}
}
