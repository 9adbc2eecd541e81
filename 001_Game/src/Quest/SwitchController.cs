/*
 * Switches between two scene objects: after each call, either the on object is shown and the off
 * object hidden, or the reverse.
 */
using UnityEngine;

namespace Quest
{
    public class SwitchController : MonoBehaviour
    {
        [SerializeField]
        private GameObject on;

        [SerializeField]
        private GameObject off;

        public void SetOn()
        {
            this.on.SetActive(true);
            this.off.SetActive(false);
        }

        public void SetOff()
        {
            this.on.SetActive(false);
            this.off.SetActive(true);
        }
    }
}
