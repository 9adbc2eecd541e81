/*
 * Dialog offering arena stamina recovery paid with either an item or diamonds. Each time it is
 * enabled, it reads the player's holdings and the two required amounts from SettingMaster. For
 * each option it shows "owned /needed", turns the owned count red when short, hides the checkmark
 * and disables that option's button. When diamonds are short it sets the common menu's
 * diamond-button focus, and OnDisable clears that focus.
 */
using Game.Core.Data;
using UnityEngine;
using UnityEngine.UI;

public class RewardWarning : YesNoDialog
{
    #region INSPECTOR_FIELDS

    [SerializeField]
    private Text creditCardCount;
    [SerializeField]
    private Text piyoDiamondCount;
    [SerializeField]
    private Text needCreditCardCount;
    [SerializeField]
    private Text needPiyoDiamondCount;
    [SerializeField]
    private GameObject creditCardCheckmark;
    [SerializeField]
    private GameObject piyoDiamondCheckmark;
    [SerializeField]
    private Button useCreditCardButton;
    [SerializeField]
    private Button usePiyoDiamondButton;
    [SerializeField]
    private Button yesButton;
    [SerializeField]
    private Button noButton;

    #endregion

    private void OnEnable()
    {
        this.UpdateText();
    }

    public void UpdateText()
    {
        var playerData = UserData.GetPlayerData();

        // An item missing from itemData counts as zero owned.
        bool isCreditItem = playerData.itemData.ContainsKey(900401);
        // Both required amounts come from SettingMaster on every refresh rather than being cached.
        int needCreditCount = SettingMaster.Get<int>("num_creca_4_recover_arena_stamina");
        int needPiyoDiamondCount = SettingMaster.Get<int>("num_diamond_4_recover_arena_stamina");
        int creditCount = 0;
        if (isCreditItem)
        {
            creditCount = playerData.itemData[900401].count;
        }

        // For example, owning 2 with 3 needed gives false, so the count turns red, the checkmark
        // hides and the button is disabled. Equal amounts count as enough.
        bool isEnoughCredit = (creditCount >= needCreditCount);
        bool isEnoughPiyoDiamond = (playerData.diamond >= needPiyoDiamondCount);

        this.creditCardCount.text = creditCount.ToString();
        this.piyoDiamondCount.text = playerData.diamond.ToString();
        // Rendered beside the owned count, e.g. "2" followed by "/3".
        this.needCreditCardCount.text = "/" + needCreditCount;
        this.needPiyoDiamondCount.text = "/" + needPiyoDiamondCount;
        // Short amounts are red; otherwise the text uses a fixed custom color.
        this.creditCardCount.color = !isEnoughCredit ? Color.red : new Color(0.289f, 0.171f, 0.082f);
        this.piyoDiamondCount.color = !isEnoughPiyoDiamond ? Color.red : new Color(0.289f, 0.171f, 0.082f);
        this.creditCardCheckmark.SetActive(isEnoughCredit);
        this.piyoDiamondCheckmark.SetActive(isEnoughPiyoDiamond);
        this.useCreditCardButton.interactable = isEnoughCredit;
        this.usePiyoDiamondButton.interactable = isEnoughPiyoDiamond;

        // Only sets the focus; OnDisable is the only place here that clears it.
        if (!isEnoughPiyoDiamond)
        {
            CommonMenuScene.SetFocusDiamondButton(true);
        }
    }

    public void OnDisable()
    {
        CommonMenuScene.SetFocusDiamondButton(false);
    }
}
