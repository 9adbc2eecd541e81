/*
 * Shows and edits the selected team: member slots, per-member status, race item and pocket count,
 * and leader skill text. Setup fills every part from PlayerData.GetSelectTeamData. Refresh redoes
 * everything after the team's data changes elsewhere. Leader changes and slot swaps are sent to
 * the server in coroutines. Only after a success reply does the local teamData change, and the
 * view and FarmScene follow. While a character is being moved, Shake disables the swap, item and
 * tab buttons, and StopShake turns them back on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Game.Core.Net;
using Game.Sound;
using Game.Util;

namespace Farm
{
	public class TeamingPanel : MonoBehaviour {
		[SerializeField]
		private FarmScene farmScene;
		[SerializeField]
		private TeamSetting teamSetting;
		[SerializeField]
		private TeamTab teamTab;
		[SerializeField]
		private List<TeamCharacter> teamCharacters;
		[SerializeField]
		private List<CharacterStatus> statuses;
		[SerializeField]
		private RaceItemWindow raceItemWindow;
		[SerializeField]
		private RaceItemIcon itemIcon;
		[SerializeField]
		private Text pocketText;
		[SerializeField]
		private Text leaderSkillName;
		[SerializeField]
		private Text leaderSkillText;
		[SerializeField]
		private TextScroller leaderSkillScroller;
		[SerializeField]
		private Button swapButton1;
		[SerializeField]
		private Button swapButton2;
		[SerializeField]
		private Button itemButton;
		
		public CustomEvent<int> onClick = new CustomEvent<int>();

		private TeamData teamData;
		
		void Start() 
		{
		}
		
		void Update () 
		{
		}

		public void Setup()
		{
			// teamTab.Setup removes every onChange listener, so teamSetting.Refresh has to be
			// added after it, or it would be wiped.
			teamTab.Setup();
			teamTab.onChange.AddListener(teamSetting.Refresh);
			teamData = PlayerData.GetSelectTeamData();
			SetTeamData(teamData);
			SetTeamPower();
			SetRaceItemIcon();
			SetLeaderSkill();
			raceItemWindow.gameObject.SetActive(false);
			SetActiveButtons(true);
		}
		
		private void SetTeamData(TeamData teamData)
		{
			// Each slot gets the team id and its position, plus FarmScene's tap and long-press
			// handlers.
			for (int i = 0; i < teamCharacters.Count; i++) {
				TeamCharacter character = teamCharacters[i];
				character.Setup(teamData.id, i, farmScene.OnClickTeamCharacter, farmScene.OnLongPressTeamCharacter);
			}
		}

		private void SetTeamPower()
		{
			// Reads teamData.characterList[i] for every status view, so the team needs at least as
			// many members as there are status views.
			for (int i = 0; i < statuses.Count; i++) {
				statuses[i].Setup(teamData.characterList[i]);
			}
		}

		public void SetRaceItemIcon()
		{
			itemIcon.SetRaceItem(teamData.itemId);
			// An itemId of 0 or below means no item and counts as 0 pocket. For example, an item
			// with pocket 2 on a team whose total is 6 shows "2/6".
			int pocket = teamData.itemId > 0 ? MasterData.GetInstance().raceItemMaster[teamData.itemId].pocket : 0;
			pocketText.text = pocket + "/" + CharacterUtil.GetTotalPocket(teamData);
		}

		private void SetLeaderSkill()
		{
			CharacterData leader = teamData.characterList[teamData.leaderIndex];
			CharacterMaster m = CharacterMaster.Get(leader.master.id);
			leaderSkillName.text = m.leaderSkill.name;
			// Removes line breaks and braces so the skill reads as one line. Reset then restarts
			// scrolling for the new width.
			leaderSkillText.text = m.leaderSkill.content.Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("{","").Replace("}","");
			leaderSkillScroller.Reset();
		}

		public void SetTeamCharacters()
		{
			// Reloads the selected team and pushes each member to FarmScene by position before
			// refreshing the slots.
			teamData = PlayerData.GetSelectTeamData();
			for(int i = 0; i < teamData.characterList.Count; i++) {
				farmScene.SetTeamCharacter(i, teamData.characterList[i]);
			}
			SetTeamData(teamData);
		}

		public void SetTeam()
		{
			teamData = PlayerData.GetSelectTeamData();
			SetTeamData(teamData);
		}

		/// <summary>
		/// A lighter refresh than Refresh: it updates only the slots and the item display.
		/// </summary>
		public void RefreshList()
		{
			SetTeam();
			SetRaceItemIcon();
		}

		public void Refresh()
		{
			SetTeamCharacters();
			SetRaceItemIcon();
			RefreshLeader();
			SetTeamPower();
			SetLeaderSkill();
		}

		/// <summary>
		/// Every slot except the one holding the given character shakes, and the panel's buttons
		/// are disabled until StopShake.
		/// </summary>
		public void Shake(CharacterData data)
		{
			foreach(TeamCharacter teamCharacter in teamCharacters){
				if (teamCharacter.characterData.id != data.id){
					teamCharacter.Shake(true);
				}
			}
			SetActiveButtons(false);
		}

		public void StopShake()
		{
			foreach (TeamCharacter teamCharacter in teamCharacters){
				teamCharacter.Shake(false);
			}
			SetActiveButtons(true);
		}

		public void OnClickLeader(int index)
		{
			if (farmScene.IsSelectingCharacter()){
				return;
			}
			
			SoundPlayer.PlaySe(SoundConstants.SE_BUTTON, false);
			ChangeLeader(index);
		}

		public void OnClickSwap(int index)
		{
			if (farmScene.IsSelectingCharacter()){
				return;
			}
			
			Swap(index);
		}

		public void OnClickChangeItem()
		{
			if (farmScene.IsSelectingCharacter()){
				return;
			}
			
			raceItemWindow.Open(teamData);
		}
		
		/// <summary>
		/// Requires a LayoutElement on this object and returns its preferred height, not its
		/// current height.
		/// </summary>
		public float GetHeight()
		{
			float height = GetComponent<LayoutElement>().preferredHeight;
			return height;
		}

		private void RefreshLeader()
		{
			for(int i = 0; i < teamCharacters.Count; i++) {
				teamCharacters[i].SetLeader(i == teamData.leaderIndex);
			}
			SetTeamPower();
		}

		/// <summary>
		/// Steps through team order with wraparound. Adding Count keeps the value non-negative for
		/// steps down to -Count. For example, with 3 members, order 0 and step -1, the result is (3
		/// - 1) % 3 = 2.
		/// </summary>
		public static FarmScene.SelectCharacterInfo GetNextCharacter(FarmScene.SelectCharacterInfo selectData, int addIndex)
		{
			List<CharacterData> characterList = selectData.teamData.characterList;
			int next = (characterList.Count + (selectData.teamOrder + addIndex)) % characterList.Count;
			return new FarmScene.SelectCharacterInfo(selectData.teamData, next);
		}

		private void SetActiveButtons(bool b)
		{
			swapButton1.interactable = b;
			swapButton2.interactable = b;
			itemButton.interactable = b;
			teamTab.SetActiveButtons(b);
		}

		private void ChangeLeader(int index)
		{
			StartCoroutine(ConnectChangeLeader(index));
		}
		
		private IEnumerator ConnectChangeLeader(int index)
		{
			// Only the leader argument is filled; the null arguments leave the member order
			// unchanged in the request.
			var leader_character_id = teamData.characterList[index].id.ToString();
			UnitChangeConnection con = new UnitChangeConnection(
				teamData.id,
				null,
				null,
				null,
				leader_character_id, null);
			con.Connect();
			
			while (!con.isDone) {
				yield return null;
			}
			if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK) {
				UnitChangeResponse res = con.GetResponse();
				PlayerData player = UserData.GetPlayerData();
				// The server's unit data is applied to the player first. leaderIndex is then set
				// locally, because this panel holds its own teamData reference.
				player.SetUnitResponse(res.unit);
				teamData.leaderIndex = index;
				RefreshLeader();
				teamSetting.Refresh();
				
				// Lets the farm scenario know a unit change finished, but only on success.
				farmScene.FarmScenario.CompleteUnitChange();
			}
			else if (BaseSystem.GetException() == null) {
				BaseSystem.SetException(new System.Exception());
			}
			BaseSystem.HandlingException();
		}
		
		private void Swap(int index)
		{
			StartCoroutine(ConnectSwap(index));
		}
		
		/// <summary>
		/// Swaps slot index with slot index+1, so index must be 0 or 1. The request names only the
		/// new occupant of each slot that changes. For index 0 it sends the old slot 1 member as
		/// first and the old slot 0 member as second. For index 1 it sends the old slot 2 member as
		/// second and the old slot 1 member as third.
		/// </summary>
		private IEnumerator ConnectSwap(int index)
		{
			var character1 = index == 0 ? teamData.characterList[1].id.ToString() : null;
			var character2 = teamData.characterList[index == 0 ? 0 : 2].id.ToString();
			var character3 = index == 1 ? teamData.characterList[1].id.ToString() : null;
			UnitChangeConnection con = new UnitChangeConnection(
				teamData.id,
				character1,
				character2,
				character3,
				null, null);
			con.Connect();
			
			while (!con.isDone) {
				yield return null;
			}
			if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK) {

				// The local list is swapped only after the server accepts, so a failed request
				// leaves the order unchanged.
				CharacterData character = teamData.characterList[index];
				teamData.characterList[index] = teamData.characterList[index + 1];
				teamData.characterList[index + 1] = character;
				// The leader index follows the moved character. For index 0, leader 0 becomes 1
				// and 1 becomes 0, while 2 is unchanged. For index 1, leader 1 becomes 2 and 2
				// becomes 1, while 0 is unchanged.
				if (index == 0 && teamData.leaderIndex < 2) teamData.leaderIndex = teamData.leaderIndex == 0 ? 1 : 0;
				if (index == 1 && teamData.leaderIndex > 0) teamData.leaderIndex = teamData.leaderIndex == 1 ? 2 : 1;
				SetTeamData(teamData);
				SetTeamPower();
				farmScene.SwapTeamOrder(index);
			}
			else if (BaseSystem.GetException() == null) {
				BaseSystem.SetException(new System.Exception());
			}
			BaseSystem.HandlingException();
		}
		
	}
}
