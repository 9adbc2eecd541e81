/*
 * Drives a title bar Animator. Enabling plays the normal or stay state, and the in and out
 * animations restart from the beginning but are ignored while the object is inactive.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class TitleBarAnimationController : MonoBehaviour
{
    [SerializeField]
    private bool enabledTransitionAnimation = false;
    [SerializeField]
    private Animator animator;

    void OnEnable()
    {
        animator.Play(enabledTransitionAnimation ? "TitleBar_normal" : "TitleBar_stay", 0);
    }

    public void SetTitleAnimState(bool isPlay)
    {
        if (!isActiveAndEnabled) return;
        // Speed 0 holds the in animation at its first frame.
        animator.speed = isPlay ? 1f : 0f;
        animator.Play("TitleBar_in",0,0);
    }

    public void Inactive()
    {
        if (! isActiveAndEnabled) return;       
        animator.Play("TitleBar_out", 0, 0);
    }
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
