/*
 * Lets the player pick the race item for one team. Open records the team, disables scene changes,
 * puts the farm scene in item mode, and builds one column for each item the player has a record
 * for, sorted by pocket cost. Choosing or removing an item sends a unit change request; on success
 * the player data is updated and Refresh reloads the team. Closing restores farm mode and
 * re-enables scene changes, either after the button's inactive animation or at once through
 * SetClose.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Game.Sound;
using Game.Util;
using Game.Core.Net;
using Base.Ui;
using Farm;
using Tutorial;

namespace Farm
{
	//------------------------------------------------------------
	// アイテム選択画面
	//------------------------------------------------------------
	public class RaceItemWindow : MonoBehaviour,IEscapeHandler
	{
        //------------------------------------------------------------

		[SerializeField] FarmScene farmScene;
        [SerializeField] TeamingPanel teamingPanel;
        [SerializeField] RaceItemColumn columnPrefab;
        [SerializeField] VerticalLayoutGroup layoutGroup;
        [SerializeField] RaceItemIcon itemIcon;
        [SerializeField] Text pocketText;
        [SerializeField] GameObject upArrow;
        [SerializeField] GameObject downArrow;
        [SerializeField] ScrollRect scrollView;
        ButtonAnimationController button;

        /// <summary>
        /// Kept so that Refresh can reload the team after the server updates it.
        /// </summary>
        int teamId;
        TeamData teamData;
        List<RaceItemColumn> columns = new List<RaceItemColumn>();

        /// <summary>
        /// Sum of the team's pocket capacity, computed in Open and used both for the pocket label
        /// and to flag items that don't fit.
        /// </summary>
        int totalPocket;


        //-------------------------------------------------

        void Start()
        { }

        void Update()
        { }

        void OnEnable()
        {
            button = GetComponent<ButtonAnimationController>();
            if (button != null)
            {
                StartCoroutine(button.Active());
            }

            // Arrow visibility is checked a frame later, once the window is active.
            StartCoroutine(CheckScrollPositonRoutine());
        }

        public void SetTopPosition()
        {
            Vector2 pos = scrollView.content.anchoredPosition;
            pos.y = 0;
            scrollView.content.anchoredPosition = pos;
        }

        //------------------------------------------------------------

        public void Open(TeamData teamData)
        {
            // Team and totalPocket must be set before SetRaceItem and SetColumns, which both read
            // them.
            teamId = teamData.id;
            this.teamData = teamData;

            FarmScene.SetEnabledSceneChange(false);

			farmScene.SetActiveBlur(true);
            farmScene.SetTitle(FarmScene.Mode.ITEM);
			farmScene.SetTicker(FarmScene.Mode.ITEM);
			farmScene.SetMode(FarmScene.Mode.ITEM);

            totalPocket = CharacterUtil.GetTotalPocket(teamData);

            SetRaceItem();
            SetColumns();

            gameObject.SetActive(true);

            SetTopPosition();
        }

        void SetRaceItem()
        {
            itemIcon.SetRaceItem(teamData.itemId);
            // Item id 0 means no item and counts as 0 pockets; for example, an item costing 3 in a
            // team with 5 shows 3/5.
            int pocket = teamData.itemId > 0? MasterData.GetInstance().raceItemMaster[teamData.itemId].pocket : 0;
            pocketText.text = pocket + "/" +totalPocket;
        }

        void SetColumns()
        {
            foreach (var child in layoutGroup.GetComponentsInChildren<RaceItemColumn>(true))
            {
                Destroy(child.gameObject);
            }
            columns.Clear();

            foreach (var pair in MasterData.GetInstance().raceItemMaster)
            {
                var m = pair.Value;
                var data = UserData.GetPlayerData().raceItems[m.id];

                if (data == null)
                    continue;

                bool hasCount = data.count > 0;
                // An item is flagged as fitting when its pocket cost is at most the team's total.
                bool hasPocket = m.pocket <= totalPocket;
                bool isSelected = data.master.id == teamData.itemId;
                var column = Utility.CreateGameObject<RaceItemColumn>(columnPrefab.gameObject, layoutGroup.transform);
                column.gameObject.SetActive(true);
                column.Setup(data, hasCount, isSelected, hasPocket);
                columns.Add(column);
            }

            columns.Sort(Compare);

            // Sibling order is rewritten to the sorted order because the layout group places
            // children by sibling index.
            int siblingIndex = 0;
            foreach (var column in columns)
            {
                column.transform.SetSiblingIndex(siblingIndex);
                ++siblingIndex;
            }
        }

        int Compare(RaceItemColumn _a, RaceItemColumn _b)
        {
            var a = _a.GetData().master;
            var b = _b.GetData().master;

            // Ascending pocket cost, with ties broken by id: pocket 2 id 3 comes before pocket 2
            // id 5.
            int ret = a.pocket.CompareTo(b.pocket);
            if (ret == 0)
            {
                ret = a.id.CompareTo(b.id);
            }
            return ret;
        }

        //-------------------------------------
        //  Chenge Event 

		public void OnClickClose()
		{
            // Blur is removed at once; the rest of the close waits for the inactive animation in
            // Close.
            farmScene.SetActiveBlur(false);
			StartCoroutine(Close());
		}

        public void SetClose()
        {
            // Does the same restoration as Close, but without waiting for the inactive animation.
            FarmScene.SetEnabledSceneChange(true);

            gameObject.SetActive(false);
            teamingPanel.SetRaceItemIcon();

            farmScene.SetTitle(FarmScene.Mode.FARM);
            farmScene.SetTicker(FarmScene.Mode.FARM);
            farmScene.SetMode(FarmScene.Mode.FARM);
        }

        public IEnumerator Close()
		{
            FarmScene.SetEnabledSceneChange(true);
			yield return Inactive();

			gameObject.SetActive(false);
            teamingPanel.SetRaceItemIcon();

            farmScene.SetTitle(FarmScene.Mode.FARM);
			farmScene.SetMode(FarmScene.Mode.FARM);
			farmScene.SetTicker(FarmScene.Mode.FARM);
		}

        public bool OnEscape()
        {
            if (!HomeScene.GetInstance().IsActiveAndFront())
            {
                return false; // ホーム画面でなければ無効.
            }

            if (farmScene.isOpen())
                return false;

            OnClickClose();
            return true;
        }

        /// <summary>
        /// 更新
        /// </summary>
        public void Refresh()
        {
            // Team data is fetched again by id rather than reusing the held object, so the item id
            // is current after a change.
            teamData = PlayerData.GetTeamData(teamId);
            foreach(var c in columns){
                c.SetTeamItem(c.GetData().master.id == teamData.itemId);
            }
            SetRaceItem();
            teamingPanel.Refresh();
        }

        public void OnClickItem(int id)
        {
            // Clicking the item that is already equipped sends no request.
            if (id == teamData.itemId)
            {
                return; 
            }
            ChangeItem(id);
        }

        public void OnClickRemove(){
            // Id 0 is sent to clear the team's item, matching the itemId > 0 check in SetRaceItem.
            ChangeItem(0);
        }

		//-------------------------------------

		IEnumerator Inactive()
		{
			// The duration is read before the animation starts, and the window waits that long
			// rather than for the coroutine itself.
			float inactiveTime = button.GetInactiveTime();
			StartCoroutine(button.Inactive());
			yield return new WaitForSeconds(inactiveTime);
		}

        public void OnValueChanged(Vector2 v)
        {
            CheckScrollPositon();
        }

        void CheckScrollPositon()
        {
            bool up = false;
            bool down = false;
            float scrollHeight = ((RectTransform)scrollView.transform).sizeDelta.y;
            RectTransform content = scrollView.content;
            float height = content.sizeDelta.y;
            // Scrolling is enabled only when the content is taller than the viewport. Example:
            // with a 400 viewport and 600 of content, y 5 shows only the down arrow and y 195 only
            // the up arrow, given the 10-unit margin at each end.
            scrollView.vertical = height > scrollHeight;
            if (height > scrollHeight)
            {
                float y = content.anchoredPosition.y;
                up = (y > 10);
                down = (y < height-scrollHeight-10);
            }
            if(upArrow.activeSelf != up)
            {
                upArrow.SetActive(up);
            }

            if(downArrow.activeSelf != down)
            {
                downArrow.SetActive(down);
            }
        }

        IEnumerator CheckScrollPositonRoutine()
        {
            yield return null;
            CheckScrollPositon();
        }

        /// <summary>
        /// アイテムを装備させる
        /// </summary>
        void ChangeItem(int id)
        {
            StartCoroutine(ConnectChangeItem(id.ToString()));
        }

        IEnumerator ConnectChangeItem(string id)
        {
            // Only the team id and the item id, as a string, are passed.
            var con = new Game.Core.Net.UnitChangeConnection(teamData.id, null, null, null, null, id);
            con.Connect(true);
            while (!con.isDone) yield return null;

            // On success the unit response replaces the player's unit data before the window
            // refreshes. On failure a generic exception is recorded unless one is already pending,
            // and HandlingException runs in both cases.
            if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
            {
                UserData.GetPlayerData().SetUnitResponse(con.GetResponse().unit);
                Refresh();
            }
            else if (BaseSystem.GetException() == null)
            {
                BaseSystem.SetException(new Exception());
            }
            BaseSystem.HandlingException();
        }
    }
}
