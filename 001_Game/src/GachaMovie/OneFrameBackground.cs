/*
 * Hides its own GameObject in the first Update after each enable, so it shows for about one frame
 * per activation.
 */
using UnityEngine;

namespace GachaMovie
{
    public class OneFrameBackground : MonoBehaviour
    {
        void OnEnable()
        {
            isDisplayState = true;
        }

        private bool isDisplayState;

        void Update()
        {
            if (isDisplayState)
            {
                gameObject.SetActive(false);
                isDisplayState = false;
            }
        }
    }
}
