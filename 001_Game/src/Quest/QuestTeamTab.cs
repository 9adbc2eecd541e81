/*
 * Lets the player page left and right between teams and makes the chosen team current on the
 * server. A team's list position is its selectTeamId minus one, so ids are expected to run 1, 2, 3
 * in list order. Arrow clicks update the label and arrows at once, then a coroutine sends the
 * change and, only on success, stores the new id, fires onChange, reloads the leader character and
 * refreshes the item count.
 */
using Arena;
using Base.Util;
using Game.Core.Net;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
namespace Quest
{
	public class QuestTeamTab : MonoBehaviour
	{

		[SerializeField]
		private GameObject rightArrow;

		[SerializeField]
		private GameObject leftArrow;

		[SerializeField]
		private string[] teamNames;

		[SerializeField]
		private Text teamText;

		[SerializeField]
		private QuestController questController;

		[SerializeField]
		private ItemCount itemCount;

		public UnityEvent onChange;

		private PlayerData playerData;

		public void Setup()
		{
			this.playerData = UserData.GetPlayerData();
			this.SetArrow(this.playerData.selectTeamId - 1);
			// Clears earlier listeners; callers must add theirs after Setup, as
			// QuestTeamingPanel.Setup does.
			this.onChange.RemoveAllListeners();
		}

		public void OnClickRight()
		{
			int index = this.playerData.selectTeamId - 1;
			if (index >= this.playerData.team.Count - 1)
			{
				return;
			}
			index++;
			this.SetArrow(index);
			this.ConnectChangeTeam(this.playerData.team[index].id);
		}

		public void OnClickLeft()
		{
			int index = this.playerData.selectTeamId - 1;
			if (index <= 0)
			{
				return;
			}
			index--;
			this.SetArrow(index);
			this.ConnectChangeTeam(this.playerData.team[index].id);
		}

		protected void SetArrow(int index)
		{
			bool isLeftActive = true;
			bool isRightActive = true;
			if (index == 0)
			{
				isLeftActive = false;
			}
			// Example with three teams: index 2 equals Count - 1, so only the left arrow shows;
			// with one team both arrows are hidden.
			if (index == this.playerData.team.Count - 1)
			{
				isRightActive = false;
			}
			this.teamText.text = this.teamNames[index];
			this.leftArrow.SetActive(isLeftActive);
			this.rightArrow.SetActive(isRightActive);
		}

		protected void ConnectChangeTeam(int no)
		{
			base.StartCoroutine(this.ChangeCurrentUnit(no));
		}

		protected IEnumerator ChangeCurrentUnit(int no)
		{
			UnitChangeCurrentConnection con = new UnitChangeCurrentConnection(no);
			con.Connect(isLoading: true);
			while (!con.isDone)
			{
				yield return null;
			}
			if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
			{
				this.playerData.selectTeamId = no;
				if (this.onChange != null)
				{
					this.onChange.Invoke();
				}
				if (this.questController != null)
				{
					StartCoroutine(this.questController.StartLoadCharacter(StringUtil.ToInt(con.GetResponse().member.leader_character_master_id)));
				}
				if (this.itemCount != null)
				{
					this.itemCount.SetItemCount();
				}
			}
			else
			{
				// On any failure a generic exception is recorded unless one is already pending,
				// and HandlingException runs on both paths.
				if (BaseSystem.GetException() == null)
				{
					BaseSystem.SetException(new Exception());
				}
			}
			BaseSystem.HandlingException();
		}
	}
}
