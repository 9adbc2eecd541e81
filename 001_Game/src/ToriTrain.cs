/*
 * Loops a Spine character through a randomly chosen dash or fall-down animation, and restarts the
 * loop on every re-enable after the first Start.
 */
using System.Collections;
using Spine.Unity;
using UnityEngine;

public class ToriTrain : MonoBehaviour {

    private static readonly string DASH_ANIMATION_NAME = "dash";
    private static readonly string FALLDOWN_ANIMATION_NAME = "dash_falldown";

    private SkeletonGraphic skeleton;
    private float dashTime;
    private float falldownTime;

    // Use this for initialization
    void Start() {
        skeleton = GetComponent<SkeletonGraphic>();
        dashTime = skeleton.AnimationState.Data.SkeletonData.FindAnimation(DASH_ANIMATION_NAME).Duration;
        falldownTime= skeleton.AnimationState.Data.SkeletonData.FindAnimation(FALLDOWN_ANIMATION_NAME).Duration;
        StartCoroutine(CharacterAnimationRoutine());
    }

    // Update is called once per frame
    void Update() {

    }

    void OnEnable() {
        // Skipped until Start has cached the skeleton, because Start launches the first loop.
        if (skeleton == null) return;
        StartCoroutine(CharacterAnimationRoutine());
    }

    private IEnumerator CharacterAnimationRoutine() {
        skeleton.timeScale = 0f;
        // Time scale stays 0 while the object is moved away for a frame and during a 0.1 second
        // wait.
        yield return StartCoroutine(Game.Util.SpineUtil.HideOneFrame(transform));
        yield return new WaitForSeconds(0.1f);
        skeleton.timeScale = 1f;

        while (true) {
            skeleton.AnimationState.ClearTracks();
            // Values 0 to 6 out of 0 to 9 pick dash, so about 70% dash and 30% fall down; each is
            // followed by a 1 second pause.
            if (Random.Range(0, 10) < 7) {
                skeleton.AnimationState.SetAnimation(0, DASH_ANIMATION_NAME, false);
                yield return new WaitForSeconds(dashTime);
            } else {
                skeleton.AnimationState.SetAnimation(0, FALLDOWN_ANIMATION_NAME, false);
                yield return new WaitForSeconds(falldownTime);
            }
            yield return new WaitForSeconds(1f);
        }
    }

}
