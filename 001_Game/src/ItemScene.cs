/*
 * Item screen that downloads the player's items before it is shown, sorts them into six lists, and
 * switches between a category tab view and one category's scroll list. LoadAssets runs
 * RequestItemList, and ItemScrollCreator later reads those lists through getItemList and
 * getItemIcon when it is enabled. Tapping a category runs a coroutine that animates the button
 * out, opens the dialog, swaps the title and shows that category's scroll. Return or escape either
 * closes that dialog back to the tab view or leaves for the menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Game.Core.Net;
using Game.Core.Data;
using UnityEngine.UI;
using Base.Ui;
using Farm;

public class ItemScene : BaseMenuScene, IEscapeHandler
{
    [SerializeField]
    private Present.UI.Tab tab;

    [SerializeField]
    private GameObject[] titles;

    [SerializeField]
    private Button startButton;

    [SerializeField]
    private ScrollRect startScrollRect;

    [SerializeField]
    private ScrollRect[] scrollRects;

    [SerializeField]
    private ItemIconData[] ItemIcons;

    [SerializeField]
    private GameObject dialog;

    [SerializeField]
    private ButtonAnimationController button;

    [SerializeField]
    private GameObject arrows;

    /// <summary>
    /// Each list is keyed 0, 1, 2 and so on in the order items were added. ItemScrollCreator relies
    /// on this when it indexes by position.
    /// </summary>
    Dictionary<int, ItemInfo> mUseItem = new Dictionary<int, ItemInfo>();
    Dictionary<int, ItemInfo> mBonusItem = new Dictionary<int, ItemInfo>();
    Dictionary<int, ItemInfo> mMedalItem = new Dictionary<int, ItemInfo>();
    Dictionary<int, ItemInfo> mBuildupItem = new Dictionary<int, ItemInfo>();
    Dictionary<int, ItemInfo> mRaceItem = new Dictionary<int, ItemInfo>();
    Dictionary<int, ItemInfo> mEventItem = new Dictionary<int, ItemInfo>();

    /// <summary>
    /// The flag is true from the start of RequestItemList until the request finishes without an
    /// error. A failed request leaves it true.
    /// </summary>
    private bool mbInFirst = true;
    public bool IsInFirst
    {
        get{ return mbInFirst; }
    }

    public override IEnumerator LoadAssets()
    {
        yield return base.LoadAssets();
        ThrowException();

        yield return StartCoroutine(RequestItemList());
        ThrowException();
    }

    public override void OnActivate()
    {
        base.OnActivate();

        TickerController.SetTickerMessage(
            TickerMaster.SCREEN_MENU_ITEM,
            0,
            0);
    }

    public void OnClickReturn()
    {
        if (dialog.GetActive())
        {
            StartCoroutine(closeDialog());
        }
        else
        {
            StartCoroutine(backMenu());
        }
    }

    public bool OnEscape()
    {
        if (!IsActiveAndFront())
        {
            return false;
        }

        // Any active MessageBox under this scene, such as the item detail dialog, takes the key
        // instead. Returning false leaves the key unhandled here.
        var dialogs = this.GetComponentsInChildren<MessageBox>();

        if (dialogs.Length > 0)
        {
            return false;
        }

        OnClickReturn();

        return true;
    }

    void OnEnable()
    {
        renderObjectReset();
    }

    void OnDisable()
    {
        renderObjectReset();
    }

    /// <summary>
    /// Puts the screen back in its tab state: only the first title is shown, the tab is visible,
    /// and the dialog, arrows and every category scroll are hidden. It runs on both enable and
    /// disable, so the screen always opens in this state.
    /// </summary>
    void renderObjectReset()
    {
        for(int i = 0; i < titles.Length; i ++){
            titles[i].gameObject.SetActive(false);
        }
        titles[0].gameObject.SetActive(true);

        ActiveAnimationTitle();

        tab.gameObject.SetActive(true);
        dialog.SetActive(false);
        arrows.SetActive(false);

        allInactiveScroll();
    }

    void allInactiveScroll()
    {
        for (int i = 0; i < scrollRects.Length; i++)
        {
            scrollRects[i].gameObject.SetActive(false);
        }
    }

    private IEnumerator RequestItemList()
    {
        var con = new MemberItemsConnection();

        mbInFirst = true;
        con.Connect(true);

        while (!con.isDone)
        {
            yield return null;
        }

        MemberItemsResponse response = con.GetResponse();

        // The lists are cleared before the error check, so a failed request leaves all six empty
        // rather than holding old items.
        mUseItem.Clear();
        mBonusItem.Clear();
        mMedalItem.Clear();
        mBuildupItem.Clear();
        mRaceItem.Clear();
        mEventItem.Clear();

        if (!string.IsNullOrEmpty(con.error))
        {
            yield break;
        }

        int num = response.member_items.use.Length;
        ItemInfo oneData = null;
        int useCount=0;
        int bounusCount = 0;
        int i;

        for ( i = 0;i < num;i ++)
        {
            string id = response.member_items.use[i].item_id;

            ItemResponseData itemData;
            // Entries whose item_id has no record in response.items are skipped. Because keys come
            // from running counters, a skipped entry leaves no gap.
            if (!response.items.TryGetValue(id, out itemData))
            {
                continue;
            }

            oneData = new ItemInfo();
            // int.Parse throws a FormatException when the id or count is not an integer.
            oneData.itemId = int.Parse(id);
            oneData.itemNumber = int.Parse(response.member_items.use[i].item_num);
            oneData.itemName = itemData.name;
            oneData.itemDescription = itemData.content;

            // Kinds 4 and 5 go to the use list and every other kind goes to the bonus list. For
            // kinds 5, 2, 4 in that order, use gets keys 0 and 1 and bonus gets key 0.
            if (int.Parse(itemData.item_kind_id) == 5 || int.Parse(itemData.item_kind_id) == 4)
            {
                mUseItem.Add(useCount, oneData);
                useCount++;
            }
            else
            {
                mBonusItem.Add(bounusCount, oneData);
                bounusCount++;
            }
        }

        num = response.member_items.buildup.Length;
        for (i = 0; i < num; i++)
        {
            string id = response.member_items.buildup[i].item_id;

            ItemResponseData itemData;
            if (!response.items.TryGetValue(id, out itemData))
            {
                continue;
            }

            oneData = new ItemInfo();
            oneData.itemId = int.Parse(id);
            oneData.itemNumber = int.Parse(response.member_items.buildup[i].item_num);
            oneData.itemName = itemData.name;
            oneData.itemDescription = itemData.content;
            // The count before the add is the next free key, so keys run 0, 1, 2 and so on.
            mBuildupItem.Add(mBuildupItem.Count, oneData);
        }

        num = response.member_items.medal.Length;
        for (i = 0; i < num; i++)
        {
            string id = response.member_items.medal[i].item_id;

            ItemResponseData itemData;
            if (!response.items.TryGetValue(id, out itemData))
            {
                continue;
            }

            oneData = new ItemInfo();
            oneData.itemId = int.Parse(id);
            oneData.itemNumber = int.Parse(response.member_items.medal[i].item_num);
            oneData.itemName = itemData.name;
            oneData.itemDescription = itemData.content;
            // Medals are added to the medal list shown under the MEDAL category.
            mMedalItem.Add(mMedalItem.Count, oneData);
        }

        num = response.member_items.race.Length;
        for(i = 0;i < num; i++)
        {
            string id = response.member_items.race[i].item_id;

            ItemResponseData itemData;
            if (!response.items.TryGetValue(id, out itemData))
            {
                continue;
            }

            oneData = new ItemInfo();
            oneData.itemId = int.Parse(id);
            oneData.itemNumber = int.Parse(response.member_items.race[i].item_num);
            oneData.itemName = itemData.name;
            oneData.itemDescription = itemData.content;
            // Only race items carry the pocket count that the detail dialog shows.
            oneData.numberRequiredPocket = int.Parse(itemData.pocket);
            mRaceItem.Add(mRaceItem.Count, oneData);
        }

        num = response.member_items.@event.Length;

        for (i = 0; i < num; i++)
        {
            string id = response.member_items.@event[i].item_id;

            ItemResponseData itemData;
            if (!response.items.TryGetValue(id, out itemData))
            {
                continue;
            }

            oneData = new ItemInfo();
            oneData.itemId = int.Parse(id);
            oneData.itemNumber = int.Parse(response.member_items.@event[i].item_num);
            oneData.itemName = itemData.name;
            oneData.itemDescription = itemData.content;
            mEventItem.Add(mEventItem.Count, oneData);
        }
        // startScrollRect is moved to normalized position (1, 1), which is the top end of its
        // content vertically.
        startScrollRect.normalizedPosition = Vector2.one;
        mbInFirst = false;
    }

    /// <summary>
    /// Falls back to the first entry of ItemIcons when AssetData has no icon for the id.
    /// </summary>
    public Sprite getItemIcon(int ID)
    {
        var icon = AssetData.GetItemIcon(ID);
        if (icon == null)
        {
            icon = ItemIcons[0].icon;
        }

        return icon;
    }

    /// <summary>
    /// These values select a list in getItemList. USE is 0 and the rest follow in declared order,
    /// so MEDAL is 4.
    /// </summary>
    public enum ItemCategory
    {
        USE = 0,
        BUILD,
        RACE,
        EVENT,
        MEDAL,
        BOUNUS
    }

    /// <summary>
    /// Only info[0] is set, and it receives the scene's own dictionary rather than a copy, so the
    /// caller sees later changes. Other slots keep whatever the caller put there, and a value
    /// outside the switch leaves the array unchanged.
    /// </summary>
    public void getItemList(ref Dictionary<int, ItemInfo>[] info, ItemCategory category)
    {
        switch (category)
        {
            case ItemCategory.USE:
                info[0] = mUseItem;
                break;
            case ItemCategory.BUILD:
                info[0] = mBuildupItem;
                break;
            case ItemCategory.MEDAL:
                info[0] = mMedalItem;
                break;
            case ItemCategory.RACE:
                info[0] = mRaceItem;
                break;
            case ItemCategory.EVENT:
                info[0] = mEventItem;
                break;
            case ItemCategory.BOUNUS:
                info[0] = mBonusItem;
                break;
        }
    }

    public void onClickCategoryButton(int category)
    {
        StartCoroutine(clickButton(category));
    }

    /// <summary>
    /// The tab buttons are switched off and the scrolls hidden first, so no list is visible while
    /// this waits one frame and then for the button's hide animation.
    /// </summary>
    IEnumerator clickButton(int category)
    {
        tab.allOffButton();
        allInactiveScroll();

        yield return null;

        yield return InactiveAnimationButton();

        dialog.SetActive(true);
        
        StartCoroutine(button.Active());

        arrows.SetActive(true);

        tab.gameObject.SetActive(false);
        titles[0].gameObject.SetActive(false);
        // titles[0] is the tab-view title, so category 2 shows titles[3] and scrollRects[2].
        // category must be below titles.Length - 1 and below scrollRects.Length.
        titles[category+1].gameObject.SetActive(true);
        ActiveAnimationTitle();

        scrollRects[category].gameObject.SetActive(true);
    }

    private IEnumerator backMenu()
    {
        yield return InactiveAnimationButton();
        OpenScene(Game.Constants.SCENE_MENU);
    }

    /// <summary>
    /// Waits for the button hide animation, resets to the tab view, and then replays the button
    /// show animation.
    /// </summary>
    IEnumerator closeDialog()
    {
        yield return Inactive();
        renderObjectReset();
        ActiveAnimationButton();
        yield return null;
    }

    /// <summary>
    /// Starts the button's hide animation and waits for the time the button reports, so the two run
    /// side by side.
    /// </summary>
    IEnumerator Inactive()
    {
        float inactiveTime = button.GetInactiveTime();
        StartCoroutine(button.Inactive());
        yield return new WaitForSeconds(inactiveTime);

    }

    [System.Serializable]
    public class ItemIconData
    {
        public int id;
        public Sprite icon;
    }
    
    /// <summary>
    /// Item data as read from the server. ItemScrollCreator copies it into its own ItemInfo for
    /// display and adds the icon.
    /// </summary>
    public class ItemInfo
    {
        public string itemName;
        public int itemNumber;
        public int itemId;
        [Multiline]
        public string itemDescription;
        public int numberRequiredPocket;
    }
}
