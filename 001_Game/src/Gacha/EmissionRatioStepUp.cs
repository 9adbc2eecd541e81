/*
 * Shows a three-step table of emission percentages. Open writes nine integers into labels, then
 * activates the ratio panel and this object, which fires OnEnable to find a child
 * ButtonAnimationController and start its Active animation. The return button runs SetInactive,
 * which waits out the button's Inactive animation before hiding both objects.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace Gacha {

	public class EmissionRatioStepUp : MonoBehaviour {

		[SerializeField] private GameObject emissionRatio;
		[SerializeField] private Text step1Rea5;
		[SerializeField] private Text step1Rea4;
		[SerializeField] private Text step1Rea3;
		[SerializeField] private Text step2Rea5;
		[SerializeField] private Text step2Rea4;
		[SerializeField] private Text step2Rea3;
		[SerializeField] private Text step3Rea5;
		[SerializeField] private Text step3Rea4;
		[SerializeField] private Text step3Rea3;

		// ボタンのアニメーション用
		private ButtonAnimationController button;

		/// <summary>
		/// ステップアップ用排出率を設定
		/// </summary>
		public void Open(int step1Rea5, int step1Rea4, int step1Rea3, int step2Rea5, int step2Rea4, int step2Rea3, int step3Rea5, int step3Rea4, int step3Rea3) {
			// Each label gets the leader, the integer and a percent sign, so a value of 3 ends in
			// "3%".
			this.step1Rea5.text = "･･･" + step1Rea5 + "%";
			this.step1Rea4.text = "･･･" + step1Rea4 + "%";
			this.step1Rea3.text = "･･･" + step1Rea3 + "%";
			this.step2Rea5.text = "･･･" + step2Rea5 + "%";
			this.step2Rea4.text = "･･･" + step2Rea4 + "%";
			this.step2Rea3.text = "･･･" + step2Rea3 + "%";
			this.step3Rea5.text = "･･･" + step3Rea5 + "%";
			this.step3Rea4.text = "･･･" + step3Rea4 + "%";
			this.step3Rea3.text = "･･･" + step3Rea3 + "%";
			emissionRatio.SetActive(true);
			gameObject.SetActive(true);
		}

		private void OnEnable() {
			button = GetComponentInChildren<ButtonAnimationController>();
			if(button != null) {
				StartCoroutine(button.Active());
			}
		}

		private IEnumerator Inactive() {
			// The duration is read before the animation starts so that the wait below matches it.
			float inactiveTime = button.GetInactiveTime();
			StartCoroutine(button.Inactive());
			yield return new WaitForSeconds(inactiveTime);;
		}

		/// <summary>
		/// 戻るボタン押下時処理
		/// </summary>
		public void OnClickReturnButton() {
			StartCoroutine(SetInactive());
		}

		/// <summary>
		/// 非表示処理
		/// </summary>
		/// <returns>The inactive.</returns>
		private IEnumerator SetInactive() {
			// Hiding comes after the wait because deactivating this object stops its running
			// coroutines, which would cut the animation short.
			yield return Inactive();
			emissionRatio.SetActive(false);
			gameObject.SetActive(false);
		}
	}
}
