/*
 * One reward slot: a box image with an open animation and an item entry created inside it. Init
 * must run first, because GetItem and ShowItem use the item object it creates. It copies the item
 * prefab under this slot, initialises it with name, count and balloon parent, sets its icon, and
 * returns the balloon that RaceResultShowReward keeps. Open plays the open state, ShowItem reveals
 * the item, and DeleteBoxImage stops the animator and hides the box for a skip.
 */
using Common;
using UnityEngine;
using UnityEngine.UI;
using AssetData = Game.Core.Data.AssetData;

/// <summary>報酬画面のスクリプト</summary>
public class RewardTreasure : MonoBehaviour
{
    /// <summary>アイテム</summary>
    [SerializeField] ItemList item;

    /// <summary>宝箱画像</summary>
    [SerializeField] Image boxImage;

    /// <summary>SE再生用のオブジェクト</summary>
    [SerializeField] GameObject skeletonObject;

    /// <summary>宝箱が開かれるときに再生されるアニメーター</summary>
    [SerializeField] Animator animator;

    /// <summary>アイテムのオブジェクト</summary>
    GameObject itemObject;

    /// <summary>初期化する</summary>
    /// <param name="description">宝箱の説明</param>
    /// <param name="itemId">アイテムID</param>
    /// <param name="itemRoot">表示位置</param>
    /// <param name="count">獲得数</param>
    public GameObject Init(string description, int itemId, Transform itemRoot, int count, RaceResultShowReward reward)
    {
        itemObject = Utility.CreateGameObject(item.gameObject, this.transform);

        // The balloon is parented under itemRoot, the scroll canvas in the reward screen, and is
        // returned to the caller.
        GameObject balloon = itemObject.GetComponent<ItemList>().Init(description, count, itemRoot, false, false, reward);

        // The icon goes on the Image of the copied item object itself.
        itemObject.GetComponent<Image>().sprite = AssetData.GetItemIcon(itemId);

        return balloon;
    }

    /// <summary>ItemListを呼んで全て取得</summary>
    public ItemList GetItem()
    {
        return itemObject.GetComponent<ItemList>();
    }

    /// <summary>宝箱を開ける動作</summary>
    public void Open()
    {
        // The animator must contain a state with this exact name.
        animator.Play("RewardTreasure_open");
    }

    /// <summary>アイテムを表示する</summary>
    public void ShowItem()
    {
        itemObject.SetActive(true);
    }

    /// <summary>スキップが押され、開封演出を終了させる時に、宝箱画像を削除する</summary>
    public void DeleteBoxImage()
    {
        animator.enabled = false;
        boxImage.gameObject.SetActive(false);
        skeletonObject.SetActive(false);
    }

    /// <summary>
    /// 宝箱画像の横幅
    /// </summary>
    public float GetBoxImageWidth()
    {
        // AutoScroll steps by this width plus layout spacing to move one slot.
        return boxImage.preferredWidth;
    }
}
