/*
 * Shows the selected team's leader-skill name and text. Setup, Refresh and OnChangeTeam re-read
 * the selected team from PlayerData, then SetRaceItem looks up the leader's master record to fill
 * both fields.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
namespace Quest
{
	public class QuestTeamPowerPanel : MonoBehaviour
	{

		[SerializeField]
		private Text leaderSkillName;
		[SerializeField]
		private Text leaderSkillText;

		private TeamData teamData;

		private void Start()
		{
		}

		private void Update()
		{
		}

		public void Setup()
		{
			this.Refresh();
		}

		public void SetRaceItem()
		{
			// leaderIndex must be a valid position in characterList.
			CharacterData characterData = this.teamData.characterList[this.teamData.leaderIndex];
			CharacterMaster character = CharacterMaster.Get(characterData.master.id);
			this.leaderSkillName.text = character.leaderSkill.name;
			this.leaderSkillText.text = character.leaderSkill.content;
		}

		public void Refresh()
		{
			this.teamData = PlayerData.GetSelectTeamData();
			this.SetRaceItem();
		}

		public void OnChangeTeam()
		{
			this.Refresh();
		}
	}
}
