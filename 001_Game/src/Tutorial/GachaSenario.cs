/*
 * Runs the tutorial steps on the gacha screen for player steps 20 to 22. It chooses a branch from
 * the saved step and chains tips, message windows and tap guidance through TutorialScreen, with
 * each step passing the next method on as its callback. Delays go through SetWait, which stores
 * one callback. Update fires that callback once the wait has passed in unscaled seconds, minus any
 * time the application spent paused, and only while the UI is unlocked and no common effect is
 * active. Input is blocked on enable for accepted steps.
 */
using Gacha;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Tutorial
{
	/// <summary>
	/// チュートリアルガチャシナリオ
	/// </summary>
	[RequireComponent(typeof(UnscaledTime))]
	public class GachaSenario : MonoBehaviour {

		public GachaSenario() {
		}

		[SerializeField]
		private Transform exectionConfirmationYes;
		private Transform itemButton;

		private float waitTime;
		private Action onClose;
		private float startTime;
		private float pauseTime;
		private float pauseStartTime;
		private bool isReturn;
		private bool pauseStatus;

		/// <summary>
		/// Raises the enable event.
		/// </summary>
		private void OnEnable()
		{
			if (!GetCanStart ()) {
				return;
			}
			// OnDisable lifts this block only for steps 20 and 21, so at step 22 it stays set when
			// this object is disabled.
			TutorialScreen.Instance.SetBlock (true);
		}

		/// <summary>
		/// Starts the scenario.
		/// </summary>
		/// <param name="itemButton">Item button.</param>
		/// <param name="gachaTopItemInfo">Gacha top item info.</param>
		public void StartScenario(Transform itemButton, GachaTopItemInfo[] gachaTopItemInfo) {
			int step = UserData.GetPlayerData().step;
			switch (step) {
			case 20: // 神獣決定
				if (gachaTopItemInfo != null) {
					for (int i = 0; i < gachaTopItemInfo.Length; i++) {
						// At step 20 the Y chain starts after one second only when an item with Id
						// 100001 is listed. Otherwise control falls through to the queued steps
						// below.
						if (gachaTopItemInfo [i].Id == 100001) {
							this.itemButton = itemButton;
							SetWait (1f, SetY1);
							return;
						}
					}
				}
				// The two nested AddStep calls put the AA chain behind two step advances. Step 21
				// waits behind one advance, and step 22 starts the chain at once.
				TutorialScreen tutorial = TutorialScreen.Instance;
				tutorial.AddStep (() => {
					tutorial.AddStep(()=> {
						SetGachaTop();
					},true);
				},true);
				break;
			case 22: // 餌ガチャ
				SetGachaTop ();
				break;
			case 21: // 餌画面
				TutorialScreen.Instance.AddStep (() => {
					SetGachaTop();
				},true);
				break;
			}
		}

		/// <summary>
		/// 開始可能か
		/// </summary>
		/// <returns><c>true</c>, if can start was gotten, <c>false</c> otherwise.</returns>
		public bool GetCanStart() {
			switch (UserData.GetPlayerData ().step) {
			case 20:
				return true;
			case 21:
				return true;
			case 22:
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// ガチャ完了
		/// </summary>
		public void CompleteGachaDraw() {
			// The step advances only while the tutorial is active, so a normal draw leaves the
			// step unchanged.
			if (TutorialScreen.Instance.GetIsTutorial ()) {
				TutorialScreen.Instance.AddStep(null, true);
			}
		}

		/// <summary>
		/// ポーズ中
		/// </summary>
		/// <param name="pauseStatus"></param>
		private void OnApplicationPause(bool pauseStatus)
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


		/// <summary>
		/// Update this instance.
		/// </summary>
		private void Update() {

			//中断していなければスキップ
			if (pauseStatus)
			{
				return;
			}

			//中断から復帰？
			if (isReturn)
			{
				// Adds the length of the pause that just ended to the time deducted from the wait.
				// Example: a wait starts at 10, the pause begins at 11 and ends at 31, so diffTime
				// is 21, pauseTime is 20, and 1 second counts. A pause longer than the whole
				// elapsed time resets the deduction to 0.
				float diffTime = Time.unscaledTime - startTime;
				pauseTime += Time.unscaledTime - pauseStartTime;
				if (pauseTime > diffTime)
				{
					pauseTime = 0;
				}
				isReturn = false;
			}

			if (onClose != null){
				
				//ロック中
				if (Base.Ui.UiLocker.IsLocked()) {
					return;
				}
				
				if (Time.unscaledTime - startTime - pauseTime >= waitTime && !CommonScene.GetInstance().IsActiveEffect()) {
					// startTime is zeroed before the callback runs. If the callback calls SetWait,
					// startTime becomes the current time and the new callback survives. Otherwise
					// onClose is cleared, so each callback fires once.
					startTime = 0f;
					onClose();
					if (startTime <= 0f) {
						onClose = null;
					}
				}
			}
		}
		/// <summary>
		/// Raises the disable event.
		/// </summary>
		private void OnDisable()
		{
			int step = UserData.GetPlayerData ().step;
			switch (step) {
			case 20:
				TutorialScreen.Instance.SetBlock (false);
				break;
			case 21:
				TutorialScreen.Instance.SetBlock (false);
				break;
			}
		}

		/// <summary>
		/// ガチャ
		/// </summary>
		private void SetGachaTop() {
			SetWait (1f, SetAA1);
		}

		/// <summary>
		/// Ys 1.
		/// </summary>
		private void SetY1() {
			// Y chain: gacha tips, then message 94, then tap guidance on the item button. After
			// 0.5 s a second tap guidance points at the confirmation Yes button.
			TutorialScreen.Instance.SetStopTime();
			TutorialScreen.Instance.OpenTips (Tips.Timing.Gacha, SetY2);
		}

		/// <summary>
		/// Ys 2.
		/// </summary>
		private void SetY2() {
			TutorialScreen.Instance.OpenMessageWindow (94, null, SetY3, null);
		}

		/// <summary>
		/// Ys 3.
		/// </summary>
		private void SetY3() {
			TutorialScreen.Instance.SetRestartTime ();
			TutorialScreen.Instance.SetTapGuidance (this.itemButton, new Vector2(281,-224), MessageWindow.Direction.BottomLeft, new Vector2(550,210), ()=> {
				SetWait(0.5f, SetY4);
			}, null, false);
		}


		/// <summary>
		/// Ys 4.
		/// </summary>
		private void SetY4() {
			TutorialScreen.Instance.SetTapGuidance(this.exectionConfirmationYes, new Vector2(446, -283), MessageWindow.Direction.BottomLeft, new Vector2(400, 190), null, null, false);
		}

		/// <summary>
		/// AA 1.
		/// </summary>
		private void SetAA1() {
			// AA chain: message 95, then the skip window, then tap guidance on the home button's
			// parent.
			TutorialScreen.Instance.SetStopTime();
			TutorialScreen.Instance.OpenMessageWindow (95,null,()=> {
				TutorialScreen.Instance.OpenSkip2Window(SetAA2);
			},null);
		}

		/// <summary>
		/// AA 2.
		/// </summary>
		private void SetAA2() {
			TutorialScreen.Instance.SetRestartTime ();
			TutorialScreen.Instance.SetTapGuidance (CommonMenuScene.GetInstance ().HomeButton.transform.parent, TutorialScreen.HOME_BUTTON_ARROW_POSITION, TutorialScreen.HOME_BUTTON_FOCUS_OFFSET, MessageWindow.Direction.BottomLeft, TutorialScreen.HOME_BUTTON_FOCUS_SIZE, null, null, true);
		}

		/// <summary>
		/// Only one wait can be pending. A new call replaces the callback and restarts both the
		/// clock and the pause deduction.
		/// </summary>
		private void SetWait(float waitTime, Action onClose) {
			this.waitTime = waitTime;
			this.onClose = onClose;
			this.startTime = Time.unscaledTime;
			this.pauseTime = 0;
		}		
	}
}
