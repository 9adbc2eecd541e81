/*
 * Gates the start of a race on team level and stamina. Run records the success callback and the
 * cost. It then either warns that the team is at max level, whose confirm handler resumes with the
 * stored cost, or goes straight to CheckActivity. With enough stamina, UseActivity spends it and
 * calls the success callback; otherwise a recovery dialog offers a diamond-paid refill.
 * RequestRecoveryActivity sends that refill to the server and, on success, also ends in
 * UseActivity. The remaining methods open, close or report on the panels this component owns.
 */
using UnityEngine;
using System.Collections;
using Game.Core.Net;

namespace Quest
{
    public class RaceRunCheck : MonoBehaviour
    {
        [SerializeField]
        private GameObject endPeriod;
        [SerializeField]
        private GameObject itemTimeout;
        [SerializeField]
        private GameObject impossibleStart;
        [SerializeField]
        private GameObject selfStandingIncomplete;
        [SerializeField]
        private GameObject expLevelMax;
        [SerializeField]
        private GameObject activityRecovery;
        [SerializeField]
        private GameObject recoveryNotDialog;
        [SerializeField]
        private GameObject lackDiamonds;
        [SerializeField]
        private GameObject raceItemWindow;
        [SerializeField]
        private GameObject raceItemTitle;
        [SerializeField]
        private ChangeItemValue changeItemValue;
        [SerializeField]
        private UnityEngine.UI.Text useDiamond;
        [SerializeField]
        private RaceConfirmation raceConfirmation;

        /// <summary>
        /// Set by Run and invoked by UseActivity once stamina has been spent.
        /// </summary>
        private System.Action onSuccess;
        /// <summary>
        /// Keeps the cost across the max-level dialog, so OnClickExpLevelMaxYes checks the same
        /// amount that Run was given.
        /// </summary>
        private int runCost = 1;
        private static System.Action<int> ars;
        
        public void Run(System.Action onSuccess, int cost = 1)
        {
            this.onSuccess = onSuccess;
            this.runCost = cost;
            // The diamond price label is refreshed on every Run, so it follows the current setting
            // value.
            int stamina_heal_use_diamond = SettingMaster.Get<int>("stamina_heal_use_diamond");
			useDiamond.text = "消費ぴよダイヤ:      " + stamina_heal_use_diamond;
            
            if (PlayerData.CheckSelectTeamLvMax())
            {
                Game.Sound.SoundPlayer.PlaySe( SoundConstants.SE_HOME_ALERT01 );
                expLevelMax.SetActive(true);
            }
            else
            {
                CheckActivity(cost);
            }
        }

        public void CheckActivity(int cost = 1)
        {
            // The check is inclusive, so activity equal to the cost is enough.
            if ((UserData.GetPlayerData()).activity >= cost)
            {
                UseActivity();
            }
            else
            {
                // The activity button is highlighted while the dialog is open and unhighlighted on
                // any answer; only answer 1 goes on to the refill.
                CommonMenuScene.SetFocusActivityButton(true);
                activityRecovery.SetActive(true);
                activityRecovery.GetComponent<YesNoDialog>().Open(delegate(int o)
                {
                        CommonMenuScene.SetFocusActivityButton(false);
                    if (o == 1)
                    {
                        OnClickActivityRecoveryYes();
                    }
                });
            }
        }

        public void openEndPeriod()
        {
            endPeriod.SetActive(true);
        }

        public void openIitemTimeout()
        {
            itemTimeout.SetActive(true);
        }

        /// <summary>
        /// Hides endPeriod, itemTimeout, selfStandingIncomplete, the item window and its optional
        /// title, and both recovery dialogs, and resets the item-change window. impossibleStart,
        /// expLevelMax and lackDiamonds are left as they are.
        /// </summary>
        public void Reset()
        {
            endPeriod.SetActive(false);
            itemTimeout.SetActive(false);
            selfStandingIncomplete.SetActive(false);
            raceItemWindow.SetActive(false);
            if (raceItemTitle != null)
            {
                raceItemTitle.SetActive(false);
            }
            changeItemValue.Reset();
            activityRecovery.SetActive(false);
            recoveryNotDialog.SetActive(false);
        }

