/*
 * Shows a one-shot lane skill animation in the UI. SetState moves the effect to a lane row and,
 * when nothing is playing, borrows the skeleton data of an instance from EffectManager to play
 * "animation" once. While it plays, LateUpdate follows the camera's x, and EndAct hides the effect
 * on completion.
 */
using UnityEngine;
using Spine.Unity;
using Spine;


public class LaneSkillEffect : MonoBehaviour
{
	[SerializeField]
	private Transform cameraTransform;
	[SerializeField]
	private SkeletonGraphic skeletonGraphic;

	private RaceController controller;

	private const float topLanePositionY = 24f;
	private const float tileSize = 150f;
	private Effect effect;
	private bool isAnimation;

	public void Init (RaceController controller)
	{
		this.controller = controller;
		this.gameObject.SetActive (false);
		isAnimation = false;
	}

	public void SetState (int effectId, int lane)
	{
		this.gameObject.SetActive (true);
		// For example, lane 0 gives y 24, and lane 2 gives 24 − 300 = −276.
		Utility.SetLocalPositionY (this.transform, topLanePositionY - tileSize * lane);
		// A call during playback only moves the effect to the new lane; the animation is not
		// restarted.
		if (!isAnimation) {
			isAnimation = true;
			// Each call creates a new pooled, inactive instance, and only its skeleton data asset
			// is used here.
			var effect = controller.effectManager.GetEffectObj (effectId);
			SkeletonDataAsset effectDataAsset = effect.GetComponent<SkeletonAnimation> ().skeletonDataAsset;
			skeletonGraphic.skeletonDataAsset = effectDataAsset;
			skeletonGraphic.Initialize (true);
			skeletonGraphic.AnimationState.SetAnimation (0, "animation", false);
			skeletonGraphic.AnimationState.Complete += EndAct;
		}

	}

	void LateUpdate ()
	{
		if (isAnimation) {
			Utility.SetLocalPositionX (this.transform, cameraTransform.position.x);
		}
	}

	private void EndAct (TrackEntry trackEntry)
	{
		isAnimation = false;
		this.gameObject.SetActive (false);
		// Detaching keeps only one subscription, the one added by the next SetState.
		skeletonGraphic.AnimationState.Complete -= EndAct;
	}
}
