/*
 * Runs a timed effect on its GameObject. Init records the start time and duration, activates the
 * object and starts a sound effect. Update calls Delete once the duration has passed. Delete runs
 * the end callback, stops the sound, optionally disables the object and removes this component,
 * and resets the tag. A startTime of 0 means the effect is not running.
 */
using UnityEngine;

public class StateEffect : MonoBehaviour
{
    float limitTime, startTime;
    bool isEndClear;
    System.Action endAct;
    System.Action<Character> hitAct;
    AudioSource audioSource;
    bool isGood;

    /// <summary>
    /// 演出の初期化
    /// </summary>
    /// <param name="isEndClear">終了（タイムアウトまたは解除）時にDeleteする</param>
    /// <param name="isAttackFlag">攻撃エフェクトか否か。攻撃エフェクトならtagにAttackEffectを付与する。</param>
    public void Init(float limitTime, string seName = null, System.Action endAct = null, bool isEndClear = true, bool isAttackFlag = false, System.Action<Character> hitAct = null, bool isGood = false)
    {
        startTime = Time.time;
        this.limitTime = limitTime;
        this.endAct = endAct;
        this.hitAct = hitAct;
        this.isEndClear = isEndClear;
        this.isGood = isGood;
        gameObject.SetActive(true);
        // The returned source is kept so that Delete or OnDisable can stop the sound.
        audioSource = Game.Sound.SoundPlayer.PlaySe(seName, true);

        if (isAttackFlag)
        {
            gameObject.tag = "AttackEffect";
        }
    }

    void Update()
    {
        if (startTime == 0f) { return; }
        // The comparison is strictly greater; for example, limit 2 started at time 10 ends on the
        // first frame after 12.
        if((Time.time - startTime) > limitTime)
        {
            Delete();
        }
    }

    public void Delete()
    {
        if(endAct != null)
        {
            endAct();
        }

        if (audioSource != null)
		{
			audioSource.Stop();
			audioSource = null;
		}
		
        if (isEndClear)
        {
            gameObject.SetActive(false);
            // Only this component is removed; the GameObject stays, disabled.
            Destroy(this);
        }

        // These are reset even when isEndClear is false, so Update stops calling Delete and an
        // AttackEffect tag is undone.
        startTime = 0f;
        gameObject.tag = "Effect";
    }

    public void Hit(Character target)
    {
        hitAct(target);
    }
    
    void OnDisable()
    {
        // Stops the sound whenever the object is disabled, including by Delete.
        if (audioSource != null)
		{
			audioSource.Stop();
			audioSource = null;
		}
    }

    public bool IsGood
    {
        get
        {
            return isGood;
        }
    }
}
