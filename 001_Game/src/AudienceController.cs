/*
 * Builds the audience at each Setup. It rolls whether to show the jumping crowd member, and it
 * starts every seated child's loop at a random point so they move out of step.
 */
using UnityEngine;

public class AudienceController : MonoBehaviour {
	
    [SerializeField] private Animator jumpAudience;

    // 客の座っているときの表情をジャンプさせる割合
    static readonly float AUDIENCE_JUMP_RATE = 10f;

    // Use this for initialization
    void Start () {
    }
	
	// Update is called once per frame
	void Update () {
	}

    public void Setup()
    {
        // ジャンプ客を表示するか決める
        var isEmotesAudienceJump = Random.Range(0f, 100f) <= AUDIENCE_JUMP_RATE;
        jumpAudience.gameObject.SetActive(isEmotesAudienceJump);
        if ( isEmotesAudienceJump )
        {
            jumpAudience.Play("JumpAudience", 0, 0f);
        }

        foreach (Transform child in transform)
        {
            // The loop stops at the first child without an Animator, so seated members must come
            // before any other children.
            var animator = child.GetComponent<Animator>();
            if (animator == null)
            {
                break;
            }
            animator.Play("Audience", 0, Random.Range(0f, 1f));
        }
    }
}
