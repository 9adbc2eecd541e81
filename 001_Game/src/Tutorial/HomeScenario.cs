/*
 * Runs the tutorial steps on the home screen. StartFirstExplanation arms Update. Update waits
 * until every button Animator has finished the Button_in state and the UI is unlocked, then starts
 * the chain for the saved step. Run starts the chains for steps 27 and 19 directly instead. Each
 * chain shows a message window through TutorialScreen, or tap guidance on the race, farm or gacha
 * button. OnEnable blocks input for steps 3, 15 and 27.
 */
using System;
using UnityEngine;

namespace Tutorial
{
	/// <summary>
	/// チュートリアルホームシナリオ
	/// </summary>
	public class HomeScenario : MonoBehaviour {

		/// <summary>
		/// ボタン
		/// </summary>
		[SerializeField]
		private Animator[] buttons;
		/// <summary>
		/// レースボタン
		/// </summary>
		[SerializeField]
		private Transform raceButton;
		/// <summary>
		/// 牧場ボタン
		/// </summary>
		[SerializeField]
		private Transform farmButton;
		/// <summary>
		/// ガチャボタン
		/// </summary>
		[SerializeField]
		private Transform gachaButton;
		[SerializeField]
		private MessageBox messageBox;

		public HomeScenario() {
		}

		/// <summary>
		/// スキップ情報
		/// </summary>
		private Action onSkip;
		/// <summary>
		/// ホームシナリオ終了通知
		/// </summary>
		private Action onEnd;
		/// <summary>
		/// ボタンのアニメーションチェック
		/// </summary>
		private bool isStart;

		private static Action bbb;

		/// <summary>
		/// This full state path is hashed and compared with each Animator's current state on layer
		/// 0.
		/// </summary>
		private string targetName = "Base Layer.Button_in";


