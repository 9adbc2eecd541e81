/*
 * Forwards setup, refresh and shake calls to the teaming panel; Refresh also stops any shaking,
 * and Shake resolves the selection info to its character data first.
 */
using UnityEngine;
namespace Quest
{
	public class QuestTeamSetting : MonoBehaviour
	{
		[SerializeField]
		private QuestTeamingPanel teamingPanel;

		private void Start()
		{
		}

		private void Update()
		{
		}

		public void Init()
		{
			this.teamingPanel.Setup();
		}

		public void Refresh()
		{
			this.teamingPanel.Refresh();
			this.StopShake();
		}

		public void Shake(FarmScene.SelectCharacterInfo info)
		{
			CharacterData characterData = info.GetCharacterData();
			this.teamingPanel.Shake(characterData);
		}

		public void StopShake()
		{
			this.teamingPanel.StopShake();
		}
	}
}
