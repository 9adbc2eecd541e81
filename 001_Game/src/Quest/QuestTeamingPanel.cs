/*
 * Drives the team-editing panel: it binds each team slot and status view to the selected team,
 * shows the race item and leader skill, and sends leader changes and slot swaps to the server.
 * Each server call is a coroutine that polls its connection every frame; only on success is the
 * local TeamData changed and the views rebuilt, while failures record a generic exception for
 * BaseSystem. Leader, swap and item clicks are ignored while the farm scene is selecting a
 * character.
 */
using Farm;
using Game.Core.Net;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
namespace Quest
{
	public class QuestTeamingPanel : MonoBehaviour
	{
		[SerializeField]
		protected QuestFarmScene farmScene;
		[SerializeField]
		private QuestTeamSetting teamSetting;
		[SerializeField]
		private QuestTeamTab teamTab;
		[SerializeField]
		private List<TeamCharacter> teamCharacters;
		[SerializeField]
		private List<CharacterStatus> statuses;
		[SerializeField]
		private QuestRaceItemWindow raceItemWindow;
		[SerializeField]
		private GameObject raceItemTitle;
		[SerializeField]
		private RaceItemIcon itemIcon;
		[SerializeField]
		private Text leaderSkillName;
		[SerializeField]
		private Text leaderSkillText;
		[SerializeField]
		private TextScroller leaderSkillScroller;
		[SerializeField]
		private QuestController questController;

		[SerializeField]
		private GameObject teamConfirmationWindow;

		/// <summary>
		/// Cached selected team; Setup and SetTeamCharacters reload it, and ConnectChangeLeader and
		/// ConnectSwap edit it in place after the server accepts.
		/// </summary>
		private TeamData teamData;

		public CustomEvent<int> onClick = new CustomEvent<int>();

		private void Start()
		{
		}

		private void Update()
		{
		}

		public void Setup()
		{
			this.teamTab.Setup();
			// Must follow teamTab.Setup, which removes all onChange listeners; in the other order
			// this listener would be cleared at once.
			this.teamTab.onChange.AddListener(new UnityAction(this.teamSetting.Refresh));
			this.teamData = PlayerData.GetSelectTeamData();
			this.SetTeamData(this.teamData);
			this.SetTeamPower();
			this.SetRaceItemIcon(false);
			this.SetLeaderSkill();
			this.raceItemWindow.gameObject.SetActive(false);
		}

		private void SetTeamData(TeamData teamData)
		{
			for (int i = 0; i < this.teamCharacters.Count; i++)
			{
				// Each slot gets the team id, its own position and the farm scene's click handler.
				this.teamCharacters[i].Setup(teamData.id, i, new UnityAction<int, int>(this.farmScene.OnClickTeamCharacter), null);
			}
		}

		private void SetTeamPower()
		{
			for (int i = 0; i < this.statuses.Count; i++)
			{
				// Status views are paired with characters by position, so characterList needs at
				// least as many entries as statuses.
				this.statuses[i].Setup(this.teamData.characterList[i]);
			}
		}

		public void SetRaceItemIcon(bool isClose)
		{
			this.itemIcon.SetRaceItem(this.teamData.itemId);
			
			// The icon is always refreshed; the title is hidden only when isClose is true and a
			// title object is assigned.
			if (raceItemTitle != null && isClose)
			{
				this.raceItemTitle.SetActive(false);
			}
		}

		private void SetLeaderSkill()
		{
			CharacterData characterData = this.teamData.characterList[this.teamData.leaderIndex];
			CharacterMaster master = CharacterMaster.Get(characterData.master.id);
			this.leaderSkillName.text = master.leaderSkill.name;
			// Removing line breaks and braces leaves a single-line string for the text field and
			// its scroller.
			this.leaderSkillText.text = master.leaderSkill.content.Replace("\r", string.Empty)
				.Replace("\n", string.Empty)
				.Replace("{", string.Empty)
				.Replace("}", string.Empty);
			if (teamConfirmationWindow.activeSelf)
			{
				this.leaderSkillScroller.Reset();
			}
		}

		public void SetTeamCharacters()
		{
			// Reloads the selected team before pushing each member to the farm scene and rebinding
			// the slots, so the later steps in Refresh read fresh data.
			this.teamData = PlayerData.GetSelectTeamData();
			for (int i = 0; i < this.teamData.characterList.Count; i++)
			{
				this.farmScene.SetTeamCharacter(i, this.teamData.characterList[i]);
			}
			this.SetTeamData(this.teamData);
		}

		public void Refresh()
		{
			this.SetTeamCharacters();
			this.SetRaceItemIcon(false);
			this.RefreshLeader();
			this.SetTeamPower();
			this.SetLeaderSkill();
		}

