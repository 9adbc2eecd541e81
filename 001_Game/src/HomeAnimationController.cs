using UnityEngine;
using System.Collections;

using Base.Util;

/// <summary>
/// ホーム画面遷移時のアニメーションを制御する
/// </summary>
[RequireComponent(typeof(Animator))]
public class HomeAnimationController : MonoBehaviour
{
	/// <summary>
	/// 遷移時のアニメーション利用設定
	/// </summary>
	[SerializeField]
	private bool enabledTransitionAnimation;
	
	/// <summary>
	/// アニメーター
	/// </summary>
	private Animator animator;
	
	/// <summary>
	/// 非アクティブ時間
	/// </summary>
	private float inactiveTime;
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake()
	{
		animator = GetComponent<Animator>();
		// Cached at Awake; HomeScene reads the same length to wait for the exit animation.
		inactiveTime = GetInactiveTime();
	}

	/// <summary>
	/// ホーム画面アクティブ時の処理
	/// </summary>
	/// <returns></returns>
	public IEnumerator Active()
	{
		if (!enabledTransitionAnimation)
		{
			yield break;
		}

		if (!isActiveAndEnabled)
		{
			yield break;
		}
		animator.Play("HomeObject_in", 0, 0f);
		// Waiting one frame lets the animator enter the new state before its length is read.
		yield return null;
		
		yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
	}

	/// <summary>
	/// ホーム画面非アクティブ時の処理
	/// </summary>
	/// <returns></returns>
	public IEnumerator Inactive()
	{
		if (!enabledTransitionAnimation)
		{
			yield break;
		}

		if (!isActiveAndEnabled)
		{
			yield break;
		}
		animator.Play("HomeObject_out", 0, 0f);

		yield return new WaitForSeconds(inactiveTime);
	}
	
	/// <summary>
	/// ホーム画面非アクティブ時のアニメーション時間取得
	/// </summary>
	/// <returns></returns>
	public float GetInactiveTime()
	{
		// The exit length is read by clip name, so renaming HomeObject_out changes the wait time.
		return AnimationUtil.GetAnimationLength(animator.runtimeAnimatorController, "HomeObject_out");
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update()
	{

	}
}
