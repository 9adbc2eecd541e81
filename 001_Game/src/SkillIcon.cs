/*
 * Picks the icon sprite for a skill. Skills with animation type 20 get the special sprite. Others
 * use the effect type at the index CharacterUtil returns: that 1-based type selects an entry in
 * iconTypes, and that enum value minus one selects the sprite. For example, effect type 3 maps to
 * RECOVER, then to iconSprites[(int)RECOVER - 1].
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SkillIcon : MonoBehaviour {
    [SerializeField]
    private Image iconImage = null;
    [SerializeField]
    private List<Sprite> iconSprites = new List<Sprite>(7);

    /// <summary>
    /// Animation type that bypasses the effect table and uses the special sprite.
    /// </summary>
    private const int specialSkillId = 20;

    /// <summary>
    /// スキルの効果アイコンタイプと、スキル効果IDから取得したアイコンタイプを紐づける
    /// </summary>
    private readonly SkillMaster.IconType[] iconTypes = new SkillMaster.IconType[]{
        SkillMaster.IconType.SPIN,
        SkillMaster.IconType.OJAMA,
        SkillMaster.IconType.RECOVER,
        SkillMaster.IconType.STATUS_UP,
        SkillMaster.IconType.STATUS_UP,
        SkillMaster.IconType.STATUS_UP,
        SkillMaster.IconType.BARRIER,
        SkillMaster.IconType.OJAMA,
        SkillMaster.IconType.OJAMA,
        SkillMaster.IconType.OJAMA,
        SkillMaster.IconType.OJAMA,
        SkillMaster.IconType.CHARGE,
        SkillMaster.IconType.OJAMA,
        SkillMaster.IconType.OJAMA,
        SkillMaster.IconType.RECOVER,
        SkillMaster.IconType.OJAMA,
        SkillMaster.IconType.OJAMA,
        SkillMaster.IconType.OJAMA,
        SkillMaster.IconType.OJAMA,
        SkillMaster.IconType.SPECIAL,
        SkillMaster.IconType.OJAMA,
        SkillMaster.IconType.BARRIER,
        SkillMaster.IconType.SPECIAL,
        SkillMaster.IconType.RECOVER,
        SkillMaster.IconType.RECOVER,
        SkillMaster.IconType.SPECIAL
    };

    /// <summary>
    /// アイコン情報をセットする
    /// </summary>
    public void SetIcon(SkillMaster skill)
    {
        if (skill.animationType != specialSkillId)
        {
            int iconIndex = Game.Util.CharacterUtil.GetLastSkillEffetctIndex(skill);
            // Both lookups are 1-based, so effect types must lie from 1 to 26 and every enum value
            // used must match a sprite slot.
            iconImage.sprite = iconSprites[(int)iconTypes[skill.type[iconIndex]-1] - 1];
        }
        else
        {
            // Slot 6 is the seventh sprite, which the list's initial capacity of 7 allows for.
            iconImage.sprite = iconSprites[6];
        }
    }
}
