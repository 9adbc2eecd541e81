/*
 * Switches a race HUD panel between the progress bar and the ranking view on each tap, locks it on
 * the progress bar once the race ends, and passes the time-up flag to both views.
 */
using UnityEngine;
using UnityEngine.UI;

public class RaceInfoPanel : MonoBehaviour
{
    [SerializeField]
    private Race.Ui.RaceBar raceBar;
    [SerializeField]
    private RankerView rankerView;
    [SerializeField]
    private Button button;

    void Start()
    {
    }

    void Update()
    {
    }

    public void Init()
    {
        // Both the panel's own Button and the serialized button are re-enabled, and the progress
        // bar is shown first.
        GetComponent<Button>().interactable = true;
        this.button.interactable = true;
        raceBar.gameObject.SetActive(true);
        rankerView.gameObject.SetActive(false);
    }

    public void OnClickChange()
    {
        bool raceBarActive = raceBar.gameObject.activeSelf;
        Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_BUTTON02, false);
        raceBar.gameObject.SetActive(!raceBarActive);
        // The two views always swap, so exactly one of them is active after a tap.
        rankerView.gameObject.SetActive(raceBarActive);
    }

    public void ChangeToRaceEndState()
    {
        raceBar.gameObject.SetActive(true);
        rankerView.gameObject.SetActive(false);
        GetComponent<Button>().interactable = false;
        this.button.interactable = false;
    }

    /// <summary>
    /// タイムアップのフラグをセットする
    /// </summary>
    /// <param name="flag">True:タイムアップ中 False:タイムアップ中ではない</param>
    public void setTimeUp(bool flag)
    {
        rankerView.setTimeUp(flag);
        raceBar.setTimeUp(flag);
    }
}