		public void Shake(CharacterData data)
		{
			foreach (var character in teamCharacters)
			{
				// Every slot except the one holding the given character shakes, matched by
				// character id.
				if (character.characterData.id != data.id)
				{
					character.Shake(true);
				}
			}
		}

		public void StopShake()
		{
			foreach (var character in teamCharacters)
			{
				character.Shake(false);
			}
		}

		public void OnClickLeader(int index)
		{
			if (this.farmScene.IsSelectingCharacter())
			{
				return;
			}
			Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_BUTTON);
			this.ChangeLeader(index);
		}

		public void OnClickSwap(int index)
		{
			if (this.farmScene.IsSelectingCharacter())
			{
				return;
			}
			this.Swap(index);
		}

		public void OnClickChangeItem()
		{
			if (this.farmScene.IsSelectingCharacter())
			{
				return;
			}
			this.raceItemWindow.Open(this.teamData);

			if (raceItemTitle != null)
			{
				this.raceItemTitle.SetActive(true);
			}
		}

		public float GetHeight()
		{
			return base.GetComponent<LayoutElement>().preferredHeight;
		}

		private void RefreshLeader()
		{
			for (int i = 0; i < this.teamCharacters.Count; i++)
			{
				this.teamCharacters[i].SetLeader(i == this.teamData.leaderIndex);
			}
			this.SetTeamPower();
		}

		private void ChangeLeader(int index)
		{
			base.StartCoroutine(this.ConnectChangeLeader(index));
		}

		protected IEnumerator ConnectChangeLeader(int index)
		{
			// Only the team id and the new leader's character id are filled in; the other fields
			// are passed as null.
			string leaderCharacterId = this.teamData.characterList[index].id.ToString();
			UnitChangeConnection con = new UnitChangeConnection(this.teamData.id, null, null, null, leaderCharacterId, null);
			con.Connect(isLoading: true);
			while (!con.isDone)
			{
				yield return null;
			}
			if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
			{
				// The server's unit data is stored first, then the local leaderIndex and leader
				// flags follow, and the leader character is reloaded from the id in the response.
				UserData.GetPlayerData().SetUnitResponse(con.GetResponse().unit);
				this.teamData.leaderIndex = index;
				this.RefreshLeader();
				this.teamSetting.Refresh();
				if (this.questController != null)
				{
					StartCoroutine(this.questController.StartLoadCharacter(Base.Util.StringUtil.ToInt(con.GetResponse().member.leader_character_master_id)));
				}
			}
			else
			{
				if (BaseSystem.GetException() == null)
				{
					BaseSystem.SetException(new Exception());
				}
			}
			BaseSystem.HandlingException();
		}

		private void Swap(int index)
		{
			base.StartCoroutine(this.ConnectSwap(index));
		}

		protected IEnumerator ConnectSwap(int index)
		{
			// Index 0 swaps slots 0 and 1, index 1 swaps slots 1 and 2. Example with members A, B,
			// C and index 0: the request carries B, A and null; with index 1 it carries null, C
			// and B.
			string characterId1 = (index == 0) ? this.teamData.characterList[1].id.ToString() : null;
			string characterId2 = this.teamData.characterList[(index == 0) ? 0 : 2].id.ToString();
			string characterId3 = (index == 1) ? this.teamData.characterList[1].id.ToString() : null;
			UnitChangeConnection con = new UnitChangeConnection(this.teamData.id, characterId1, characterId2, characterId3, null, null);
			con.Connect(isLoading: true);
			while (!con.isDone)
			{
				yield return null;
			}
			if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
			{
				CharacterData characterData = this.teamData.characterList[index];
				// The local list is swapped only after success, so a failed request leaves the
				// team as it was.
				this.teamData.characterList[index] = this.teamData.characterList[index + 1];
				this.teamData.characterList[index + 1] = characterData;
				// The leader index follows its character: for index 0 a leader at 0 moves to 1 and
				// one at 1 moves to 0, while a leader at 2 stays.
				if (index == 0 && this.teamData.leaderIndex < 2)
				{
					this.teamData.leaderIndex = ((this.teamData.leaderIndex == 0) ? 1 : 0);
				}
				// Likewise for index 1: 1 becomes 2, 2 becomes 1, and 0 is untouched.
				if (index == 1 && this.teamData.leaderIndex > 0)
				{
					this.teamData.leaderIndex = ((this.teamData.leaderIndex == 1) ? 2 : 1);
				}
				this.SetTeamData(this.teamData);
				this.SetTeamPower();
				this.farmScene.SwapTeamOrder(index);
			}
			else
			{
				if (BaseSystem.GetException() == null)
				{
					BaseSystem.SetException(new Exception());
				}
			}
			BaseSystem.HandlingException();
		}

		public void SetPlaySelectSe(bool flag)
		{
			for (int i = 0; i < teamCharacters.Count; i++)
			{
				teamCharacters[i].SetPlaySelectSe(flag);
			}
		}
	}
}