		/// <summary>
		/// 開始可能か
		/// </summary>
		/// <returns><c>true</c>, if start was gotten, <c>false</c> otherwise.</returns>
		public bool GetCanStart() {
			// Steps 16 and 23 to 26 return true but start no chain in Update or Run.
			switch (UserData.GetPlayerData().step) {
			case 15:
				return true;
			case 16:
				return true;
			case 19:
				return true;
			case 22:
				return true;
			case 23:
				return true;
			case 24:
				return true;
			case 25:
				return true;
			case 26:
				return true;
			case 27:
				return true;
			case 3:
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// ホーム遷移時
		/// </summary>
		public void StartFirstExplanation(Action onEnd, bool isHome) {
			// onEnd is stored even when isHome is false. In that case Update never starts a chain.
			this.onEnd = onEnd;
			if(isHome){
				isStart = true;
			}
		}
		
		/// <summary>
		/// ホームシナリオ開始
		/// </summary>
		/// <param name="onEnd">On end.</param>
		public void Run(Action onEnd) {
			this.onEnd = onEnd;
			switch (UserData.GetPlayerData().step) {
			case 27: // 無視させかけたレース場を選択する
				SetAC1 ();
				break;
			case 19: // ガチャに行くとメッセージ
				SetX7 ();
				break;
			}
		}

		public bool GetIsOnClickFarmScenario(){
			// Only at step 22 does a farm click count as part of the tutorial.
			if (UserData.GetPlayerData ().step == 22) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Update this instance.
		/// </summary>
		private void Update() {

			//ホーム初回起動-------------------------------------
			//チュートリアル中？
			if (isStart) {
				// The check assumes the buttons are done. Any button not yet in the target state,
				// or with normalizedTime under 1 (not finished), keeps it waiting. With an empty
				// buttons array, only the UI lock delays the start.
				bool isEnd = true;
				//終了チェック
				for (int i = 0; i < buttons.Length; i++) {
					//アニメーション状態チェック
					if (buttons [i].GetCurrentAnimatorStateInfo (0).fullPathHash != Animator.StringToHash (targetName)) {
						isEnd = false;
					}
					//終了チェック
					else {
						if (buttons [i].GetCurrentAnimatorStateInfo (0).normalizedTime < 1f) {
							isEnd = false;
						}
					}
				}

				if (Base.Ui.UiLocker.IsLocked()) {
					isEnd = false;
				}

				//終了処理
				if (isEnd) {
					int step = UserData.GetPlayerData().step;
					switch (step) {
					case 3: // 無理やりレースに出場させられる
						SetH1();
						break;
					case 22:
						SetAA3();
						break;
					case 27: // 無視させかけたレース場を選択する
						SetAC1();
						break;
					case 15: // 無理やり牧場に行かされる
						SetV1();
						break;
					}
					// Cleared for every step, so the check runs once. Steps without a case simply
					// stop waiting.
					isStart = false;
				}
			}
		}

		/// <summary>
		/// Raises the enable event.
		/// </summary>
		private void OnEnable()
		{
			int step = UserData.GetPlayerData ().step;
			switch (step) {
			case 3:
				TutorialScreen.Instance.SetBlock (true);
				break;
			case 27:
				TutorialScreen.Instance.SetBlock (true);
				break;
			case 15:
				TutorialScreen.Instance.SetBlock (true);
				break;
			}
		}


		/// <summary>
		/// Hs 1.
		/// </summary>
		private void SetH1() {
			// Step 3: message 4, then tap guidance pointing at the race button.
			TutorialScreen tutorial = TutorialScreen.Instance;
			tutorial.SetStopTime();
			tutorial.OpenMessageWindow (4, null, SetH2);
		}

		/// <summary>
		/// Hs 2.
		/// </summary>
		private void SetH2() {
			TutorialScreen tutorial = TutorialScreen.Instance;
			tutorial.SetRestartTime();
			tutorial.SetTapGuidance (this.raceButton, new Vector2 (-211, 216), MessageWindow.Direction.BottomRight, new Vector2(450,380), null, null, true);
		}

		/// <summary>
		/// AA 3.
		/// </summary>
		private void SetAA3() {
			TutorialScreen tutorial = TutorialScreen.Instance;
			tutorial.SetRestartTime();
			// Same arrow offset and focus size as SetV1 uses for the farm button.
			tutorial.SetTapGuidance(this.farmButton, new Vector2(148, 130), MessageWindow.Direction.BottomLeft, new Vector2(330, 255), null, null, true);
		}

		/// <summary>
		/// AC 1.
		/// </summary>
		private void SetAC1() {
			TutorialScreen tutorial = TutorialScreen.Instance;
			tutorial.SetStopTime();
			// Step 27: message 105, then message 106 in SetAC2.
			tutorial.OpenMessageWindow (105, null, SetAC2);
		}

		/// <summary>
		/// AC 2.
		/// </summary>
		private void SetAC2() {
			TutorialScreen tutorial = TutorialScreen.Instance;
			//「・・・え？」
			tutorial.OpenMessageWindow (106, null, () => {
				// After message 106 a step advance is queued. When it runs, it restarts time,
				// unblocks input and calls onEnd once, then clears onEnd so it cannot run twice.
				TutorialScreen.Instance.AddStep(()=> {
					TutorialScreen.Instance.SetRestartTime();
					TutorialScreen.Instance.SetBlock(false);
					if(onEnd != null){
						onEnd();
						onEnd = null;
					}
				},true);
			});
		}

		/// <summary>
		/// V 1.
		/// </summary>
		private void SetV1() {
			TutorialScreen tutorial = TutorialScreen.Instance;
			tutorial.SetTapGuidance(this.farmButton, new Vector2(148, 130), MessageWindow.Direction.BottomLeft, new Vector2(330, 255), null, null, true);
		}

		/// <summary>
		/// X 7.
		/// </summary>
		private void SetX7() {
			TutorialScreen tutorial = TutorialScreen.Instance;
			// Step 19: tapping the gacha button queues a step advance with no action.
			tutorial.SetTapGuidance(this.gachaButton, new Vector2(148, 130), MessageWindow.Direction.BottomLeft, new Vector2(330, 255), () => {
				TutorialScreen.Instance.AddStep(null, false);
			}, null, true);
		}
	}
}
