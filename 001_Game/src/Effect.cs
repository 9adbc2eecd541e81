/*
 * Drives one Spine effect. Init reparents the effect to a target, places it from the offsets
 * captured in Awake, and starts a clip on track 0 with scale zeroed until the next frame. It also
 * subscribes Complete handlers: Clear hands the object back to the controller's effectManager, and
 * EndAct runs the stored endAct closure, which unsubscribes itself. Init must run before Update,
 * which reads the controller Init sets and clears effects past the goal. Sound effects play only
 * while a renderer reports the object visible.
 */
using System;
using System.Collections;
using UnityEngine;
using Spine;
using Spine.Unity;
using Base.Util;
using Game.Sound;

public class Effect : MonoBehaviour
{
	private RaceController controller;

	[NonSerialized]
	public int effectId;
	Action endAct;

	private float baseX;
	private float baseY;

	private bool isVisible;

	// エフェクトの親オブジェクトを最後に付けるオブジェクトの親に設定.
	private Transform defaultParent;

	void Awake()
	{
		baseX = transform.localPosition.x;
		baseY = transform.localPosition.y;
		GetComponent<MeshRenderer>().enabled = true;
	}

	/// <summary>
	/// Unlike Init, SetAnimation uses clipId directly as an index. TimeScale is put back to 1 only
	/// by the endAct closure, so without endAct the given speed stays.
	/// </summary>
	public void SetAnimation(int clipId, bool isLoop, bool isLast, Action endAct = null, float speed = 1, bool isSetupPose = false)
	{
		var skeltonAnimation = GetComponent<SkeletonAnimation>();
		skeltonAnimation.state.TimeScale = speed;
		skeltonAnimation.state.ClearTrack(0);
		if(isSetupPose)
		{
			skeltonAnimation.Skeleton.SetToSetupPose();
		}

		skeltonAnimation.state.SetAnimation(0, skeltonAnimation.Skeleton.Data.Animations.Items[clipId].Name, isLoop);
		if (isLast)
		{
			skeltonAnimation.state.Complete += Clear;
		}

		if (endAct != null)
		{
			this.endAct = () =>
			{
				endAct();
				skeltonAnimation.state.Complete -= EndAct;
				skeltonAnimation.state.TimeScale = 1f;
			};
	
			skeltonAnimation.state.Complete += EndAct;
		}
		else
		{
			this.endAct = null;
		}
	}

	public void SetAnimationSpeed(float speed)
	{
		var skeltonAnimation = GetComponent<SkeletonAnimation>();
		skeltonAnimation.state.TimeScale = speed;
	}

	public void SetIsClear(Action endAct)
	{
		var skeltonAnimation = GetComponent<SkeletonAnimation>();
		// Clear is subscribed before EndAct, so on completion the effect goes back to the manager
		// before endAct runs; endAct must not be null, since the closure calls it unconditionally.
		skeltonAnimation.state.Complete += Clear;
		skeltonAnimation.loop = false;
		this.endAct = () =>
		{
			endAct();
			skeltonAnimation.state.Complete -= EndAct;
		};
		skeltonAnimation.state.Complete += EndAct;
	}

	// アニメーションのアクションで自動で呼び出されてしまう場合があるので安全対策用.
	public void ResetEndAct()
	{
		endAct = null;
		GetComponent<SkeletonAnimation>().state.Complete -= EndAct;
	}

