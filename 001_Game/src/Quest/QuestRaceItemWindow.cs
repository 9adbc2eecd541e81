/*
 * Lets the player choose a race item for a team. Open records the team, computes its total pocket
 * capacity, shows the current item with used and total pocket, and rebuilds one column per owned
 * item sorted by pocket then id. Choosing or removing an item sends a unit-change request carrying
 * only the item id, and on success Refresh re-reads the team and updates markers, pocket text and
 * the teaming panel. Escape closes the window only when the host scene is in front and no
 * run-check dialog is open; closing plays the button's inactive animation first.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Base.Ui;

using Common.Ui;

using Farm;

using Game.Core;
using Game.Core.Data;
using Game.Util;
using Game.Core.Net;
using UnityEngine;
using UnityEngine.UI;
using Arena;

namespace Quest
{
	/// <summary>
	/// イベント用レースアイテム選択ウィンドウ
	/// </summary>
	public class QuestRaceItemWindow : MonoBehaviour, IEscapeHandler
	{
		[SerializeField]
		private QuestTeamingPanel teamingPanel;

		[SerializeField]
		private QuestRaceItemColumn columnPrefab;


		/// <summary>
		/// カラム配置Transform
		/// </summary>
		[SerializeField]
		private VerticalLayoutGroup layoutGroup;

		/// <summary>
		/// アイテムアイコン
		/// </summary>
		[SerializeField]
		private RaceItemIcon itemIcon;

		/// <summary>
		/// ポケット容量
		/// </summary>
		[SerializeField]
		private Text pocketText;

		[SerializeField]
		private ButtonAnimationController button;

		[SerializeField]
		private ItemCount itemCount;

		[SerializeField]
		private GameObject upArrow = null;

		[SerializeField]
		private GameObject downArrow = null;

		[SerializeField]
		private ScrollRect scrollView;

		/// <summary>
		/// Kept so Refresh can re-read the team after the server has changed it.
		/// </summary>
		private int teamId;
		private TeamData teamData;
		private int totalPocket;
		
		private List<QuestRaceItemColumn> columns = new List<QuestRaceItemColumn>();

		// Use this for initialization
		private void Start()
		{
			
		}

		// Update is called once per frame
		private void Update()
		{
		}

		/// <summary>
		/// The scroll check waits one frame, so it runs after freshly created columns have been
		/// laid out.
		/// </summary>
		private void OnEnable()
		{
			StartCoroutine(button.Active());
			StartCoroutine(CheckScrollPositonRoutine());
		}

		public void  SetTopPosition()
		{
			Vector2 pos = scrollView.content.anchoredPosition;
			pos.y = 0;
			scrollView.content.anchoredPosition = pos;
		}
		

		/// <summary>
		/// 開く
		/// </summary>
		/// <param name="teamData"></param>
		public void Open(TeamData teamData)
		{
			teamId = teamData.id;
			this.teamData = teamData;

			QuestFarmScene.SetEnabledSceneChange(false);

			totalPocket = CharacterUtil.GetTotalPocket(teamData);
			SetRaceItem();
			SetColumns();
			this.gameObject.SetActive(true);

			SetTopPosition();
		}

		private void SetRaceItem()
		{
			itemIcon.SetRaceItem(teamData.itemId);
			// Used pocket is the set item's pocket, or 0 when itemId is 0. For example, a pocket-2
			// item with a total of 5 shows "2/5".
			int pocket = teamData.itemId > 0 ? MasterData.GetInstance().raceItemMaster[teamData.itemId].pocket : 0;
			pocketText.text = (pocket).ToString() + "/" + totalPocket;
		}

		/// <summary>
		/// カラム設定
		/// </summary>
		private void SetColumns()
		{
			// Removes any existing columns of either type before rebuilding; the columns list is
			// cleared so it holds only the new ones.
			foreach (var populatedColumn in layoutGroup.GetComponentsInChildren<RaceItemColumn>())
			{
				Destroy((populatedColumn).gameObject);
			}

			foreach (var populatedColumn in layoutGroup.GetComponentsInChildren<QuestRaceItemColumn>())
			{
				Destroy((populatedColumn).gameObject);
			}

			columns.Clear();
			foreach (KeyValuePair<int, RaceItemMaster> pair in MasterData.GetInstance().raceItemMaster)
			{
				var master = pair.Value;

				// Master items whose player entry comes back null are skipped, so only items the
				// player has an entry for appear.
				var data = UserData.GetPlayerData().raceItems[master.id];
				if (data == null)
				{
					continue;
				}

				bool isEnabled = data.count > 0;
				bool isPocket = master.pocket <= totalPocket;
				bool isSet = data.master.id == teamData.itemId;
				QuestRaceItemColumn raceItemColumn = Utility.CreateGameObject<QuestRaceItemColumn>(columnPrefab.gameObject, layoutGroup.transform);
				raceItemColumn.gameObject.SetActive(true);
				raceItemColumn.Setup(data, isEnabled, isSet, isPocket);
				columns.Add(raceItemColumn);
			}
			// Sorting alone does not move the objects, so sibling indices are set to make the
			// layout group display that order.
			columns.Sort(Compare);

			int sibling = 0;
			foreach (QuestRaceItemColumn column in columns)
			{
				column.transform.SetSiblingIndex(sibling);
				sibling++;
			}
		}

		/// <summary>
		/// Pocket ascending, then id. For example, (pocket 1, id 5), (pocket 1, id 3) and (pocket
		/// 2, id 1) end up ordered id 3, id 5, id 1.
		/// </summary>
		private int Compare(QuestRaceItemColumn a, QuestRaceItemColumn b)
		{
			var am = a.GetData().master;
			var bm = b.GetData().master;
			int result = am.pocket.CompareTo(bm.pocket);
			if (result == 0)
			{
				result = am.id.CompareTo(bm.id);
			}
			return result;
		}

		#region IEscapeHandler 実装

		/// <summary>
		/// The first existing instance among friend race, quest and event scenes decides on its
		/// own, in that order. The arena scene is asked only when none of the three exists.
		/// </summary>
		public bool isOnActivate()
		{
			FriendRaceMenu.FriendRaceMenu frm = FriendRaceMenu.FriendRaceMenu.GetInstance();
			QuestScene qm = QuestScene.GetInstance();
			EventMenuScene em = EventMenuScene.GetInstance();
			if (frm != null)
			{
				return frm.IsActiveAndFront();
			}
			else if (qm != null)
			{
				return qm.IsActiveAndFront();
			}
			else if (em != null)
			{
				return em.IsActiveAndFront();
			}
			else if (ArenaScene.GetInstance().IsActiveAndFront())
			{
				return true;
			}
			return false;
		}

		public void OnClickClose()
		{
			StartCoroutine(Close());
		}

		public bool OnEscape()
		{
			if (!isOnActivate())
			{
				return false;
			}

			// A run-check dialog open on the parent takes the escape instead, so this window stays
			// open.
			RaceRunCheck rrc = this.transform.parent.gameObject.GetComponent<RaceRunCheck>();
			if (rrc != null && rrc.isOpenDialog())
			{
				return false;
			}

			OnClickClose();
			return true;
		}

		public IEnumerator Close()
		{
			// Waits for the button's inactive animation before hiding.
			yield return Inactive();

			this.gameObject.SetActive(false);

			QuestFarmScene.SetEnabledSceneChange(true);
			teamingPanel.SetRaceItemIcon(true);
		}
		#endregion

		public void Refresh()
		{
			teamData = PlayerData.GetTeamData(teamId);
			foreach (var column in columns)
			{
				column.SetTeamItem(column.GetData().master.id == teamData.itemId);
			}
			SetRaceItem();
			teamingPanel.Refresh();
		}

		/// <summary>
		/// アイテムを選択
		/// </summary>
		/// <param name="id"></param>
		public void OnClickItem(int id)
		{
			// Choosing the item already set sends no request.
			if (id == teamData.itemId)
			{
				return;
			}

			ChangeItem(id);
		}

		public void OnClickRemove()
		{
			// Item id 0 is sent to remove the team's item.
			ChangeItem(0);
		}

		private IEnumerator Inactive()
		{
			// The duration is read before the animation starts, so the wait matches its full
			// length.
			float inactiveTime = button.GetInactiveTime();

			StartCoroutine(button.Inactive());
			yield return new WaitForSeconds(inactiveTime);
		}

		public void OnValueChanged(Vector2 v)
		{
			CheckScrollPositon();
		}

		private void CheckScrollPositon()
		{
			if (scrollView == null)
			{
				return;
			}

			bool upVisible = false;
			bool downVisible = false;

			float viewHeight = scrollView.transform.GetComponent<RectTransform>().sizeDelta.y;
			RectTransform scrollContent = scrollView.content;
			float contentHeight = scrollContent.sizeDelta.y;

			// Vertical scrolling is enabled only when the content is taller than the view;
			// otherwise both arrows stay hidden.
			scrollView.vertical = contentHeight > viewHeight;

			if( contentHeight > viewHeight)
			{
				float currentY = scrollContent.anchoredPosition.y;
				// For example, with a view of 400 and content of 600, the up arrow shows above y
				// 10 and the down arrow below y 190.
				upVisible = currentY > 10;
				downVisible = currentY < contentHeight - viewHeight - 10;	// 10の余剰を与えて、スクロールが半端な位置で止まる時に両方の矢印が出るようにしています。
			}

			if (upArrow != null)
			{
				if (upArrow.activeSelf != upVisible)
				{
					upArrow.SetActive(upVisible);
				}
			}

			if (downArrow != null)
			{
				if (downArrow.activeSelf != downVisible)
				{
					downArrow.SetActive(downVisible);
				}
			}
		}

		private IEnumerator CheckScrollPositonRoutine()
		{
			yield return null;

			CheckScrollPositon();
		}

		private void ChangeItem(int id)
		{
			StartCoroutine(ConnectChangeItem(id.ToString()));
		}

		private IEnumerator ConnectChangeItem(string id)
		{
			// All character and leader fields are null, so only the item id is sent.
			var connection = new UnitChangeConnection(teamData.id, null, null, null, null, id);
			connection.Connect(true);
			while (!connection.isDone)
			{
				yield return null;
			}

			if (string.IsNullOrEmpty(connection.error) && connection.responseCode == HttpStatus.OK)
			{
				// アイテム入れ替え成功
				UserData.GetPlayerData().SetUnitResponse(connection.GetResponse().unit);
				Refresh();
			}
			else
			{
				if (BaseSystem.GetException() == null)
				{
					BaseSystem.SetException(new System.Exception());
				}
			}

			// Runs on both success and failure, after a generic exception has been recorded on
			// failure if none was pending.
			BaseSystem.HandlingException();
		}
	}
}
