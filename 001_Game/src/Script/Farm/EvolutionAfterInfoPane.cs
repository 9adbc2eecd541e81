/*
 * Shows what the character becomes after evolving: the skill text with the charge time shortened,
 * the evolved master's leader skill and personality, and status bars for the evolved ranges with
 * their gain. Setup reads the evolved master once and fills everything from it and characterData.
 * The raw leader and personality texts are set first and then overwritten by SetStatusKeyWord.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Util;

namespace Farm
{
    public class EvolutionAfterInfoPane : MonoBehaviour
    {
        [SerializeField]
        private DialogManager dialogManager;
        [SerializeField]
        private Text skillName;
        [SerializeField]
        private Text skillLevelText;
        [SerializeField]
        private Text skillText;
        [SerializeField]
        private SkillIcon skillIcon;
        [SerializeField]
        private Text leaderSkillName;
        [SerializeField]
        private Text leaderSkillText;
        [SerializeField]
        private Text personalityName;
        [SerializeField]
        private Text personalityText;
        [SerializeField]
        private CharacterStatusBar staminaBar;
        [SerializeField]
        private CharacterStatusBar speedBar;
        [SerializeField]
        private CharacterDashBar dashBar;
        [SerializeField]
        private CharacterPocketBar pocketBar;

        CharacterData characterData;
        CharacterMaster evolutionMaster;

        void Start()
        {
        }

        void Update()
        {

        }

        public void Setup(CharacterData data)
        {
            characterData = data;
            evolutionMaster = CharacterMaster.Get(characterData.master.evolutionId);

            skillName.text = data.skill.name;
            skillLevelText.text = data.skillLevel.ToString();
            // Passing chargeTime as the shortening makes GetSkillDescription subtract it in place
            // of the evolved charge and show the time in green; with waitTime 20 at level 1 and
            // chargeTime 2 this gives 18.
            skillText.text = DetailInfoPane.GetSkillDescription(characterData, characterData.skillLevel, data.skill.chargeTime);
            leaderSkillName.text = evolutionMaster.leaderSkill.name;
            leaderSkillText.text = evolutionMaster.leaderSkill.content;
            personalityName.text = evolutionMaster.personality.name;
            personalityText.text = evolutionMaster.personality.content;
            SetStatusKeyWord();
            skillIcon.SetIcon(data.skill);
            SetStatus();
        }

        private void SetStatus()
        {
            // Each bar gets the evolved range, a global maximum from SettingMaster and a gain of
            // evolved minimum minus current maximum; for example, staminaMin 120 against
            // staminaMax 100 gives +20.
            staminaBar.Setup(evolutionMaster.staminaMin, evolutionMaster.staminaMax, SettingMaster.Get<float>("max_character_stamina"), evolutionMaster.staminaMin - characterData.master.staminaMax);
            speedBar.Setup(evolutionMaster.speedMin, evolutionMaster.speedMax, SettingMaster.Get<float>("max_character_speed"), evolutionMaster.speedMin - characterData.master.speedMax);
            dashBar.Setup(characterData.GetDash(evolutionMaster.dash), evolutionMaster.dash - characterData.master.dash);
            pocketBar.Setup(evolutionMaster.pocket, evolutionMaster.pocket - characterData.master.pocket);
        }

        /// <summary>
        /// Shows the evolved master's text with its keyword marked; the master's own text is left
        /// as it is.
        /// </summary>
        private void SetStatusKeyWord()
        {
            var leaderContent = Utility.GetBetweenStrings("{", "}", characterData.master.leaderSkill.content);
            var evolutionLeaderContent = Utility.GetBetweenStrings("{", "}", evolutionMaster.leaderSkill.content);

            // The keyword is colored only when its braced segment differs from the current
            // master's; for example, "{10%}" becoming "{15%}" shows 15% in green, while an
            // unchanged segment only loses its braces.
            if (!evolutionLeaderContent.Equals(leaderContent))
            {
                leaderSkillText.text = SetColorKeyWord(evolutionMaster.leaderSkill.content, evolutionLeaderContent);
            }
            else
            {
                var replaceText = evolutionLeaderContent.Trim(new char[] { '{', '}' });
                leaderSkillText.text = evolutionMaster.leaderSkill.content.Replace(evolutionLeaderContent, replaceText);
            }

            var personalityContent = Utility.GetBetweenStrings("{", "}", characterData.master.personality.content);
            var evolutionPersonalityContent = Utility.GetBetweenStrings("{", "}", evolutionMaster.personality.content);

            // Personality follows the same rule as the leader skill above.
            if (!evolutionPersonalityContent.Equals(personalityContent))
            {
                personalityText.text = SetColorKeyWord(evolutionMaster.personality.content, evolutionPersonalityContent);
            }
            else
            {
                var replaceText = evolutionPersonalityContent.Trim(new char[] { '{', '}' });
                personalityText.text = evolutionMaster.personality.content.Replace(evolutionPersonalityContent, replaceText);
            }
        }

        private string SetColorKeyWord(string original, string str)
        {
            var replaceText = str.Trim(new char[] { '{', '}' });
            var replaceObject = string.Format("<color=#17A200FF>{0}</color>", replaceText);
            // Every occurrence of the braced segment is replaced by its trimmed text wrapped in a
            // green color tag.
            return original.Replace(str, replaceObject);
        }
    }
}
