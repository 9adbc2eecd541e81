/*
 * Rotates through a set of tips, showing one at a time, every six seconds or on click. ChangeTips
 * shows the tip at tipsIndex, advances the index with wrap-around and restarts the timer. As a
 * result, a click also postpones the next automatic change.
 */
using UnityEngine;

namespace Loading
{
    public class TipsWindow : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] tipsObjects;

        private int tipsIndex;

        private float lastChange;

        private static readonly float CHANGE_TIME = 6;

        void Start()
        {
            ChangeTips();
        }

        void Update()
        {
            UpdateTips();
        }

        public void OnClick()
        {
            ChangeTips();
        }

        void ChangeTips()
        {
            // An empty tips array shows nothing, and the timer is not restarted.
            if (tipsObjects.Length == 0)
            {
                return;
            }

            for (int i = 0; i < tipsObjects.Length; ++i)
            {
                tipsObjects[i].SetActive(i == tipsIndex);
            }

            this.tipsIndex += 1;

            if (this.tipsIndex >= tipsObjects.Length)
            {
                this.tipsIndex = 0;
            }

            // The timer is measured in time since the level loaded, and Update compares it against
            // CHANGE_TIME.
            this.lastChange = Time.timeSinceLevelLoad;
        }

        void UpdateTips()
        {
            float timeSinceLevelLoad = Time.timeSinceLevelLoad;
            float passageOfTime = timeSinceLevelLoad - lastChange;

            if (passageOfTime > CHANGE_TIME)
            {
                ChangeTips();
            }
        }
    }
}
