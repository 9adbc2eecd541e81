/*
 * Popup that fills in one arena's title, NPC level adjustment, three win rewards and four medal
 * rarity weights from ArenaData. Enabling it plays the button's appear animation and turns on the
 * scene blur. Closing waits out the button's disappear time, then hides the window and removes the
 * blur. Escape closes it only while the arena scene is active and in front.
 */
using Base;
using Base.Ui;
using System.Collections;
using System.Collections.Generic;
using Game.Core.Net;
using UnityEngine;
using UnityEngine.UI;

namespace Arena
{
    public class ArenaInfo : MonoBehaviour, IEscapeHandler
    {
        [SerializeField]
        private Text arenaTitle;                                                    // アリーナタイトル

        [SerializeField]
        private Text charaLevelCorrect;                                             // 基礎NPCレベル補正

        [SerializeField]
        private List<RewardInfo> rewardInfos;                                       // 基礎防衛成功報酬

        [SerializeField]
        private List<Text> rarityTexts;                                             // レアリティのテキスト

        [SerializeField]
        private ArenaScene arenaScene;

        private ButtonAnimationController button;

        void OnEnable()
        {
            // Looked up among the children on every enable.
            this.button = GetComponentInChildren<ButtonAnimationController>();
            if (this.button != null) StartCoroutine(this.button.Active());
            // Blur is switched on through the static scene instance here, but switched off through
            // the serialized reference in SetClose.
            ArenaScene.GetInstance().SetActiveBlur(true);
        }

        private IEnumerator Inactive()
        {
            // The duration is read before the disappear animation starts, so the wait below
            // matches it.
            var inactiveTime = this.button.GetInactiveTime();
            StartCoroutine(this.button.Inactive());
            yield return new WaitForSeconds(inactiveTime);
        }

        public void Setup(int arenaId)
        {
            // Activating the object runs OnEnable, so the appear animation starts before the texts
            // are filled.
            this.gameObject.SetActive(true);
            var arena = ArenaData.GetArenaData(arenaId);
            this.arenaTitle.text = "アリーナ" + arena.rank;
            this.charaLevelCorrect.text = arena.chara_level_adjust;

            // Slots 0 and 1 show icon, item name and a lower-to-upper amount range; the ids and
            // amounts arrive as strings and go through StringUtil.ToInt.
            this.rewardInfos[0].Setup(true, Game.Core.Data.AssetData.GetItemIcon(arena.win_reward.reward1_id), ItemMaster.Get(Base.Util.StringUtil.ToInt(arena.win_reward.reward1_id)).name, Base.Util.StringUtil.ToInt(arena.win_reward.reward1_num_lower), Base.Util.StringUtil.ToInt(arena.win_reward.reward1_num_upper));
            this.rewardInfos[1].Setup(true, Game.Core.Data.AssetData.GetItemIcon(arena.win_reward.reward2_id), ItemMaster.Get(Base.Util.StringUtil.ToInt(arena.win_reward.reward2_id)).name, Base.Util.StringUtil.ToInt(arena.win_reward.reward2_num_lower), Base.Util.StringUtil.ToInt(arena.win_reward.reward2_num_upper));
            // The third slot has no icon and uses the lot count as both bounds.
            this.rewardInfos[2].Setup(true, null, "進化メダル", Base.Util.StringUtil.ToInt(arena.win_reward.reward3_lot), Base.Util.StringUtil.ToInt(arena.win_reward.reward3_lot));

            // Text slots run from rarity 5 down to rarity 2, and each weight gets a percent sign,
            // e.g. weight 40 shows "40%".
            this.rarityTexts[0].text = arena.medal_reality_weights.rea5.weight.ToString() + "%";
            this.rarityTexts[1].text = arena.medal_reality_weights.rea4.weight.ToString() + "%";
            this.rarityTexts[2].text = arena.medal_reality_weights.rea3.weight.ToString() + "%";
            this.rarityTexts[3].text = arena.medal_reality_weights.rea2.weight.ToString() + "%";
        }

        /// <summary>
        /// ウィンドウを閉じる動作
        /// </summary>
        public void OnClickCloseButton()
        {
            StartCoroutine(this.SetClose());
        }

        /// <summary>
        /// ウィンドウを閉じてマップを表示
        /// </summary>
        private IEnumerator SetClose()
        {
            // Waiting on the nested iterator keeps the window visible until the button animation
            // time has passed.
            yield return Inactive();
            this.gameObject.SetActive(false);
            this.arenaScene.SetActiveBlur(false);
        }

        public bool OnEscape()
        {
            if (!this.arenaScene.IsActiveAndFront()) return false;
            this.OnClickCloseButton();
            return true;
        }
    }
}
