/*
 * Shows a looping red or blue slipstream animation on a lane row in the UI. SetState with NONE
 * hides and resets the effect. Any other color moves it to the lane and starts the matching
 * animation only if none is playing. While a color is set, LateUpdate keeps the effect at the
 * camera's local x.
 */
using UnityEngine;
using Spine.Unity;
using Spine;


public class SlipStreamEffect : MonoBehaviour
{
	[SerializeField]
	private Transform cameraTransform;
	[SerializeField]
	private SkeletonDataAsset redEffect;
	[SerializeField]
	private SkeletonDataAsset blueEffect;
	[SerializeField]
	private SkeletonGraphic skeletonGraphic;

	public enum State
	{
		NONE,
		RED,
		BLUE
	}

	private State state;
	private const float topLanePositionY = 24f;
	/// <summary>
	/// For example, lane 1 gives y 24 − 192 = −168.
	/// </summary>
	private const float tileSize = 192f;
	private bool isAnimation;

	public void Init ()
	{
		state = State.NONE;
		this.gameObject.SetActive (false);
		isAnimation = false;
	}

	public void SetState (State state, int lane)
	{
		this.state = state;
		this.gameObject.SetActive (this.state != State.NONE);
		if (this.state == State.NONE) {
			isAnimation = false;
			return;
		}
		Utility.SetLocalPositionY (this.transform, topLanePositionY - tileSize * lane);
		// isAnimation stays true until a NONE call, so a direct switch from RED to BLUE keeps the
		// red animation playing.
		if (!isAnimation) {
			if (this.state == State.RED) {
				skeletonGraphic.skeletonDataAsset = redEffect;
				skeletonGraphic.Initialize (true);
				skeletonGraphic.AnimationState.SetAnimation (0, "animation", true);
				isAnimation = true;
			} else if (this.state == State.BLUE) {
				skeletonGraphic.skeletonDataAsset = blueEffect;
				skeletonGraphic.Initialize (true);
				skeletonGraphic.AnimationState.SetAnimation (0, "animation", true);
				isAnimation = true;
			}
		}
	}

	void LateUpdate ()
	{
		if (this.state != State.NONE) {
			// Uses the camera's local x, whereas LaneSkillEffect uses its world position.
			Utility.SetLocalPositionX (this.transform, cameraTransform.localPosition.x);
		}
	}
}
