/*
 * Works out per-racer leader skill effects for a player's team and, separately, a pocket-limit
 * bonus for a saved team. The leader skill has a list of condition ids; each frame, LateUpdate
 * counts how many of them hold. Conditions that are reported as events through
 * CheckMomentCondition earlier in the frame add to the same count. When the count is exactly two,
 * the effect kind and value are written into one slot per racer for those racers the target code
 * selects. GetEffectValue reads those slots back by racer index. Effects from conditions 13–18
 * stack up to a cap and outlive later frames, while other effects are rebuilt every frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Race;

namespace Race
{
    /// <summary>
    /// One slot per racer. isDuplicate marks a value built up by stacking that CheckEffect must not
    /// clear, and duplicateCount counts how many stacks have been added.
    /// </summary>
    public class LeaderSkillEffectInfo
    {
        /// <summary>効果タイプ.</summary>
        public LeaderSkillMaster.EffectType effectType;
        /// <summary>効果値.</summary>
        public float effectValue;
        /// <summary>重複したか.</summary>
        public bool isDuplicate;
        /// <summary>重複カウント.</summary>
        public int duplicateCount;
    }

    /// <summary>
    /// conditionCount is shared between CheckMomentCondition, which other code calls during the
    /// frame, and CheckEffect in LateUpdate, which uses the count and then resets it to zero.
    /// </summary>
    public class LeaderSkill : MonoBehaviour
    {
        /// <summary>ゲームコントローラー.</summary>
        private GameController controller;
        /// <summary>プレイヤー.</summary>
        private Player player;
        /// <summary>リーダーキャラクター.</summary>
        private Character leaderCharacter;
        /// <summary>リーダースキル.</summary>
        private LeaderSkillMaster leaderSkill;
        /// <summary>条件カウント.</summary>
        private int conditionCount;

        /// <summary>リーダースキル効果情報リスト.</summary>
        [NonSerialized]
        public List<LeaderSkillEffectInfo> effectInfo;

        /// <summary>
        /// init.
        /// </summary>
        /// <param name="owner">Owner.</param>
        public void Init(Character owner)
        {
            // Until these fields are set, CheckEffect returns at its null guard, so LateUpdate
            // does nothing before Init.
            controller = RaceScene.GetGameController();
            leaderCharacter = owner;
            player = owner.player;
            leaderSkill = owner.info.master.leaderSkill;

            // ResetStatus must come first, because it builds the effectInfo list that CheckEffect
            // walks.
            ResetStatus();
            CheckEffect();
        }

        /// <summary>
        /// 後更新.
        /// </summary>
        void LateUpdate()
        {
            // Runs after every Update, so conditions reported through CheckMomentCondition during
            // the frame are counted in this check.
            CheckEffect();
        }

        /// <summary>
        /// 効果のチェック.
        /// </summary>
        private void CheckEffect()
        {
            if (controller == null || player == null || leaderCharacter == null || leaderSkill == null)
            {
                return;
            }

            // Only a PLAYER-controlled team gets effects; for other teams the slots stay NONE with
            // a value of 0, so GetEffectValue returns 0.
            if (leaderCharacter.player.type != Player.ControlType.PLAYER)
            {
                return;
            }

            // Slots without stacking are cleared every frame, so their effect disappears once the
            // conditions stop holding. Stacked slots keep both their value and their count.
            for (int i = 0; i < effectInfo.Count; i++)
            {
                if (!effectInfo[i].isDuplicate)
                {
                    effectInfo[i].effectType = LeaderSkillMaster.EffectType.NONE;
                    effectInfo[i].effectValue = 0;
                    effectInfo[i].isDuplicate = false;
                }
            }

            if (CheckCondition())
            {
                SetEffect();
            }

            // Resetting here keeps this frame's event counts from carrying into the next frame.
            conditionCount = 0;
        }

        /// <summary>
        /// 状態のリセット.
        /// </summary>
        private void ResetStatus()
        {
            List<Character> racers = player.racerList;
            // Slots follow racerList order, and SetEffect and GetEffectValue both depend on the
            // same index meaning the same racer.
            effectInfo = new List<LeaderSkillEffectInfo>(racers.Count);

            for (int i = 0; i < racers.Count; i++)
            {
                effectInfo.Add(new LeaderSkillEffectInfo());
            }
        }

        /// <summary>
        /// 条件のチェック.
        /// </summary>
        /// <returns><c>true</c>, if condition was checked, <c>false</c> otherwise.</returns>
        private bool CheckCondition()
        {
            List<Character> racers = player.racerList;

            // Each listed condition that holds adds one, and the skill fires only when
            // conditionCount, event reports included, is exactly two. Ids with no case here, such
            // as 13–18, add nothing in this method.
            for (int i = 0; i < leaderSkill.condition.Count; i++)
            {
                switch (leaderSkill.condition[i])
                {
                    case 0:
                        conditionCount++;
                        break;

                    case 1:
                        // Cases 1, 2, 4, 5 and 6 compare only racers 0, 1 and 2, so the team needs
                        // at least three racers.
                        if (racers[0].info.master.attribute == racers[1].info.master.attribute &&
                            racers[1].info.master.attribute == racers[2].info.master.attribute)
                        {
                            conditionCount++;
                        }
                        break;

                    case 2:
                        if (racers[0].info.master.attribute != racers[1].info.master.attribute &&
                            racers[1].info.master.attribute != racers[2].info.master.attribute &&
                            racers[0].info.master.attribute != racers[2].info.master.attribute)
                        {
                            conditionCount++;
                        }
                        break;

                    case 3:
                        // The condition value is a bit set of attributes. For example, 5 expands
                        // to the attributes for bits 4 and 1, and all three racers must each match
                        // a distinct listed attribute.
                        List<int> attributes = new List<int>();
                        CheckAttribute(attributes, (int)leaderSkill.conditionValue[i]);

                        int value = 0;
                        for (int j = 0; j < racers.Count; j++)
                        {
                            if (attributes.Contains(racers[j].info.master.attribute))
                            {
                                // Removing a matched attribute means two racers of the same
                                // attribute count once, so value reaches 3 only for three
                                // different listed attributes.
                                attributes.Remove(racers[j].info.master.attribute);
                                value++;
                            }
                        }
                        if (value == 3)
                        {
                            conditionCount++;
                        }
                        break;

                    case 4:
                        if (racers[0].info.weightType == racers[1].info.weightType &&
                            racers[1].info.weightType == racers[2].info.weightType)
                        {
                            conditionCount++;
                        }
                        break;

                    case 5:
                        if (racers[0].info.weightType != racers[1].info.weightType &&
                            racers[1].info.weightType != racers[2].info.weightType &&
                            racers[0].info.weightType != racers[2].info.weightType)
                        {
                            conditionCount++;
                        }
                        break;

                    case 6:
                        if (racers[0].info.master.rarity == leaderSkill.conditionValue[i] &&
                            racers[1].info.master.rarity == leaderSkill.conditionValue[i] &&
                            racers[2].info.master.rarity == leaderSkill.conditionValue[i])
                        {
                            conditionCount++;
                        }
                        break;

                    case 7:
                        // Holds while the leader is the racer currently active for this player.
                        if (player.leaderIndex == player.GetActiveRacer().index)
                        {
                            conditionCount++;
                        }
                        break;

                    case 8:
                        if (player.rank == 1)
                        {
                            conditionCount++;
                        }
                        break;

                    case 9:
                        if (player.rank != 1)
                        {
                            conditionCount++;
                        }
                        break;

                    case 10:
                        // Holds when the player is in last place among all players.
                        if (player.rank == controller.GetPlayers().Count)
                        {
                            conditionCount++;
                        }
                        break;

                    case 11:
                        List<int> block = new List<int>();
                        // The first two attributes, taken from the highest bit down, become
                        // zero-based bounds. The player's checkpoint block must be at least the
                        // first bound minus one and below the second bound minus one. With fewer
                        // than two bits set, the condition never holds.
                        CheckAttribute(block, (int)leaderSkill.conditionValue[i]);
                        if (block.Count < 2)
                        {
                            break;
                        }

                        int currentBlock = controller.courseManager.GetCheckPointBlock(player.transform.localPosition.x);
                        int start = block[0] - 1;
                        int goal = block[1] - 1;
                        if (currentBlock >= start && currentBlock < goal)
                        {
                            conditionCount++;
                        }
                        break;

                    case 12:
                        if (controller.IsActiveBoss())
                        {
                            conditionCount++;
                        }
                        break;

                    case 19:
                        bool isExists = false;
                        // Holds when any racer's character id equals the condition value.
                        for (int r = 0; r < racers.Count; r++)
                        {
                            if (racers[r].info.characterId == (int)leaderSkill.conditionValue[i])
                            {
                                isExists = true;
                                break;
                            }
                        }
                        if (isExists)
                        {
                            conditionCount++;
                        }                        
                        break;
                }
            }

            // 条件判定.
            return conditionCount == 2;
        }

        /// <summary>
        /// 対象のチェック.
        /// </summary>
        /// <param name="chara">Chara.</param>
        private bool CheckTarget(Character chara)
        {
            bool isTarget = false;

            // Codes 1–2 select every racer, 3 the leader, 4–5 the active or inactive racers, and 6
            // and 13 racers sharing the leader's attribute or weight. Codes 7–12, 14–17 and 18–22
            // match attribute 1–6, weight 1–4 and rarity 1–5. Any other code, including 0, selects
            // nobody.
            switch (leaderSkill.target)
            {
                case 1:
                case 2:
                    isTarget = true;
                    break;
                case 3:
                    isTarget = chara.index == player.leaderIndex;
                    break;
                case 4:
                    isTarget = chara.IsActive();
                    break;
                case 5:
                    isTarget = !chara.IsActive();
                    break;
                case 6:
                    isTarget = leaderCharacter.info.master.attribute == chara.info.master.attribute;
                    break;
                case 7:
                    isTarget = chara.info.master.attribute == 1;
                    break;
                case 8:
                    isTarget = chara.info.master.attribute == 2;
                    break;
                case 9:
                    isTarget = chara.info.master.attribute == 3;
                    break;
                case 10:
                    isTarget = chara.info.master.attribute == 4;
                    break;
                case 11:
                    isTarget = chara.info.master.attribute == 5;
                    break;
                case 12:
                    isTarget = chara.info.master.attribute == 6;
                    break;
                case 13:
                    isTarget = leaderCharacter.info.weightType == chara.info.weightType;
                    break;
                case 14:
                    isTarget = chara.info.weightType == 1;
                    break;
                case 15:
                    isTarget = chara.info.weightType == 2;
                    break;
                case 16:
                    isTarget = chara.info.weightType == 3;
                    break;
                case 17:
                    isTarget = chara.info.weightType == 4;
                    break;
                case 18:
                    isTarget = chara.info.master.rarity == 1;
                    break;
                case 19:
                    isTarget = chara.info.master.rarity == 2;
                    break;
                case 20:
                    isTarget = chara.info.master.rarity == 3;
                    break;
                case 21:
                    isTarget = chara.info.master.rarity == 4;
                    break;
                case 22:
                    isTarget = chara.info.master.rarity == 5;
                    break;
            }

            return isTarget;
        }

        /// <summary>
        /// 常時発動条件の効果チェック
        /// </summary>
        /// <param name="condition">条件ID.</param>
        public void CheckMomentCondition(LeaderSkillMaster.Condition condition)
        {
            // Only the first two condition entries are checked, so the list needs at least two. A
            // match adds one to the count that the next LateUpdate uses.
            if (leaderSkill.condition[0] != (int)condition && leaderSkill.condition[1] != (int)condition)
            {
                return;
            }

            conditionCount++;
        }

        /// <summary>
        /// 効果の設定.
        /// </summary>
        private void SetEffect()
        {
            List<Character> racers = player.racerList;

            for (int i = 0; i < racers.Count; i++)
            {
                // A racer that is not selected still gets the effect when IsNotTargetSkill holds
                // for the skill.
                if (!CheckTarget(racers[i]) && !IsNotTargetSkill())
                {
                    continue;
                }

                effectInfo[i].effectType = (LeaderSkillMaster.EffectType)leaderSkill.kind;

                // 変動効果
                int momentIndex = -1;
                // If both of the first two conditions are event conditions, the later index wins.
                for (int j = 0; j < 2; j++)
                {
                    if (IsMomentCondition(leaderSkill.condition[j]))
                    {
                        momentIndex = j;
                    }
                }

                if (momentIndex >= 0)
                {
                    // Stacks up to the cap held in that condition's value. For example, with
                    // effectValue 5 and a cap of 3, the slot goes to 5, 10 and then 15, and stays
                    // at 15 on later activations.
                    if (effectInfo[i].duplicateCount < leaderSkill.conditionValue[momentIndex])
                    {
                        effectInfo[i].effectValue += leaderSkill.effectValue;
                        effectInfo[i].isDuplicate = true;
                        effectInfo[i].duplicateCount++;
                    }
                }
            // 通常効果
                else
                {
                    // Non-stacking effects are overwritten with the base value and cleared again
                    // by the next CheckEffect.
                    effectInfo[i].effectValue = leaderSkill.effectValue;
                    effectInfo[i].isDuplicate = false;
                }
            }
        }

        /// <summary>
        /// 効果の取得.
        /// </summary>
        /// <returns>The effect value.</returns>
        /// <param name="type">Type.</param>
        public float GetEffectValue(int index, LeaderSkillMaster.EffectType type)
        {
            float value = 0f;

            // This gives effectInfo[index].effectValue when that slot's type matches, and 0
            // otherwise, including when index is out of range.
            for (int i = 0; i < effectInfo.Count; i++)
            {
                if (i == index && effectInfo[i].effectType == type)
                {
                    value = effectInfo[i].effectValue;
                }
            }
            return value;
        }

        /// <summary>
        /// 常時発動条件かのチェック.
        /// </summary>
        /// <returns><c>true</c>, if condition check was momented, <c>false</c> otherwise.</returns>
        /// <param name="conditionNum">Condition number.</param>
        private bool IsMomentCondition(int conditionNum)
        {
            bool isMoment = false;
            // Ids 13–18 are treated as event conditions, which stack in SetEffect instead of being
            // rebuilt each frame.
            if (conditionNum == 13 ||
                conditionNum == 14 ||
                conditionNum == 15 ||
                conditionNum == 16 ||
                conditionNum == 17 ||
                conditionNum == 18)
            {
                isMoment = true;
            }

            return isMoment;
        }

        /// <summary>
        /// 補正を必要としないスキルかのチェック.
        /// </summary>
        /// <returns><c>true</c>, if target skill was ised, <c>false</c> otherwise.</returns>
        private bool IsNotTargetSkill()
        {
            bool isSkill = false;

            // With target code 0, the kinds 4, 7, 11 and 12 apply to every racer; with any other
            // target, this check adds nobody.
            if (leaderSkill.target == 0 && (leaderSkill.kind == 4 || leaderSkill.kind == 7 ||
                leaderSkill.kind == 11 || leaderSkill.kind == 12))
            {
                isSkill = true;
            }

            return isSkill;
        }

        /// <summary>
        /// 属性のチェック.
        /// </summary>
        /// <param name="list">List.</param>
        /// <param name="value">Value.</param>
        private void CheckAttribute(List<int> list, int value)
        {
            // Walks the bits from 0x20 down to 1, taking each set bit from value. For example,
            // value 0x05 adds the attributes for "4" and "1", and the loop ends once value reaches
            // zero.
            for (int i = 0x20; value > 0 && i > 0; i >>= 1)
            {
                if (value >= i)
                {
                    list.Add(CharacterMaster.GetAttribute(i.ToString()));
                    value -= i;
                }
            }
        }

        /// <summary>
        /// ポケット上限UPチェック
        /// </summary>
        /// <returns>アップ数</returns>
        /// <param name="teamData">チームデータ</param>
        public static int CheckPocketUp(TeamData teamData)
        {
            // Works on saved team data instead of live racers, with the leader taken from
            // leaderIndex. Only conditions 0–6 and 19 can add to the count here.
            var characters = teamData.characterList;
            var leaderCharacter = characters[teamData.leaderIndex];
            var leaderSkill = leaderCharacter.master.leaderSkill;
            int count = 0;

            // ポケット上限UP効果以外なら返す
            if (leaderSkill.kind != (int)LeaderSkillMaster.EffectType.POCKET_UP)
            {
                return 0;
            }

            for (int i = 0; i < leaderSkill.condition.Count; i++)
            {
                switch (leaderSkill.condition[i])
                {
                case 0:
                    count++;
                    break;

                case 1:
                    if (characters[0].master.attribute == characters[1].master.attribute &&
                        characters[1].master.attribute == characters[2].master.attribute)
                    {
                        count++;
                    }
                    break;

                case 2:
                    if (characters[0].master.attribute != characters[1].master.attribute &&
                        characters[1].master.attribute != characters[2].master.attribute &&
                        characters[0].master.attribute != characters[2].master.attribute)
                    {
                        count++;
                    }
                    break;

                case 3:
                    List<int> attributes = new List<int>();
                    // CheckAttribute reads no instance fields, so a bare instance is enough to
                    // call it.
                    new LeaderSkill().CheckAttribute(attributes, (int)leaderSkill.conditionValue[i]);

                    int value = 0;
                    for (int j = 0; j < characters.Count; j++)
                    {
                        if (attributes.Contains(characters[j].master.attribute))
                        {
                            attributes.Remove(characters[j].master.attribute);
                            value++;
                        }
                    }
                    if (value == 3)
                    {
                        count++;
                    }
                    break;

                case 4:
                    if (characters[0].weightType == characters[1].weightType &&
                        characters[1].weightType == characters[2].weightType)
                    {
                        count++;
                    }
                    break;

                case 5:
                    if (characters[0].weightType != characters[1].weightType &&
                        characters[1].weightType != characters[2].weightType &&
                        characters[0].weightType != characters[2].weightType)
                    {
                        count++;
                    }
                    break;

                case 6:
                    if (characters[0].master.rarity == leaderSkill.conditionValue[i] &&
                        characters[1].master.rarity == leaderSkill.conditionValue[i] &&
                        characters[2].master.rarity == leaderSkill.conditionValue[i])
                    {
                        count++;
                    }
                    break;

                case 19:
                    bool isExists = false;
                    for (int r = 0; r < characters.Count; r++)
                    {
                        if (characters[r].characterId == (int)leaderSkill.conditionValue[i])
                        {
                            isExists = true;
                            break;
                        }
                    }
                    if (isExists)
                    {
                        count++;
                    }
                    break;
                }
            }

            // 条件判定.
            if (count == 2)
            {
                // Exactly two conditions must hold, and the float effect value is cut to an int,
                // so 2.0 gives 2.
                return (int)leaderSkill.effectValue;
            }
            return 0;
        }
    }
}
