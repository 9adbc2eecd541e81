/*
 * Fills the skill, leader skill, personality and status texts for one character. Setup records
 * whether the character's master is an evolved form and calls SetInfo, which picks a master and
 * hands its texts to SetContent to remove the keyword braces. GetSkillDescription is static and
 * builds the skill text for a chosen skill level; EvolutionAfterInfoPane uses it too.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Util;

namespace Farm
{
    public class DetailInfoPane : MonoBehaviour
    {
        [SerializeField]
        private DetailWindow detailWindow;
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
        private CharacterStatus status;

        CharacterData characterData;
        bool isEvolutioin;

        void Start()
        {

        }

        void Update()
        {

        }

        public void Setup(FarmScene.Mode mode, CharacterData data)
        {
            characterData = data;
            // True when the master's evolutionLevel is above zero.
            isEvolutioin = data.master.evolutionLevel > 0;
            SetInfo(isEvolutioin);
        }

        private void SetInfo(bool isAfter)
        {
            // With the argument Setup passes, isCurrent is true and the character's own master is
            // used; the skill texts always come from characterData.
            var isCurrent = isEvolutioin == isAfter;
            CharacterMaster master = CharacterMaster.Get(isCurrent ? characterData.master.id : characterData.master.evolutionId);

            skillName.text = characterData.skill.name;
            skillLevelText.text = characterData.skillLevel.ToString();
            skillText.text = GetSkillDescription(characterData, characterData.skillLevel);
            leaderSkillName.text = master.leaderSkill.name;
            personalityName.text = master.personality.name;
            SetContent(master);
            skillIcon.SetIcon(characterData.skill);
            status.Setup(characterData);
        }

        /// <summary>
        /// The braced segment found by GetBetweenStrings is replaced by itself with leading and
        /// trailing braces trimmed; for example, a segment "{10%}" becomes "10%".
        /// </summary>
        private void SetContent(CharacterMaster master)
        {
            var leaderContent = Utility.GetBetweenStrings("{", "}", master.leaderSkill.content);
            var personalityContent = Utility.GetBetweenStrings("{", "}", master.personality.content);

            var replaceText = leaderContent.Trim(new char[] { '{', '}' });
            leaderSkillText.text = master.leaderSkill.content.Replace(leaderContent, replaceText);

            replaceText = personalityContent.Trim(new char[] { '{', '}' });
            personalityText.text = master.personality.content.Replace(personalityContent, replaceText);
        }

        public static string GetSkillDescription(CharacterData data, int skillLevel, float evolutionSkillShorten = 0, bool isPickUp = false)
        {
            var master = data.skill;
            var last = CharacterUtil.GetLastSkillEffetctIndex(master);
            // Example: last-effect param 100, paramLevelUp 5, skill level 3 gives 100 + 2 * 5 =
            // 110.
            var param = master.param[last][0] + (skillLevel - 1) * master.paramLevelUp;
            var paramText = param.ToString();
            if (!isPickUp && data.skillLevel != skillLevel)
            {
                paramText = string.Format("<color=#17A200FF>{0}</color>", param);
            }

            // The charge time is subtracted only for an evolved master with no shortening passed;
            // any nonzero shortening replaces it.
            var charge = data.master.evolutionLevel > 0 && evolutionSkillShorten == 0 ? master.chargeTime : 0;
            // Example: waitTime 20, waitTimeLevelUp 1, level 3, evolved, chargeTime 2, shortening
            // 0 gives 20 - 2 - 2 = 16.
            var time = master.waitTime - (skillLevel - 1) * master.waitTimeLevelUp - charge - evolutionSkillShorten;
            var originalTime = master.waitTime - (skillLevel - 1) * master.waitTimeLevelUp - charge;

            // Unless isPickUp is set, the time turns green when it is shortened or when the level
            // differs from the character's own; description takes the param as {0} and the time as
            // {1}.
            if (!isPickUp)
            {
                if (originalTime != time || data.skillLevel != skillLevel)
                {
                    var b = string.Format("<color=#17A200FF>{0}</color>", time);
                    return string.Format(master.description, paramText, b);
                }
            }

            return string.Format(master.description, paramText, time);
        }
    }
}
