/*
 * Runs the local player's race item button. Each frame, Update works out whether the button can be
 * pressed from the item count, the timed lock, the ant lion and confine flags, jumping and the
 * race start and goal state. It also swaps the icon to xSprite while the player jumps and back
 * when they land. Setup prepares every player's item manager and shows the local item, and UseItem
 * spends it. StartUnusable and EndUnusable share a timed lock with Update, which ends the lock
 * once its total time has passed.
 */
using UnityEngine;
using Game.Core.Data;
using Game.Sound;
using System;

namespace Race
{
	public class ItemButton : MonoBehaviour
	{
		[SerializeField]
		private UnityEngine.UI.Image itemImage;

		[SerializeField]
		private Sprite xSprite;

		[SerializeField]
		private GameObject penalty;

		[SerializeField]
		private Animator itemAnimator;

		private RaceController gameController;

		private UnityEngine.UI.Button button;

		private float unusableStartTime;

		private float unavailableTime;

		private Action unavailabilityEnd;

		private void Start()
		{
			gameController = RaceScene.GetGameController();
			button = GetComponent<UnityEngine.UI.Button>();
		}

		private void Update()
		{
			Player myPlayer = gameController.GetMyPlayer();
			if (myPlayer == null)
			{
				return;
			}
			button.interactable = myPlayer.itemCount > 0 && unusableStartTime <= 0f && !myPlayer.isEnterAntLion && !myPlayer.isEnterConfine && !myPlayer.isJump && gameController.isStarted && !gameController.isGoaled;
			if (unusableStartTime > 0f && Time.time - unusableStartTime >= unavailableTime)
			{
				EndUnusable();
			}
			// The penalty mark shows only while an item is held and it is locked or blocked by ant
			// lion or confine.
			if (myPlayer.itemCount > 0 && (unavailableTime > 0f || myPlayer.isEnterAntLion || myPlayer.isEnterConfine))
			{
				penalty.SetActive(value: true);
			}
			else
			{
				penalty.SetActive(value: false);
			}
			if (myPlayer == null)
			{
				return;
			}
			// While jumping, a held item is drawn as xSprite; on landing the icon is rebuilt from
			// itemId.
			if (myPlayer.isJump && itemImage.sprite != xSprite && myPlayer.itemId > 0 && myPlayer.itemCount > 0)
			{
				itemImage.sprite = xSprite;
				itemImage.SetNativeSize();
				itemAnimator.Play("NoneItem");
			}
			else if (!myPlayer.isJump && itemImage.sprite == xSprite && myPlayer.itemId > 0 && myPlayer.itemCount > 0)
			{
				itemImage.sprite = AssetData.GetItemIcon(myPlayer.itemId);
				// Item icons use a fixed 150x150 size, while xSprite uses its native size.
				itemImage.rectTransform.sizeDelta = new Vector2(150f, 150f);
				itemAnimator.Play("IsItem");
			}
		}

		public void Setup(bool isHiyokoBoxSetup = false)
		{
			foreach (Player player in gameController.GetPlayers())
			{
				player.InitItemManager(isHiyokoBoxSetup);
			}
			Player myPlayer = gameController.GetMyPlayer();
			int itemId = myPlayer.itemId;
			string iconName = itemId.ToString();
			// The count is forced to 1 or 0 from itemId alone.
			if (itemId > 0)
			{
				itemImage.sprite = AssetData.GetItemIcon(iconName);
				itemImage.rectTransform.sizeDelta = new Vector2(150f, 150f);
				itemAnimator.Play("IsItem");
				myPlayer.itemCount = 1;
			}
			else
			{
				itemImage.sprite = xSprite;
				itemImage.SetNativeSize();
				itemAnimator.Play("NoneItem");
				myPlayer.itemCount = 0;
			}
			// The box setup plays GetItem and returns early, so any running lock and the penalty
			// state are kept.
			if (isHiyokoBoxSetup)
			{
				itemAnimator.Play("GetItem");
				return;
			}
			unusableStartTime = 0f;
			unavailableTime = 0f;
			unavailabilityEnd = null;
			penalty.SetActive(value: false);
			button.interactable = true;
		}

		public void OnClick()
		{
			Player myPlayer = gameController.GetMyPlayer();
			if (myPlayer.itemCount > 0 && !(unusableStartTime > 0f) && !myPlayer.isEnterAntLion && !myPlayer.isEnterConfine && !myPlayer.isJump)
			{
				UseItem();
				return;
			}
			SoundPlayer.PlaySe(SoundConstants.SE_BUTTON_CANCEL);
		}

		public void UseItem()
		{
			gameController.AddCommentary(CommentaryMaster.Condition.USE_ITEM);
			Player myPlayer = gameController.GetMyPlayer();
			myPlayer.UseItem();
			itemImage.sprite = xSprite;
			itemImage.SetNativeSize();
			itemAnimator.Play("NoneItem");
			Utility.SetLocalPositionY(itemImage.transform, 118f);
			myPlayer.itemCount--;
		}

		public void StartUnusable(float unavailableTime, Action unavailabilityEnd)
		{
			Player myPlayer = gameController.GetMyPlayer();
			if (myPlayer.itemCount > 0)
			{
				penalty.SetActive(value: true);
			}
			// The start time is set only when no lock is pending. Later calls add to the duration
			// and replace the callback, e.g. 3 s at t=10, then 2 s at t=11, ends at t>=15.
			if (this.unavailableTime == 0f)
			{
				unusableStartTime = Time.time;
			}
			this.unavailabilityEnd = unavailabilityEnd;
			this.unavailableTime += unavailableTime;
		}

		public void EndUnusable()
		{
			// The callback is cleared after running so it fires once.
			if (unavailabilityEnd != null)
			{
				unavailabilityEnd();
				unavailabilityEnd = null;
			}
			unavailableTime = 0f;
			unusableStartTime = 0f;
			penalty.SetActive(value: false);
		}

		public void AddItemPlayer(Player player, int getItemId)
		{
			Player myPlayer = gameController.GetMyPlayer();
			// An item is granted only when the local player holds none. The id goes to the given
			// player, the local count becomes 1, and Setup reruns in box mode, which reads the
			// local player's itemId.
			if (myPlayer.itemCount <= 0)
			{
				gameController.AddCommentary(CommentaryMaster.Condition.GET_ITEM);
				player.itemId = getItemId;
				myPlayer.itemCount = 1;
				Setup(isHiyokoBoxSetup: true);
			}
		}
	}
}
