/*
 * Fills in one mission row and shows whether it is achieved. Init sets the mission text, the
 * reward count and either an item or a character icon, then calls SetAchieveMission, which dims
 * the row and shows getIcon once the mission is achieved. Init must run before the other methods,
 * because its first call captures the placeholder texts used for empty rows. OnClickItemIcon opens
 * a speech balloon that closes itself three seconds later.
 */
using Game.Core.Data;
using UnityEngine;
using UnityEngine.UI;
using System;


public class Mission : MonoBehaviour {

    /// <summary>
    /// Digit slots run from the highest place at index 0 to the ones place at the last index, and
    /// SetItemCount never hides the last slot.
    /// </summary>
    [SerializeField]    
    private Image[] numImages = new Image[5];

    [SerializeField]
    private Text missionName;
    [SerializeField]
    private Text rewardCount;
    [SerializeField]
    private Image textFrameImage;
    [SerializeField]
    private Image itemFrameImage;
    [SerializeField]
    private Image rewardImage;
    [SerializeField]
    private Image characterImage;
    [SerializeField]
    private GameObject getIcon;
    [SerializeField]
    private GameObject balloon;
    [SerializeField]
    private Text balloonText;
    [SerializeField]
    private GameObject numWindow;
    [SerializeField]
    private Sprite[] medalSprites;


    [SerializeField]
    private UnityEngine.UI.Image medalImage;

    [SerializeField]
    private Sprite[] numberSprites = new Sprite[10];

    private readonly Color DarkColor = new Color(0.5f, 0.5f, 0.5f);

    private string defaultMissionName;

    private string defaultRewardCount;

    private bool isInit;

    private Action onClickItemIcon;


    // Use this for initialization
    public void Init(string missionName, bool isAchieved, int rewardId, int rewardCount, int kind = 1, string speechBalloon = "", Action onClickItemIcon = null) {

        this.onClickItemIcon = onClickItemIcon;

        // Inspector texts are read only on the first Init, before any mission text overwrites
        // them, so later calls for empty slots can restore them.
        if (!isInit)
        {
            this.defaultMissionName = this.missionName.text;
            if (this.rewardCount != null)
            {
                this.defaultRewardCount = this.rewardCount.text;
            }
            isInit = true;
        }

        // A reward id of zero or below marks an empty slot: the placeholders come back, both icons
        // and the digit window are hidden, and the row shows as not achieved.
        if (rewardId <= 0)
        {
            this.missionName.text = this.defaultMissionName;
            if (this.rewardCount == null)
            {
                SetItemCount(0);
            }
            else
            {
                this.rewardCount.text = defaultRewardCount;
            }
            this.rewardImage.gameObject.SetActive(false);
            this.characterImage.gameObject.SetActive(false);
            SetAchieveMission(false);
            numWindow.SetActive(false);
        }
        else
        {
            numWindow.SetActive(true);
            if (balloonText != null)
            {
                balloonText.text = speechBalloon;
            }
            this.missionName.text = missionName;
            // With no count Text, the count is drawn as digit sprites; otherwise it is written as
            // text, so 30 becomes "×30".
            if (this.rewardCount == null)
            {
                SetItemCount(rewardCount);
            }
            else
            {
                this.rewardCount.text = "×" + rewardCount.ToString();
            }

            // Any kind other than 1 or 2 leaves both icon objects as they were.
            switch (kind) {
            case 1:
                Sprite rewardImage = AssetData.GetItemIcon(rewardId);
                this.rewardImage.gameObject.SetActive(true);
                this.characterImage.gameObject.SetActive(false);
                this.rewardImage.sprite = rewardImage;
                break;
            case 2:
                Sprite characterImage = AssetData.GetCharacterIcon(rewardId);
                this.rewardImage.gameObject.SetActive(false);
                this.characterImage.gameObject.SetActive(true);
                this.characterImage.sprite = characterImage;
                this.characterImage.SetNativeSize();
                break;
            }
            SetAchieveMission(isAchieved);
        }
    }

    /// <summary>
    /// An achieved row gets a bright medal (sprite index 1) with dimmed frames, icons and digits; a
    /// row that is not achieved gets the reverse, with sprite index 0.
    /// </summary>
    public void SetAchieveMission(bool isAchieved)
    {
        this.medalImage.color = isAchieved ? Color.white : DarkColor;
        this.textFrameImage.color = isAchieved ? DarkColor : Color.white;
        this.itemFrameImage.color = isAchieved ? DarkColor : Color.white;
        this.rewardImage.color = isAchieved ? DarkColor : Color.white;
        this.characterImage.color = isAchieved ? DarkColor : Color.white;

        medalImage.sprite = medalSprites[isAchieved ? 1 : 0];

        // includeInactive is not passed, so only digit Images that are active right now are
        // recolored.
        Image[] images = numWindow.GetComponentsInChildren<Image>();
        foreach (Image image in images)
        {
            image.color = isAchieved ? DarkColor : Color.white;
        }

        getIcon.SetActive(isAchieved);
    }

    public void OnClickItemIcon(){
        if (balloon != null){
            if (onClickItemIcon != null)
            {
                onClickItemIcon();
            }
            balloon.SetActive(true);
            // Dropping any pending hide lets each tap restart the three-second timer.
            this.CancelInvoke();
            Invoke("InactiveItemName", 3f);
        }
    }

    void OnEnable()
    {
        if (balloon != null){
            balloon.SetActive(false);
        }
    }

 private void InactiveItemName()
    {
        balloon.SetActive(false);
    }

    /// <summary>
    /// Slot i is shown only when num reaches 10^(N-1-i), where N is numImages.Length. With five
    /// slots and num 305, slots 0 and 1 stay hidden, and slots 2 to 4 show 3, 0 and 5.
    /// </summary>
    private void SetItemCount(int num){
        for (int i = 0; i < numImages.Length - 1; i++)
        {
            numImages[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < numImages.Length - 1; i++)
        {
            numImages[i].gameObject.SetActive(num >= Mathf.Pow(10, numImages.Length - i - 1));
        }

        for (int i = 0; i < numImages.Length; i++)
        {
            // Extra high digits are lost, so 123456 on five slots shows 23456.
            numImages[i].sprite = numberSprites[(num / (int)Mathf.Pow(10, numImages.Length - i - 1)) % 10];
        }
    }
}
