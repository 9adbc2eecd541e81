/*
 * Wraps a Button with badge and max markers: SetEnabled sets the Button component's interactable
 * flag, and the other methods show, hide or read the badge and max images.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Farm
{
    public class DetailModeButton : MonoBehaviour
    {
        [SerializeField]
        private Image badgeImage;
        [SerializeField]
        private Image maxImage;

        void Start()
        {

        }

        void Update()
        {

        }

        public void SetEnabled(bool b)
        {
            // Needs a Button component on the same GameObject.
            GetComponent<Button>().interactable = b;
        }

        public void SetBadge(bool b)
        {
            badgeImage.gameObject.SetActive(b);
        }

        public bool IsActiveBadge()
        {
            return badgeImage.gameObject.activeSelf;
        }

        public void SetMax(bool b)
        {
            maxImage.gameObject.SetActive(b);
        }
    }
}
