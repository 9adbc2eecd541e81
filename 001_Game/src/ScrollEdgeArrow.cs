/*
 * Each frame, shows an arrow image only while the scroll content's rounded anchored position lies
 * strictly inside four configurable limits. The defaults are plus or minus float max, so a side
 * left unconfigured never hides the arrow.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollEdgeArrow : MonoBehaviour
{
    [SerializeField]
    private Transform scrollTransform;
    [SerializeField]
    private Image arrowImage;

    /// <summary>
    /// The arrow hides when rounded y is at or below limitup, or at or above limitDown; limitleft
    /// and limitRight work the same way for x.
    /// </summary>
    public float limitup = -System.Single.MaxValue;
    public float limitDown = System.Single.MaxValue;
    public float limitleft = -System.Single.MaxValue;
    public float limitRight = System.Single.MaxValue;

    private void OnEnable()
    {
        // ONENABLE直後はまだ０を返してくるので閉じるタイミングで取り出している。それまでは非表示とする
        this.arrowImage.enabled = false;
    }

    private void Update()
    {
        // Unity's null check, which also treats a destroyed transform as missing; the arrow keeps
        // its last state.
        if (!this.scrollTransform)
        {
            return;
        }

        float y = scrollTransform.GetComponent<RectTransform>().anchoredPosition.y;
        float x = scrollTransform.GetComponent<RectTransform>().anchoredPosition.x;

        bool IsActive = true;

        // The four lines combine to an AND: each can only switch IsActive to false. For example, y
        // = -0.4 rounds to 0, so with limitup = 0 the arrow hides.
        IsActive = (Mathf.Round(y) <= limitup) ? false : IsActive && true;
        IsActive = (Mathf.Round(y) >= limitDown) ? false : IsActive && true;
        IsActive = (Mathf.Round(x) <= limitleft) ? false : IsActive && true;
        IsActive = (Mathf.Round(x) >= limitRight) ? false : IsActive && true;

        this.arrowImage.enabled = IsActive;
    }
}
