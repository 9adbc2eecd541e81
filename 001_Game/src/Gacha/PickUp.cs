using Farm;
using Game.Core.Net;
using Base.Util;
using Game.Util;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Spine.Unity;
using System.Security.Cryptography;
using Base.Ui;

namespace Gacha
{
	/// <summary>
	/// Panel showing one featured character's stats. The character model itself is borrowed from
	/// CharacterManager and reparented while it is visible.
	/// </summary>
	public class PickUp : MonoBehaviour
	{
		[SerializeField]
		private CharacterAttibute attribute = null;
		[SerializeField]
		private Text characterName = null;
		[SerializeField]
		private Text skillName = null;
		[SerializeField]
		private Text skillContents = null;
		[SerializeField]
		private SkillIcon skillIcon = null;

		[SerializeField]
		private CharacterPocketBar pocket = null;
		[SerializeField]
		private CharacterStatusBar speed = null;
		[SerializeField]
		private CharacterStatusBar stamina = null;
		[SerializeField]
		private CharacterDashBar dash = null;

		[SerializeField]
		private GachaReality reality = null;
		[SerializeField]
		private Image background = null;
		[SerializeField]
		private Image[] egg = new Image[2];

		[SerializeField]
		private Transform characterParent = null;

		[SerializeField]
		private Button button = null;

		private PickUpInfo pickUpInfo;
		private GameObject pickUpCharacter;
		private Transform pickUpCharacterParent;
		/// <summary>
		/// Any previous click listener is removed first, so that reused panels never fire more than
		/// one handler. The panel starts hidden until the rotation reaches it.
		/// </summary>
		public void Init(PickUpInfo pickUpInfo, GachaBackground gachaBackground, UnityAction clickBanner)
		{
			this.pickUpInfo = pickUpInfo;

			this.button.onClick.RemoveAllListeners();
			if( clickBanner != null){
				this.button.onClick.AddListener(clickBanner);
			}

			this.gameObject.SetActive(false);
			gachaBackground.SetUp(pickUpInfo.Character.rarity, this.background, this.egg);
			this.attribute.Setup(pickUpInfo.CharacterData);
			this.reality.SetRarity(pickUpInfo.Character.rarity);
			this.characterName.text = pickUpInfo.CharacterData.name;
			// Current and maximum are both set to the character's maximum. The bar's full scale
			// comes from the shared setting, so characters are compared on a common scale.
			this.stamina.Setup(pickUpInfo.Character.staminaMax, pickUpInfo.Character.staminaMax, SettingMaster.Get<float>("max_character_stamina"));
			this.speed.Setup(pickUpInfo.Character.speedMax, pickUpInfo.Character.speedMax, SettingMaster.Get<float>("max_character_speed"));
			this.dash.Setup(pickUpInfo.Character.dash);
			this.pocket.Setup(pickUpInfo.Character.pocket);
			this.skillName.text = pickUpInfo.Character.skillName;
			// The skill description is shown at the skill's maximum level.
			this.skillContents.text = DetailInfoPane.GetSkillDescription(pickUpInfo.CharacterData, pickUpInfo.CharacterData.skill.levelMax, 0, true);

			this.skillIcon.SetIcon(pickUpInfo.CharacterData.skill);
		}

		public void SetCharacter(CharacterManager characterManager)
		{
			// The character's original parent is recorded so that ReleaseCharacter can put it
			// back.
			this.pickUpCharacter = characterManager.Get(this.pickUpInfo.DataId);
			this.pickUpCharacterParent = this.pickUpCharacter.transform.parent;
			this.pickUpCharacter.transform.SetParent(this.characterParent, false);
		}

		/// <summary>
		/// Does nothing if SetCharacter was never called. Calling it again just reparents to the
		/// same parent.
		/// </summary>
		public void ReleaseCharacter()
		{
			if (this.pickUpCharacterParent == null) {
				return;
			}

			pickUpCharacter.transform.SetParent(this.pickUpCharacterParent, false);
		}
	}
}
