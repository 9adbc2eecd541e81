/*
 * Displays one won reward. Init resets the slot and places it by index, then the Show coroutine
 * sets the icon, name and a two-digit count, plays the reveal animation and waits about 0.53
 * seconds. A skip already in effect, or a click reported by the polled callback, ends the wait
 * early, and the opening sound plays only when the reveal was not already skipped.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Base.Util;
using Game.Core.Net;
using Game.Core.Data;
using Game.Sound;

public class WinReward : MonoBehaviour
{
	[SerializeField] private Animator animator;			// アニメーター
	[SerializeField] private Image icon;				// アイコン
	[SerializeField] private GameObject nameFrame;		// アイテム名のフレーム
	[SerializeField] private Text itemName;				// アイテム名テキスト
	[SerializeField] private GameObject label;			// 「自分がてにいれたもの」のラベル
	[SerializeField] private Image[] numImages = new Image[2];			// アイテム数表示オブジェクト
	[SerializeField] private Sprite[] numberSprites = new Sprite[10];	// 数字のスプライト

	private const float firstPositionX = 0f;			// 表示開始位置
	private const float sideSpace = 349.3333f;			// 横スペース

	/** 一旦初期の状態にする */
	public void Init(int num)
	{
		nameFrame.SetActive(false);
		animator.enabled = false;
		icon.sprite = null;
		itemName.text = string.Empty;

		gameObject.SetActive(true);
		label.SetActive(false);
		numImages[0].gameObject.SetActive(false);
		numImages[1].gameObject.SetActive(false);

		// The X offset is the slot index times sideSpace, so index 2 sits at about 698.67.
		transform.SetLocalPositionX(sideSpace * num);
		transform.SetLocalPositionY(0f);
	}

	/**　獲得報酬表示演出 */
	public IEnumerator Show(ArenaResponse.ArenaRewardData data, bool beforeSkip, System.Func<bool> checkClickCover)
	{
		if (!beforeSkip)
		{
			SoundPlayer.PlaySe(SoundConstants.SE_RESULT_TREASULE_OPEN, false);
		}

		icon.sprite = AssetData.GetItemIcon(data.data_id);
		nameFrame.SetActive(true);
		itemName.text = ItemMaster.Get(StringUtil.ToInt(data.data_id)).name;
		label.SetActive(true);
		SetItemCount(StringUtil.ToInt(data.data_num));

		animator.enabled = true;
		animator.Play("GetReward");

		bool isSkip = beforeSkip;
		float waitTime = 0.533f;

		while(waitTime > 0 && !isSkip)
		{
			waitTime -= Time.deltaTime;

			// Once a click is reported, the loop ends in that same frame without yielding.
			isSkip = checkClickCover();

			if (!isSkip)
			{
				yield return null;
			}
		}
	}

	/** アイテム数を設定する */
	private void SetItemCount(int num)
	{
		numImages [0].gameObject.SetActive (num >= 10);
		numImages [1].gameObject.SetActive (true);

		// Only two digits are shown, so 125 appears as 25, and the tens digit appears only from 10
		// upward.
		numImages [0].sprite = numberSprites [(num / 10) % 10];
		numImages [1].sprite = numberSprites [num % 10];
	}
}