        public void UseActivity()
        {
            (UserData.GetPlayerData()).activity--;
            if (onSuccess != null)
            {
                onSuccess();
            }
        }

        public void OnClickExpLevelMaxYes()
        {
            CheckActivity(runCost);
        }

        public void OnClickActivityRecoveryYes()
        {
            PlayerData playerData = UserData.GetPlayerData();
            // A refill is requested only when the player holds at least one diamond. The server's
            // reply is still checked for "shortage diamond" in RequestRecoveryActivity.
            if (playerData.diamond > 0)
            {
                StartCoroutine(RequestRecoveryActivity());
            }
            else
            {
                OpenLackDiamonds();
            }
        }

        /// <summary>
        /// Polls the connection once per frame until it finishes, then branches on the error text.
        /// </summary>
        IEnumerator RequestRecoveryActivity()
        {
            MemberAddStaminaConnection con = new MemberAddStaminaConnection();
            con.Connect(true);

            while (!con.isDone)
            {
                yield return null;
            }

            // After the "max stamina" message closes, whichever of the quest scene and the event
            // menu scene exists is told to cancel.
            if (con.error == "max stamina")
            {
                recoveryNotDialog.GetComponent<MessageBox>().Open(delegate(int number)
                {
                    QuestScene questScene = QuestScene.GetInstance();
                    if (questScene != null)
                    {
                        questScene.OnClickCancle();
                    }
                    EventMenuScene eventMenuScene = EventMenuScene.GetInstance();
                    if (eventMenuScene != null)
                    {
                        eventMenuScene.OnClickCancle();
                    }
                });
            }
            else if (string.IsNullOrEmpty(con.error))
            {
                CommonMenuScene.UpdateHeader();
                UseActivity();
            }
            else if (con.error == "shortage diamond")
            {
                OpenLackDiamonds();
            }
            else if (BaseSystem.GetException() == null)
            {
                var exception = new System.Exception();
                BaseSystem.SetException(exception);
            }

            // Runs on every branch, so the shared exception handling sees whatever the connection
            // or this method recorded.
            BaseSystem.HandlingException();
        }

        public void OnClickMerchandiseItem()
        {
            changeItemValue.Open();
        }

        /// <summary>
        /// Checks the friend race menu first, then the quest scene, then the event menu; the first
        /// one that exists decides the result. Returns false when none of them exists.
        /// </summary>
        public bool isOnActivate(){

            var friendRaceMenu = FriendRaceMenu.FriendRaceMenu.GetInstance();
            var questScene = QuestScene.GetInstance();
            var eventMenuScene = EventMenuScene.GetInstance();

            if(friendRaceMenu != null){
				return friendRaceMenu.IsActiveAndFront();
            }
			if (questScene != null)
			{
                return questScene.IsActiveAndFront();
			}
			if (eventMenuScene != null)
			{
                return eventMenuScene.IsActiveAndFront();
			}

            return false;
        }

        /// <summary>
        /// GetComponentsInChildren skips inactive objects by default, so this is true only while at
        /// least one MessageBox under this object is active.
        /// </summary>
        public bool isOpenDialog(){
            var res = GetComponentsInChildren<MessageBox>();
            return res.Length > 0;
        }

        public bool isOpenWindow(){
            return changeItemValue.gameObject.GetActive() || raceItemWindow.GetActive();
        }

        /// <summary>
        /// Highlights the diamond button while the shortage message is open and removes the
        /// highlight on any answer.
        /// </summary>
        private void OpenLackDiamonds(){
                    CommonMenuScene.SetFocusDiamondButton(true);
                    lackDiamonds.GetComponent<MessageBox>().Open(delegate(int o)
                    {
                        CommonMenuScene.SetFocusDiamondButton(false);
                    });
        }
    }
}