	/// <summary>
	/// パフィーエフェクトはなめらかに出したいのでフラグを追加.
	/// </summary>
	/// <param name="targetTransform"></param>
	/// <param name="clipId"></param>
	/// <param name="isLoop"></param>
	/// <param name="isFront"></param>
	/// <param name="isClear"></param>
	/// <param name="endAct"></param>
	/// <param name="setParent"></param>
	/// <param name="forcedPos"></param>
	/// <param name="isPudding"></param>
	/// <param name="clipName"></param>
	public void Init(Transform targetTransform, int clipId, bool isLoop = false, bool isFront = true, bool isClear = true, Action endAct = null,
	                 bool setParent = true, Vector3? forcedPos = null, bool isPudding = false, string clipName = "")
	{
		controller = RaceScene.GetGameController();

		// The parent is captured before reparenting; SetPosition, SetPositionX and setParent =
		// false all go back to it.
		defaultParent = transform.parent;

		//パフィーの風のエフェクトはキツイ脚質のキャラクターの足下に表示したい
		float addY = isPudding ? -1.92f : 0.0f;

		transform.SetParent(targetTransform);
		Utility.SetLocalPosition(transform, baseX, baseY + addY, isFront ? -0.001f : 0.001f);

		if (forcedPos != null)
		{
			Utility.SetLocalPosition(transform, forcedPos.Value.x, forcedPos.Value.y, float.NaN);
		}
		if (!setParent)
		{
			// SetParent keeps the world position by default, so the effect keeps the spot computed
			// relative to targetTransform while living under its original parent.
			transform.SetParent(defaultParent);
		}
		// Zero scale hides the effect until EnableMeshRenderer restores it one frame later.
		transform.localScale = Vector3.zero;

		var skeltonAnimation = GetComponent<SkeletonAnimation>();
		skeltonAnimation.Skeleton.SetToSetupPose();
		skeltonAnimation.state.ClearTrack(0);

		// length is the last valid index, so an out-of-range clipId falls back to 0; with three
		// animations, clipId 5 plays clip 0. A non-empty clipName overrides clipId.
		var length = skeltonAnimation.Skeleton.Data.Animations.Items.Length - 1;
		if (length < clipId)
		{
			clipId = 0;
		}

		if (clipName != string.Empty)
		{
			skeltonAnimation.state.SetAnimation(0, clipName, isLoop);
		}
		else
		{
			skeltonAnimation.state.SetAnimation(0, skeltonAnimation.Skeleton.Data.Animations.Items[clipId].Name, isLoop);
		}

		// In Init, only one-shot clips with isClear return themselves to the manager on
		// completion.
		if (!isLoop && isClear)
		{
			skeltonAnimation.state.Complete += Clear;
		}

		StartCoroutine(EnableMeshRenderer());

		if (endAct != null)
		{
			this.endAct = () =>
			{
				endAct();
				skeltonAnimation.state.Complete -= EndAct;
			};

			skeltonAnimation.state.Complete += EndAct;
		}
		else
		{
			this.endAct = null;
		}
	}

	public void SetPosition(Vector3 setPos)
	{
		// Switching to defaultParent makes setPos apply in that parent's space; assigning the
		// parent back keeps the resulting world position.
		var parent = transform.parent;
		transform.parent = defaultParent;
		Utility.SetLocalPosition(transform, setPos.x, setPos.y, float.NaN);
		transform.parent = parent;
	}

	public void SetPositionX(Vector3 setPos)
	{
		var parent = transform.parent;
		transform.parent = defaultParent;
		Utility.SetLocalPositionX(transform, setPos.x);
		transform.parent = parent;
	}

	public IEnumerator EnableMeshRenderer()
	{
		yield return null; // 1フレームおかないとスキンが初期化されないため.
		transform.localScale = new Vector3(1, 1, 1);
	}

	void Update()
	{
		// localPosition is relative to the current parent, so goalX is compared in whatever space
		// the effect is parented to.
		if (transform.localPosition.x > controller.goalX)
		{
			Clear();
		}
	}

	void EndAct(TrackEntry trackEntry)
	{
		if (endAct != null)
		{
			endAct();
		}
	}

	void Clear(TrackEntry trackEntry)
	{
		controller.effectManager.DeleteEffect(gameObject);

		var skeltonAnimation = GetComponent<SkeletonAnimation>();
		skeltonAnimation.state.GetCurrent(0).TrackTime = 0;
		// Unsubscribing keeps a reused effect from being cleared again by a later completion.
		skeltonAnimation.state.Complete -= Clear;
	}

	void Clear()
	{
		controller.effectManager.DeleteEffect(gameObject);

		var skeltonAnimation = GetComponent<SkeletonAnimation>();
		skeltonAnimation.state.GetCurrent(0).TrackTime = 0;
	}

	public AudioSource PlaySeVisible(int id, bool isLoop = false)
	{
		return PlaySeVisible(SoundConstants.SE_NAMES[id], isLoop);
	}

	public AudioSource PlaySeVisible(string seName, bool isLoop = false)
	{
		if (!isVisible)
		{
			// Off-screen effects play nothing and return null, so callers must handle a null
			// source.
			return null;
		}
		return SoundPlayer.PlaySe(seName, isLoop);
	}

	/// <summary>
	/// スキンアニメーションのカルバーを追加.
	/// </summary>
	void AddAnimationCuller()
	{
		var animation = GetComponent<SkeletonAnimation>();
		if (animation == null)
		{
			return;
		}

		var culler = GetComponent<SkeletonAnimationCuller>();
		if (culler == null)
		{
			culler = gameObject.AddComponent<SkeletonAnimationCuller>();
		}
		culler.skeletonAnimation = animation;
	}

	void OnBecameVisible()
	{
		isVisible = true;
	}

	void OnBecameInvisible()
	{
		isVisible = false;
	}
}
