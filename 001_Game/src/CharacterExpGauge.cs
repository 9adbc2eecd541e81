/*
 * Draws a character's experience gauge: level digits, current and maximum experience digits,
 * rarity stars, a ten-segment bar, and the level-up and evolution icons. Init stores the level and
 * experience values in fields and draws the starting state through SetLevel, SetExpGauge,
 * SetExpNumber and SetRarity; the CharacterData overload derives those values from master data.
 * GainExp is a coroutine that waits, shows the "+N" balloon and effect, then redraws with the gain
 * added. Skip jumps straight to that end state and sets isSkip, so a GainExp still waiting stops
 * early. Init must run first, because the gain methods read nowExp, level, maxLevel and maxExp.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// キャラクター経験値ゲージ
/// </summary>
public class CharacterExpGauge : MonoBehaviour
{
    /// <summary>
    /// レベルアップアイコン
    /// </summary>
    [SerializeField]
    private Animator levelUpIcon;

    /// <summary>
    /// 限界突破アイコン
    /// </summary>
    [SerializeField]
    private Animator evolutionIcon;

    /// <summary>
    /// 加算ふきだし
    /// </summary>
    [SerializeField]
    private Animator plusBalloon;

    /// <summary>
    /// 加算する数値
    /// </summary>
    [SerializeField]
    private Text plusText;

    /// <summary>
    /// 加算エフェクト
    /// </summary>
    [SerializeField]
    private GameObject plusEffect;

    /// <summary>
    /// 数値を表すイメージのコンテナ
    /// </summary>
    [SerializeField]
    private GameObject numberImages;

    /// <summary>
    /// レベル値を表すイメージ列
    /// </summary>
    [SerializeField]
    private Image[] levelNumberImages = new Image[2];

    /// <summary>
    /// 経験値値を表すイメージ列
    /// 経験値上限が3桁以上になる可能性もあるので3桁分用意する
    /// </summary>
    [SerializeField]
    private Image[] expNumberImages = new Image[3];

    /// <summary>
    /// 経験値上限値を表すイメージ列
    /// </summary>
    [SerializeField]
    private Image[] maxExpNumberImages = new Image[3];

    /// <summary>
    /// 累計経験値表示コンテナ
    /// </summary>
    [SerializeField]
    private GameObject totalExpMaxImage;

    /// <summary>
    /// レア度を表すイメージ列
    /// </summary>
    [SerializeField]
    private Image[] rarityStarImages = new Image[5];

    /// <summary>
    /// 経験値ゲージを表すイメージ列
    /// </summary>
    [SerializeField]
    private Image[] expBars = new Image[10];

    /// <summary>
    /// 経験値加算予定相当ゲージを表すイメージ列
    /// </summary>
    [SerializeField]
    private Image[] expGainBars = new Image[10];

    /// <summary>
    /// 経験値ゲージを表すオブジェクト
    /// </summary>
    [SerializeField]
    private GameObject expBar;

    /// <summary>
    /// 経験値加算予定相当ゲージを表すオブジェクト
    /// </summary>
    [SerializeField]
    private GameObject expGainBar;

    /// <summary>
    /// レインボー経験値ゲージを表すオブジェクト
    /// </summary>
    [SerializeField]
    private GameObject expRainbowBar;

    /// <summary>
    /// 経験値上限ゲージを表すオブジェクト
    /// </summary>
    [SerializeField]
    private GameObject expMaxBar;

    /// <summary>
    /// 経験値ゲージ
    /// </summary>
    [SerializeField]
    private GameObject expGauge;

    /// <summary>
    /// キャラクターレベル表示
    /// </summary>
    [SerializeField]
    private GameObject characterLevel;

    /// <summary>
    /// レベル表示用スプライト列
    /// </summary>
    [SerializeField]
    private Sprite[] levelNumberSprites = new Sprite[10];

    /// <summary>
    /// 経験値表示用スプライト列
    /// </summary>
    [SerializeField]
    private Sprite[] expNumberSprites = new Sprite[10];

    /// <summary>
    /// キャラクターのレベル
    /// </summary>
    private int level;

    /// <summary>
    /// 最大レベル
    /// </summary>
    private int maxLevel;

    /// <summary>
    /// 今現在の経験値
    /// </summary>
    private int nowExp;

    /// <summary>
    /// 経験値上限
    /// </summary>
    private int maxExp;

    /// <summary>
    /// 累計経験値
    /// </summary>
    private int totalExp;

    /// <summary>
    /// 累計経験値上限
    /// </summary>
    private int totalMaxExp;

    /// <summary>
    /// 表示する経験値の最終着地点
    /// </summary>
    private int lastExp = -1;

    /// <summary>
    /// 表示する累計経験値の最終着地点
    /// </summary>
    private int lastTotalExp = -1;

    /// <summary>
    /// 演出を表示し終わった状態かどうか
    /// </summary>
    private bool isSkip;

    // 進化可能かどうか
    private bool evolvable;

    // 進化先のマスターデータ
    private CharacterMaster evolutionMaster;

    /// <summary>
    /// 経験値加算予定ゲージの最大レベルの際の色(緑)
    /// </summary>
    private readonly Color maxExpColor = new Color(0.4f, 1f, 0.4f);

    /// <summary>
    /// 経験値加算演出の待ち時間(秒)
    /// </summary>
    private const float gainExpWaitTime = 0.5f;

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="level">The level.</param>
    /// <param name="maxLevel">The max level.</param>
    /// <param name="exp">The exp.</param>
    /// <param name="maxExp">The max exp.</param>
    /// <param name="totalExp">The total exp.</param>
    /// <param name="totalMaxExp">The total max exp.</param>
    /// <param name="rarity">The rarity.</param>
    /// <param name="isTraining">if set to <c>true</c> [is training].</param>
    public void Init(int level, int maxLevel, int exp, int maxExp, int totalExp,
        int totalMaxExp, int rarity, bool isTraining = false, bool isEvolutioin = false, bool evolvable = false)
    {
        // nowExp keeps the amount from before any gain; later methods add a gain to it and compare
        // against it, and nothing after Init changes it.
        nowExp = exp;
        this.level = level;
        this.maxLevel = maxLevel;
        this.maxExp = maxExp;
        this.totalExp = totalExp;
        this.totalMaxExp = totalMaxExp;
        this.evolvable = evolvable;
        // These two references may be left unassigned in the inspector, and Init checks for that;
        // GainExp and Skip use them without such a check.
        if (plusEffect != null)
        {
            plusEffect.SetActive(false);
        }
        if (plusBalloon != null)
        {
            plusBalloon.gameObject.SetActive(false);
        }

        SetLevel(level);
        SetExpGauge(level, maxLevel, exp, maxExp, isTraining, isEvolutioin);
        SetExpNumber(level, maxLevel, exp, maxExp, totalExp, totalMaxExp);
        SetRarity(rarity);
    }

    public void Init(CharacterData data)
    {
        var charaMaster = data.master;
        var isMaxLevel = (data.level == charaMaster.levelMax);
        // Total experience counts full earlier levels plus the current level's progress, e.g.
        // expPerLevel 20, level 3, exp 5 gives 20*2+5 = 45.
        var totalExp = charaMaster.expPerLevel * (data.level - 1) + data.exp;
        // A positive evolutionLevel marks the character as already evolved, which keeps the
        // evolution icon hidden at max level.
        var isEvolutioin = (data.master.evolutionLevel > 0);
        var isTraining = (data.trainingCourseId > 0);
        // isMaxLevel is passed as evolvable, so the evolution icon can only appear when the
        // character is at its level cap; totalMaxExp is levelMax times expPerLevel, e.g. 10*20 =
        // 200.
        Init(
            data.level,
            charaMaster.levelMax,
            data.exp,
            charaMaster.expPerLevel,
            totalExp,
            charaMaster.levelMax * charaMaster.expPerLevel,
            charaMaster.rarity,
            isTraining,
            isEvolutioin,
            isMaxLevel
        );
    }

    public void InitFriend(int rare)
    {
        // Draws the gauge with fixed numbers, and only rarity varies; exp 10 is below maxExp 20,
        // so the bar branch runs and all ten segments light, because each segment stands for one
        // point.
        Init(1, 99, 10, 20, 100, 1000, rare, false, false, false);
    }

    /// <summary>
    /// 経験値ゲージの状態をセットする(ゲインイメージもふくめて)
    /// </summary>
    /// <param name="level">The level.</param>
    /// <param name="maxLevel">The max level.</param>
    /// <param name="exp">The exp.</param>
    /// <param name="maxExp">The max exp.</param>
    /// <param name="isTraining">if set to <c>true</c> [is training].</param>
    /// <param name="isEvolutioin"></param>
    /// <param name="isSkip"></param>
    private void SetExpGauge(int level, int maxLevel, int exp, int maxExp, bool isTraining, bool isEvolutioin = false, bool isSkip = false)
    {
        // アイコンは全て非表示にする
        SetActiveIcon(levelUpIcon, false);
        // Both icons start hidden, and each branch below turns on only the one it needs.
        SetActiveIcon(evolutionIcon, false);

        // レベル最大の場合
        if (level == maxLevel)
        {
            expBar.SetActive(false);
            expGainBar.SetActive(false);
            expMaxBar.SetActive(false);
            // At the level cap only the rainbow bar is shown, whatever the experience values are.
            expRainbowBar.SetActive(true);

            SetActiveIcon(levelUpIcon, false);
            if (!isEvolutioin)
            {
                // The evolution icon appears only when evolvable was true at Init and the
                // evolution flag is false.
                SetActiveIcon(evolutionIcon, evolvable);
            }
        }
        else
        {
            expRainbowBar.SetActive(false);

            // 経験値最大ではない場合
            if (exp < maxExp)
            {
                // In this branch segment i lights when i < exp, so exp 4 lights segments 0 to 3.
                // Gain segments light only when the isSkip argument is true, and they cover
                // indices from nowExp up to exp; for example, nowExp 2 and exp 5 light indices 2,
                // 3 and 4.
                expBar.SetActive(true);
                expGainBar.SetActive(true);
                expMaxBar.SetActive(false);
                numberImages.SetActive(true);
                SetActiveIcon(levelUpIcon, false);
                SetActiveIcon(evolutionIcon, false);

                // 経験値表示を反映する
                for (int i = 0; i < expBars.Length; ++i)
                {
                    // エンハンス・限界突破など経験値が変わった際も本来のゲージを出力
                    expBars[i].enabled = (i < exp);

                    // 獲得経験値分は加算ゲージで表示を直接いれる
                    expGainBars[i].enabled = (isSkip && i >= nowExp && i < exp);
                }
            }
            // 経験値が最大の場合
            else
            {
                expBar.SetActive(false);
                expGainBar.SetActive(false);
                expMaxBar.SetActive(true);
                numberImages.SetActive(true);
                // The level-up icon is hidden when isTraining is true. Its animation runs only
                // when nowExp < maxExp, meaning the bar became full through a gain; a bar already
                // full at Init shows a still icon.
                SetActiveIcon(levelUpIcon, !isTraining, nowExp < maxExp);
                SetActiveIcon(evolutionIcon, false);
            }
        }
    }

    /// <summary>
    /// 数値表示に関する部分を設定する
    /// </summary>
    /// <param name="level">The level.</param>
    /// <param name="maxLevel">The max level.</param>
    /// <param name="exp">The exp.</param>
    /// <param name="maxExp">The max exp.</param>
    /// <param name="totalExp">The total exp.</param>
    /// <param name="totalMaxExp">The total max exp.</param>
    private void SetExpNumber(int level, int maxLevel, int exp, int maxExp, int totalExp, int totalMaxExp)
    {
        // MAX表示
        if (level == maxLevel)
        {
            // At the level cap the digit container is hidden and the MAX image takes its place.
            numberImages.SetActive(false);
            totalExpMaxImage.SetActive(true);
        }
        else
        {
            totalExpMaxImage.SetActive(false);

            // 経験値最大値の数値
            SetNumber(maxExp, maxExpNumberImages, expNumberSprites);
            // 現在の経験値
            SetNumber(exp, expNumberImages, expNumberSprites);

            // 累計経験値が上限なら数値の色を変える
            foreach (var cImage in expNumberImages)
            {
                // The current-experience digits turn green only when the total exactly equals the
                // total cap.
                cImage.color = (totalExp == totalMaxExp) ? maxExpColor : Color.white;
            }
        }
    }

    /// <summary>
    /// レア度の表示を設定する
    /// </summary>
    /// <param name="rarity">Rarity.</param>
    private void SetRarity(int rarity)
    {
        for (var i = 0; i < rarityStarImages.Length; i++)
        {
            // Rarity 3 enables the first three stars; values of 0 or less show none, and values
            // above the array length show all.
            rarityStarImages[i].enabled = (i < rarity);
        }
    }

    /// <summary>
    /// レベルの表示を設定する
    /// </summary>
    /// <param name="level">Level.</param>
    private void SetLevel(int level)
    {
        // 100以上は99として表示する
        if (level > 99)
        {
            // Only two level digit images exist, so a level of 100 or more would lose its hundreds
            // digit without this clamp.
            level = 99;
        }

        SetNumber(level, levelNumberImages, levelNumberSprites);
    }

    /// <summary>
    /// 数値表示部の設定
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="images">The images.</param>
    /// <param name="sprites">The sprites.</param>
    private void SetNumber(int value, Image[] images, Sprite[] sprites)
    {
        // Only arrays of length 2 or 3 are drawn; any other length leaves the images unchanged.
        // The value must not be negative, because a negative remainder would index outside
        // sprites.
        var len = images.Length;
        if (len == 3)
        {
            // Higher digits are hidden rather than shown as zero: 7 shows one digit, while 123
            // picks sprites 1, 2 and 3. Values over 999 wrap, so 1234 shows 234.
            images[1].gameObject.SetActive(value > 9);
            images[2].gameObject.SetActive(value > 99);
            images[2].sprite = sprites[value / 10 / 10 % 10];
            images[1].sprite = sprites[value / 10 % 10];
            images[0].sprite = sprites[value % 10];
        }
        else if (len == 2)
        {
            images[1].gameObject.SetActive(value > 9);
            images[1].sprite = sprites[value / 10 % 10];
            images[0].sprite = sprites[value % 10];
        }
    }

    /// <summary>
    /// 経験値加算ゲージが0に到達した際に呼ばれるハンドラ
    /// 獲得経験値を表示に反映する
    /// 進化の場合もこれを呼ぶ
    /// </summary>
    /// <param name="gainValue">Gain value.</param>
    public void SetGainExp(int gainValue)
    {
        // 最終的な値をセットしておく
        lastExp = nowExp + gainValue;
        // lastTotalExp is set only here. SetResultGainExp reads it as well, and it stays -1 until
        // this method runs, so the green digit colour cannot appear before then.
        lastTotalExp = totalExp + gainValue;

        // The fifth argument fills isTraining, not isSkip, so the level-up icon stays hidden and
        // the gain segments stay off.
        SetExpGauge(level, maxLevel, lastExp, maxExp, true);
        SetExpNumber(level, maxLevel, lastExp, maxExp, lastTotalExp, totalMaxExp);
    }

    private void SetResultGainExp(int gainValue)
    {
        lastExp = nowExp + gainValue;

        // Because nowExp is fixed at Init, repeated calls do not accumulate: lastExp is always
        // nowExp plus this one gain.
        SetExpGauge(level, maxLevel, lastExp, maxExp, true);
        SetExpNumber(level, maxLevel, lastExp, maxExp, lastTotalExp, totalMaxExp);
    }

    /// <summary>
    /// enabledAnimation defaults to false, so callers get a still icon unless they ask for motion.
    /// </summary>
    private void SetActiveIcon(Animator animator, bool b, bool enabledAnimation = false)
    {
        if (animator == null)
        {
            return;
        }

        // A missing animator is ignored, so both icons are optional.
        animator.enabled = enabledAnimation;
        animator.gameObject.SetActive(b);
    }
 
	public IEnumerator GainExp(int gainValue)
    {
        // The wait comes before the skip check, so a Skip during this half second cancels the SE,
        // the balloon and the final redraw.
        yield return new WaitForSeconds(gainExpWaitTime);

        // Skip後にSE流れないようにする
        if (isSkip)
        {
            // Ending here leaves the state drawn by Skip in place instead of redrawing over it.
            yield break;
        }

        // 直接数値を与えられた場合に演出する
        if (gainValue > 0)
        {
            // A gain of zero or less plays no SE and shows no balloon, but the gauge is still
            // redrawn after the second wait.
            Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_FARM_EX01);

            // gm_exp_get
            plusEffect.SetActive(true);
            plusBalloon.gameObject.SetActive(true);
            plusText.text = "+" + gainValue;
        }

        // もういちぼしばし
        yield return new WaitForSeconds(0.5f);

        // 増加し終わったら演出で確定しない部分を終了させる
        SetResultGainExp(gainValue);
        yield break;
    }

    /// <summary>
    /// The return value tells the caller whether this call started the SE, so the caller can avoid
    /// playing it twice.
    /// </summary>
    public bool Skip(int gainValue, bool playSe)
    {
        // 残りの演出を消化する
        isSkip = true;
        bool isSeStart = false;

        // 進化などはlastExpはスタートで設定してないので、ここで設定する
        if (lastExp == -1)
        {
            // -1 means SetGainExp has not run; if it has, its lastExp is kept even when gainValue
            // differs.
            lastExp = nowExp + gainValue;
        }

        if (gainValue > 0)
        {
            if (playSe)
            {
                Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_FARM_EX01);
                isSeStart = true;
            }
            // gm_exp_get
            plusEffect.SetActive(true);
            plusBalloon.gameObject.SetActive(true);
            plusText.text = "+" + gainValue;
        }
        SetExpGauge(level, maxLevel, lastExp, maxExp, true);
        // The plain totalExp is passed here, so the green colour reflects the total from before
        // the gain.
        SetExpNumber(level, maxLevel, lastExp, maxExp, totalExp, totalMaxExp);

        return isSeStart;
    }

    /// <summary>
    /// Toggles every part together without checking level or experience, so passing true shows the
    /// normal, full, rainbow and max bars at the same time.
    /// </summary>
    public void setActiveExp(bool bActive)
    {
        characterLevel.SetActive(bActive);
        numberImages.SetActive(bActive);
        expGauge.SetActive(bActive);
        expBar.SetActive(bActive);
        expGainBar.SetActive(bActive);
        expMaxBar.SetActive(bActive);
        expRainbowBar.SetActive(bActive);

        // The icons are shown or hidden here with animation turned off.
        SetActiveIcon(levelUpIcon, bActive, false);
        SetActiveIcon(evolutionIcon, bActive, false);
    }
}
