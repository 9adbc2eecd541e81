/*
 * Sets up a course attribute tile's Spine animation at start. Sand tiles play nothing, plain tiles
 * loop "normal" at once, and frog tiles show up only about one time in twenty, starting after a
 * random delay.
 */
using UnityEngine;

public class Attribute : MonoBehaviour {

    public enum AttributeId
    {
        NONE,
        GRASS,
        WATER,
        SAND,
        FIRE,
        ICE,
        POISON,
        SWAMP
    }

    [SerializeField] Spine.Unity.SkeletonAnimation skeletonAnimation;

    [SerializeField] bool isFrog;
    [SerializeField] bool isSand;

    // 左端
    public GameObject leftEdge;

    // 右端
    public GameObject rightEdge;

    // アニメーション開始までの最大待ち時間
    const float frogWait = 2f;

    // 表示する確率(%)
    const int frogRate = 5;

    // Use this for initialization
    void Start () {
        // Sand tiles keep whatever animation was assigned in the inspector instead of looking one
        // up.
        if ( !isSand )
        {
            skeletonAnimation = GetComponent<Spine.Unity.SkeletonAnimation>();
        }

        if ( isFrog )
        {
            // Range is 0 to 99, so values 0 to 4 pass: 5 out of 100.
            var rand = Random.Range(0, 100);
            if ( rand < frogRate )
            {
                StartCoroutine(StartAnimation());
            }
            else
            {
                // Frogs that lose the roll are hidden by turning off both the renderer and the
                // animation.
                skeletonAnimation.GetComponent<MeshRenderer>().enabled = false;
                skeletonAnimation.enabled = false;
            }
        }
        else if ( !isSand )
        {
            skeletonAnimation.state.SetAnimation(0, "normal", true);
        }
    }

    System.Collections.IEnumerator StartAnimation()
    {
        // Spreads the frog's start across 0 to 2 seconds.
        var wait = Random.Range(0f, frogWait);

        yield return new WaitForSeconds(wait);

        skeletonAnimation.state.SetAnimation(0, "normal", true);
    }
}
