/*
 * Switches the farm screen's info area between five panes by FarmScene mode and passes the
 * character data to the pane that is shown. The mode stored by Setup then decides which pane
 * Refresh and the shortage queries consult, so Setup must run first.
 */
using UnityEngine;

namespace Farm
{
    public class InfoPane : MonoBehaviour
    {
        [SerializeField]
        DetailInfoPane detailInfoPane;
        [SerializeField]
        TrainingInfoPane trainingInfoPane;
        [SerializeField]
        SkillUpInfoPane skillUpInfoPane;
        [SerializeField]
        EvolutionInfoPane evolutionInfoPane;
        [SerializeField]
        EvolutionAfterInfoPane evolutionAfterInfoPane;

        CharacterData data;
        FarmScene.Mode mode;

        void Start()
        {
        }

        void Update()
        {
        }

        public void Setup(FarmScene.Mode mode, CharacterData data)
        {
            this.mode = mode;
            // Exactly one pane is active for the five handled modes. Any other mode hides all of
            // them and sets none up.
            detailInfoPane.gameObject.SetActive(mode == FarmScene.Mode.DETAIL);
            trainingInfoPane.gameObject.SetActive(mode == FarmScene.Mode.TRAINING);
            skillUpInfoPane.gameObject.SetActive(mode == FarmScene.Mode.SKILL);
            evolutionInfoPane.gameObject.SetActive(mode == FarmScene.Mode.EVOLUTION);
            evolutionAfterInfoPane.gameObject.SetActive(mode == FarmScene.Mode.EVOLUTION_AFTER);
            if (mode == FarmScene.Mode.DETAIL)
            {
                // Only the detail pane receives the mode as well as the data.
                detailInfoPane.Setup(mode, data);
            }
            if (mode == FarmScene.Mode.TRAINING)
            {
                trainingInfoPane.Setup(data);
            }
            if (mode == FarmScene.Mode.SKILL)
            {
                skillUpInfoPane.Setup(data);
            }
            if (mode == FarmScene.Mode.EVOLUTION)
            {
                evolutionInfoPane.Setup(data);
            }
            if (mode == FarmScene.Mode.EVOLUTION_AFTER)
            {
                evolutionAfterInfoPane.Setup(data);
            }
        }

        /// <summary>
        /// 表示中のpaneを情報のみ更新する
        /// </summary>
        public void Refresh()
        {
            // Only the training pane is refreshed; in every other mode this does nothing.
            if (mode == FarmScene.Mode.TRAINING)
            {
                trainingInfoPane.Refresh();
            }
        }

        /// <summary>
        /// コイン不足か
        /// </summary>
        public bool IsShortageCoin()
        {
            // Coin shortage is asked of the training, skill and evolution panes. Detail,
            // evolution-after and any other mode report false.
            if (mode == FarmScene.Mode.TRAINING)
            {
                return trainingInfoPane.IsShortageCoin();
            }
            if (mode == FarmScene.Mode.SKILL)
            {
                return skillUpInfoPane.IsShortageCoin();
            }
            if (mode == FarmScene.Mode.EVOLUTION)
            {
                return evolutionInfoPane.IsShortageCoin();
            }
            return false;
        }
        /// <summary>
        /// ダイヤ不足か
        /// </summary>
        public bool IsShortageDiamond()
        {
            // Only training can report a diamond shortage; every other mode returns false.
            if (mode == FarmScene.Mode.TRAINING)
            {
                return trainingInfoPane.IsShortageDiamond();
            }
            return false;
        }
    }
}
