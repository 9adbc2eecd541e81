/*
 * Shows a three-button assist-level panel near race start and slides it in or out with a single
 * animation clip. Awake caches the scene and controller and freezes the animator. Init reloads the
 * saved level and poses the clip at its first frame. SetVisible plays the clip forward to show the
 * panel, or backward to hide it and then deactivate it. Each click writes the level to save data,
 * restyles the buttons and has the controller rebuild the player AI.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Game.Sound;

namespace Race
{
	public class AutoSetting : MonoBehaviour
	{
		/// <summary>
		/// The same clip name is used for the length lookup and for each Play call, in both
		/// directions.
		/// </summary>
		private static readonly string ANIMATION_CLIP = "AutoSettingUp";
        
        [SerializeField]
        private Sprite[] assistOffImages = new Sprite[2];
        [SerializeField]
        private Sprite[] assistSemiAutoImages = new Sprite[2];
        [SerializeField]
        private Sprite[] assistAutoImages = new Sprite[2];

		[SerializeField]
		private Button assistOffButton;
		[SerializeField]
		private Button assistSemiAutoButton;
		[SerializeField]
		private Button assistAutoButton;

		private RaceScene raceScene;
		private RaceController controller;
		private Animator animator;
		private float animationTime;
		private bool isHide;

		void Awake()
		{
			raceScene = RaceScene.GetInstance();
			controller = raceScene.gameController;

			animator = GetComponent<Animator>();
			// The animator starts frozen, so the panel does not animate until SetAnimationState or
			// SetReverseAnimationState sets a speed.
			animator.speed = 0f;
			// The clip length in seconds is also the delay before the panel is deactivated after
			// the reverse animation.
			animationTime = Base.Util.AnimationUtil.GetAnimationLength(animator.runtimeAnimatorController, ANIMATION_CLIP);
		}

		void Update()
		{
		}

		public void Init()
		{
			// isHide is a one-way latch; once the panel starts hiding, only Init clears it.
			isHide = false;
			var saveData = SaveData.GetInstance();

			SetAutoControlLevel(saveData.autoLevel);

            SetAnimationState(false);
		}

		public void SetVisible(bool b)
		{
			if (isHide) return;
			// Once the scenario reports it can start, visibility requests are ignored, so the
			// panel keeps its current state.
			if (raceScene.RaceScenario.GetCanStart()) return;

			if (b)
			{
				SetAnimationState(true);
			}
			else
			{
				isHide = true;
				SetReverseAnimationState(true);
			}
		}

        private void SetAnimationState(bool isPlay)
        {
            if (isPlay)
            {
                gameObject.SetActive(true);
            }

            // Forward play uses the Speed parameter 1 from normalized time 0; reverse play uses -1
            // from time 1, so both runs cover the whole clip.
            animator.SetFloat("Speed", 1);
            // With isPlay false the clip is posed at its first frame and held there, which Init
            // uses to reset the panel.
            animator.speed = (isPlay ? 1 : 0);
            animator.Play(ANIMATION_CLIP, 0, 0);
        }

		private void SetReverseAnimationState(bool isPlay)
		{
			animator.SetFloat("Speed", -1);
			animator.speed = (isPlay ? 1 : 0);
			animator.Play(ANIMATION_CLIP, 0, 1);

			if (isPlay)
			{
				// Unity stops a coroutine when its host GameObject is deactivated, so this one
				// runs on the race scene and survives the panel being disabled.
				raceScene.StartCoroutine(WaitAnimationAndHide());
			}
		}

		private IEnumerator WaitAnimationAndHide()
		{
			yield return new WaitForSeconds(animationTime);
			gameObject.SetActive(false);
		}

		public void OnClickAutoControl(int level)
		{
			// Clicks made after hiding has begun are dropped, so the saved level cannot change
			// while the panel slides out.
			if (isHide) return;
			SetAutoControlLevel(level);
			controller.ResetPlayerAi();
		}

		private void SetAutoControlLevel(int level)
		{
			SaveData.GetInstance().autoLevel = level;
            // The selected level's button is made non-interactable and shows sprite index 1, while
            // the others show index 0; for example, with level ASSIST_AUTO only the auto button is
            // disabled and uses assistAutoImages[1].
            assistOffButton.interactable = (level != SaveData.ASSIST_OFF);
            assistSemiAutoButton.interactable = (level != SaveData.ASSIST_SEMIAUTO);
            assistAutoButton.interactable = (level != SaveData.ASSIST_AUTO);
            assistOffButton.image.sprite = assistOffImages[(level == SaveData.ASSIST_OFF) ? 1 : 0];
            assistSemiAutoButton.image.sprite = assistSemiAutoImages[(level == SaveData.ASSIST_SEMIAUTO) ? 1 : 0];
            assistAutoButton.image.sprite = assistAutoImages[(level == SaveData.ASSIST_AUTO) ? 1 : 0];
		}
	}
}
