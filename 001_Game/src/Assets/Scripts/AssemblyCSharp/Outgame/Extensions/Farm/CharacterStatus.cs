/*
 * Fills a character's status widgets from one CharacterData. Stamina and speed bars are scaled by
 * setting maxima, with master values drawn as limit bars. The dash level and the master pocket
 * count are also shown.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Util;

namespace Farm
{
	public class CharacterStatus : MonoBehaviour
	{
		[SerializeField] CharacterStatusBar staminaBar;
		[SerializeField] CharacterStatusBar speedBar;
		[SerializeField] CharacterDashBar dashBar;
		[SerializeField] CharacterPocketBar pocketBar;

		// Use this for initialization
		void Start()
		{
		}

		// Update is called once per frame
		void Update()
		{
		}

		public void Setup(CharacterData data)
		{
			staminaBar.Setup(data.staminaMax, data.master.staminaMax, SettingMaster.Get<float>("max_character_stamina"));
			speedBar.Setup(data.speedMax, data.master.speedMax, SettingMaster.Get<float>("max_character_speed"));
			dashBar.Setup(data.dash);
			pocketBar.Setup(data.master.pocket);
		}
	}
}
