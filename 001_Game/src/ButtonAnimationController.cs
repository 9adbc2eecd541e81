using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Base.Util;

/// <summary>
/// シーン遷移時のボタンアニメーションを制御する (HomeAnimationController と同じ形).
/// A click plays the press animation, then runs the button's own click.
/// </summary>
[RequireComponent(typeof(Animator))]
public class ButtonAnimationController : MonoBehaviour, IPointerClickHandler {
	[SerializeField]
	private bool enabledTransitionAnimation = true;

	private Animator animator;

	private void Awake() {
		animator = GetComponent<Animator>();
	}

	public IEnumerator Active() {
		if (!enabledTransitionAnimation || !isActiveAndEnabled) {
			yield break;
		}
		animator.Play("Button_in", 0, 0f);
		// Waiting one frame lets the animator enter the new state before its length is read.
		yield return null;
		yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
	}

	public IEnumerator Inactive() {
		if (!enabledTransitionAnimation || !isActiveAndEnabled) {
			yield break;
		}
		animator.Play("Button_out", 0, 0f);
		yield return new WaitForSeconds(GetInactiveTime());
	}

	public float GetInactiveTime() {
		return AnimationUtil.GetAnimationLength(GetComponent<Animator>().runtimeAnimatorController, "Button_out");
	}

	public void SetEnabledTransitionAnimation(bool enabled) {
		enabledTransitionAnimation = enabled;
	}

	public void OnPointerClick(PointerEventData eventData) {
		if (isActiveAndEnabled) {
			StartCoroutine(Click());
		}
	}

	private IEnumerator Click() {
		animator.Play("Button_push", 0, 0f);
		yield return new WaitForSeconds(AnimationUtil.GetAnimationLength(animator.runtimeAnimatorController, "Button_push"));
		var button = GetComponent<Button>();
		if (button != null && button.interactable) {
			button.onClick.Invoke();
		}
	}
}
