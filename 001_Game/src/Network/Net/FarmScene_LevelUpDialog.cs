/*
 * Shows a level-up popup for a character that has just gained one level. Open derives the previous
 * level, stamina and speed by stepping back one level's increment and shows those values at once.
 * After the inherited openTime it plays the LevelUp animation and animates the bars by one level's
 * gain over 0.5 seconds, with UI input locked. The common menu buttons stay disabled for as long
 * as the dialog object is enabled.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace Farm
{
    public class LevelUpDialog : MessageBox
    {
        [SerializeField]
        DialogManager dialogManager;
        [SerializeField]
        Animator levelup;
        [SerializeField]
        CharacterStatusBar staminaBar;
        [SerializeField]
        CharacterStatusBar speedBar;
        [SerializeField]
        CharacterDashBar dashBar;
        [SerializeField]
        CharacterPocketBar pocketBar;
        [SerializeField]
        GameObject maxMessage;
        [SerializeField]
        Text prevLevelText;
        [SerializeField]
        Text currentLevelText;
        [SerializeField]
        string levelFormat;

        CharacterData characterData;
        float prevStamina;
        float prevSpeed;

        void Start()
        {
        }

        void Update()
        {
        }

        void OnEnable()
        {
            // Paired with OnDisable, so the buttons come back however the dialog gets hidden.
            CommonMenuScene.GetInstance().SetCommonButton(false);
        }

        void OnDisable()
        {
            CommonMenuScene.GetInstance().SetCommonButton(true);
        }

        /// <summary>
        /// ダイアログを開く
        /// </summary>
        public void Open(CharacterData data, System.Action<int> onClose = null)
        {
            base.Open(onClose);
            characterData = data;
            levelup.gameObject.SetActive(false);
            // Assumes a single level was gained: level 10 shows 9 and 10.
            prevLevelText.text = string.Format(levelFormat, characterData.level - 1);
            currentLevelText.text = string.Format(levelFormat, characterData.level);
            CharacterMaster master = characterData.master;
            // Example: staminaMax 120 with staminaPerLevel 5 gives a previous stamina of 115.
            prevStamina = characterData.staminaMax - master.staminaPerLevel;
            prevSpeed = characterData.speedMax - master.speedPerLevel;
            SetStatus();
            StartCoroutine(LevelUpAnimation());
        }

        IEnumerator LevelUpAnimation()
        {
            // The lock is released when the using block ends, after the bar animation has started.
            using (new Base.Ui.UiLocker())
            {
                yield return new WaitForSeconds(openTime);
                levelup.gameObject.SetActive(true);
                levelup.Play("LevelUp", 0, 0);
                SetUpStatus();
            }
        }

        void SetStatus()
        {
            CharacterMaster master = characterData.master;
            // An increment of 0 draws the bars at the previous values. SetUpStatus later redraws
            // the same bars with the per-level gain.
            staminaBar.Setup(prevStamina, characterData.master.staminaMax, SettingMaster.Get<float>("max_character_stamina"), 0);
            speedBar.Setup(prevSpeed, characterData.master.speedMax, SettingMaster.Get<float>("max_character_speed"), 0);
            dashBar.Setup(characterData.dash);
            pocketBar.Setup(master.pocket);
            // The max notice appears once the level has reached the master's cap.
            maxMessage.SetActive(characterData.level >= characterData.master.levelMax);
        }

        void SetUpStatus()
        {
            float time = 0.5f;
            CharacterMaster master = characterData.master;
            staminaBar.Setup(prevStamina, characterData.master.staminaMax, SettingMaster.Get<float>("max_character_stamina"), master.staminaPerLevel, time);
            speedBar.Setup(prevSpeed, characterData.master.speedMax, SettingMaster.Get<float>("max_character_speed"), master.speedPerLevel, time);
        }
    }
}
