/*
 * Shows the active racer's speed as four integer digits and two decimal digits built from digit
 * sprites, and runs an over-meter animation while the racer is at or above its maximum speed.
 * Nothing is drawn until SetTarget supplies a player. From then on, Update rebuilds every digit
 * and the over state each frame.
 */
using UnityEngine;

namespace Race.Ui
{
public class SpeedView : MonoBehaviour
{
    private Player      player;
    [SerializeField]
    private Animator    meterAnimator;
    [SerializeField]
    private UnityEngine.UI.Image[]    integerImages     = new UnityEngine.UI.Image[4];
    [SerializeField]
    private UnityEngine.UI.Image[]    fewImages         = new UnityEngine.UI.Image[2];
    [SerializeField]
    private Sprite[]    numberSprites   = new Sprite[10];

    private int         integer;
    private int         few;
    private bool        isCurrentOver;

    void Start()
    {
        this.isCurrentOver = false;
        SetVisibleOver(this.isCurrentOver);
    }



    void Update()
    {
        if (this.player != null)
        {   UpdateSpeed();
        }
    }



    public void SetTarget(Player player)
    {
        this.player = player;
    }



    private void UpdateSpeed()
    {
        var c = this.player.GetActiveRacer();

        // Example with a scaled speed of 123.45: the thousands digit is hidden, the hundreds and
        // tens digits are shown, and the sprites read 0,1,2,3. The ones digit is never hidden.
        float speed = c.totalSpeed * SettingMaster.Get<float>("SPEED_METER_SCALE");
        integerImages[0].gameObject.SetActive(speed > 1000);
        integerImages[1].gameObject.SetActive(speed > 100);
        integerImages[2].gameObject.SetActive(speed > 10);

        integerImages[0].sprite = numberSprites[(int)speed / 1000 % 10];
        integerImages[1].sprite = numberSprites[(int)speed / 100 % 10];
        integerImages[2].sprite = numberSprites[(int)speed / 10 % 10];
        integerImages[3].sprite = numberSprites[(int)speed / 1 % 10];

        // The fraction digits come from shifting the value. 123.45*10 = 1234.5, and mod 10 gives
        // 4.5, which is cast to 4. Times 100 gives 5.
        fewImages[0].sprite     = numberSprites[(int)((speed * 10) % 10)];
        fewImages[1].sprite     = numberSprites[(int)((speed * 100) % 10)];

        // The ratio uses the unscaled totalSpeed, so SPEED_METER_SCALE affects only the digits and
        // not when the meter counts as over.
        var over                = c.totalSpeed / c.info.speedMax;
        var isVisible           = over >= 1;
        SetVisibleOver(isVisible);
    }


    public void SetVisibleOver(bool b)
    {
        // The animator is touched only when the over state flips, so a steady state does not keep
        // rewinding the clip.
        if (this.isCurrentOver == b)
        {   return;
        }
        SetOverMeterAnimationState(b);
        this.isCurrentOver = b;
    }

    private void SetOverMeterAnimationState(bool isPlay)
    {
        // A speed of 0 holds the clip on its first frame instead of stopping the animator. Play
        // always rewinds to normalized time 0.
        meterAnimator.speed  = isPlay ? 1f : 0f;
        meterAnimator.Play("SpeedMeterOver", 0, 0);
    }
}
}
