/*
 * Reveals the race point images of a route one at a time and then reports completion.
 * SetReleaseRoute starts the sequence, and Update advances it once per elapsed interval by turning
 * the next point white.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Game;

namespace Quest
{
    public class Route : MonoBehaviour
    {
        [SerializeField]
        private Image[] racePoints;

        [SerializeField]
        private Stage startStage;

        [SerializeField]
        private Stage endStage;

        public Image[] RacePoints
        {
            get
            {
                return racePoints;
            }
        }

        public Stage StartStage
        {
            get
            {
                return startStage;
            }
        }

        public Stage EndStage
        {
            get
            {
                return endStage;
            }
        }

        private int releaseCount = 0;
        private bool isRelease = false;
        private System.Action endAction = null;

        private float startTime = -1f;
        private float waitPointTime = 1f;

        /// <summary>
        /// Restarts from the first point even if a sequence is already running; the new endAction
        /// replaces any earlier one.
        /// </summary>
        public void SetReleaseRoute(float waitPointTime, System.Action endAction)
        {
            this.waitPointTime = waitPointTime;
            this.endAction = endAction;

            releaseCount = 0;
            startTime = Time.time;
            isRelease = true;
        }

        /// <summary>
        /// Example with three points and a wait of 1: the points turn white at about 1, 2 and 3
        /// seconds, and endAction runs at about 4. With no points, endAction runs after one wait.
        /// Because the check runs per frame, each step takes at least waitPointTime.
        /// </summary>
        void Update()
        {
            if (isRelease && Time.time - startTime >= waitPointTime)
            {
                releaseCount++;

                if (releaseCount > racePoints.Length)
                {
                    isRelease = false;
                    if (endAction != null)
                    {
                        endAction();
                    }
                }
                else {
                    racePoints[releaseCount - 1].color = Color.white;
                    startTime = Time.time;
                }
            }
        }
    }
}
