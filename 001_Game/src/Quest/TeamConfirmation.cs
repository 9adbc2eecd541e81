/*
 * Shows the team confirmation dialog with the race's stamina cost and refreshes the player's items
 * from the server. SetDialog takes a cost and campaign window copied from a race confirmation,
 * activates the dialog and starts the item request. The optional callback runs once the response
 * is stored. Update redraws the cost every frame using the same campaign rule as the race dialog,
 * and Inactive removes the scene blur and plays the button's exit animation.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Game.Core.Net;

namespace Quest
{
    public class TeamConfirmation : MonoBehaviour
    {
        public class Info
        {
            public int costNumber;
            public bool isCampaign;
            public System.DateTime campaignStartPeriod;
            public System.DateTime campaignEndPeriod;

            /// <summary>
            /// Copies only the cost and the campaign window from the race confirmation data.
            /// </summary>
            public void Setup(Quest.RaceConfirmation.Info raceConfirmationInfo)
            {
                costNumber = raceConfirmationInfo.costNumber;
                isCampaign = raceConfirmationInfo.isCampaign;
                campaignStartPeriod = raceConfirmationInfo.campaignStartPeriod;
                campaignEndPeriod = raceConfirmationInfo.campaignEndPeriod;
            }
        }

        [SerializeField]
        private Text costNumber;

        [SerializeField]
        private QuestCharacterPanel questCharacterPanel;
        
        [SerializeField]
        private ButtonAnimationController button;
        private float inactiveTime;

        private Info info;

        private void OnEnable()
        {
            StartCoroutine(button.Active());
        }

        /// <summary>
        /// The object is activated before StartCoroutine because Unity cannot start a coroutine on
        /// an inactive GameObject; activation also runs OnEnable and its entry animation. info must
        /// be set before the first Update, which reads it.
        /// </summary>
        public void SetDialog(Info info, System.Action onSuccess = null)
        {
            this.info = info;
            if (questCharacterPanel != null)
            {
                questCharacterPanel.SetEndEnterAnimations();
            }
            gameObject.SetActive(true);

            StartCoroutine(RequestMemberItems(onSuccess));
        }

        IEnumerator RequestMemberItems(System.Action onSuccess)
        {
            var con = new MemberItemsConnection();
            con.Connect(true);

            while (!con.isDone)
            {
                yield return null;
            }

            // Success requires both an empty error and HTTP 200. The items are then stored on the
            // player data before the callback runs, so the callback sees the fresh items.
            // Otherwise a generic exception is recorded unless one is pending, and the shared
            // handler runs in every case.
            if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
            {
                var response = con.GetResponse();
                UserData.GetPlayerData().SetItemResponse(response);

                if (onSuccess != null) {
                    onSuccess();
                }
            }
            else if (BaseSystem.GetException() == null)
            {
                var exception = new System.Exception();
                BaseSystem.SetException(exception);
            }

            BaseSystem.HandlingException();
        }

        /// <summary>
        /// Turns off the blur on whichever of the quest scene and the event menu scene exists, then
        /// waits for the length of the button's exit animation.
        /// </summary>
        public IEnumerator Inactive()
        {
            if (QuestScene.GetInstance() != null)
            {
                QuestScene.GetInstance().SetActiveBlur(false);
            }
            if (EventMenuScene.GetInstance() != null)
            {
                EventMenuScene.GetInstance().SetActiveBlur(false);
            }
            inactiveTime = button.GetInactiveTime();
            StartCoroutine(button.Inactive());
            yield return new WaitForSeconds(this.inactiveTime);
        }

        private void SetCampaign(int stamina, bool isCampaign)
        {
            if (isCampaign)
            {
                costNumber.text = "0";
                costNumber.color = Game.Constants.CAMPAIGN_BONUS_COLOR;
            }
            else
            {
                costNumber.text = stamina.ToString();
                costNumber.color = Color.red;
            }
        }

        /// <summary>
        /// Both ends of the campaign window count as inside it, so at those instants the cost shows
        /// as free.
        /// </summary>
        private void Update() {
            if (info.isCampaign) {
                // キャンペーン期間前
                if (ServerDateTime.Now.CompareTo(info.campaignStartPeriod) < 0) {
                    SetCampaign(info.costNumber, false);
                }
                // キャンペーン期間後
                else if (ServerDateTime.Now.CompareTo(info.campaignEndPeriod) > 0) {
                    SetCampaign(info.costNumber, false);
                }
                // キャンペーン期間中
                else {
                    SetCampaign(info.costNumber, true);
                }
            } else {
                SetCampaign(info.costNumber, false);
            }
        }
    }
}
