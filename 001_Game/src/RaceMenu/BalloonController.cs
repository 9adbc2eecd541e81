/*
 * Cycles a set of speech balloons one at a time for as long as the object stays active. Setup
 * switches the whole controller on or off and hides every balloon. ViewRoutine then calls
 * ActiveBalloon over and over; each call shows a single balloon, restarts its clip and reports how
 * long to wait before the next.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RaceMenu
{
    public class BalloonController : MonoBehaviour
    {
        private static readonly string CLIP_NAME = "Balloon";

        [SerializeField] private List<GameObject> balloons;

        // Use this for initialization
        private void Start()
        {
        }

        // Update is called once per frame
        private void Update()
        {
        }

        public void Setup(bool isBalloonActive)
        {
            gameObject.SetActive(isBalloonActive);
            foreach (var balloon in balloons)
            {
                balloon.SetActive(false);
            }
        }

        public IEnumerator ViewRoutine()
        {
            yield return new WaitUntil(delegate () { return gameObject.activeInHierarchy; });
            while (gameObject.activeInHierarchy)
            {
                foreach (var balloon in balloons)
                {
                    // Balloons whose lower-cased name contains "arena" are skipped until the
                    // player's step reaches step_open_arena.
                    if (balloon.name.ToLower().Contains("arena"))
                    {
                        if (UserData.GetPlayerData().step < SettingMaster.Get<int>("step_open_arena"))
                        {
                            continue;
                        }
                    }
                    var time = ActiveBalloon(balloon);
                    // Each balloon stays up for its clip length plus one second, so a 2 s clip
                    // waits 3 s. The outer loop rechecks activeInHierarchy only after a full pass.
                    yield return new WaitForSeconds(time + 1f);
                }
            }
        }

        private float ActiveBalloon(GameObject balloon)
        {
            foreach (var b in balloons)
            {
                b.SetActive(false);
            }
            balloon.SetActive(true);
            var animator = balloon.GetComponent<Animator>();
            if (isActiveAndEnabled)
            {
                animator.Play(CLIP_NAME, 0, 0);
            }
            // Returns 0 when balloon.GetActive() reports false, so the caller then waits only the
            // extra second.
            if (!balloon.GetActive())
            {
                return 0f;
            }
            return animator.GetCurrentAnimatorStateInfo(0).length;
        }
    }
}
