/*
 * Plays the reward reveal for an arena win. AnimationDialog builds one WinReward per reward
 * (reward1, reward2, then each entry of reward3), waits for the box animation to finish, then
 * shows the rewards in turn and slides the content left by one reward width after the third. A
 * cover click sets onClickCover, which each Show callback and the slide loop read to skip ahead,
 * and PlaySkippedTreasureOpenSe then plays one open sound for each reward left. At the end, Update
 * toggles the side arrows by comparing the scroll position with limits set when the sequence
 * finishes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Core.Net;
using UnityEngine;
using UnityEngine.UI;

namespace Arena
{
	public class GetRewardDialog : MessageBox
	{
		[SerializeField] private Animator boxAnimator;
		[SerializeField] private GameObject cover;
		[SerializeField] private ScrollRect scrollRect;
		[SerializeField] private RectTransform ScrollContent;
		[SerializeField] private WinReward winRewardPrefab;
		[SerializeField] private Button okButton;
		[SerializeField] private Image leftArrow;
		[SerializeField] private Image rightArrow;

		private List<WinReward> winRewards = new List<WinReward>();
		private List<ArenaResponse.ArenaRewardData> rewardDatas = new List<ArenaResponse.ArenaRewardData>();
		private bool startAnimation = false;
		private bool endAnimation = false;
		private const float rewardWidth = 349.3333f;
		private float leftLimit;
		private float rightLimit;
		private bool onClickCover = false;

		public IEnumerator AnimationDialog(ArenaResponse.ArenaWinRewards rewards)
		{		
			startAnimation = false;
			endAnimation = false;
			onClickCover = false;
			cover.gameObject.SetActive(true);
			okButton.interactable = false;
			leftArrow.enabled = false;
			rightArrow.enabled = false;

			rewardDatas.Clear();
			rewardDatas.Add(rewards.reward1);
			rewardDatas.Add(rewards.reward2);
			for(int i = 0; i < rewards.reward3.Count; i++)
			{
				rewardDatas.Add(rewards.reward3[i]);
			}
			
			foreach(WinReward w in winRewards)
			{
				Destroy(w.gameObject);
			}
			winRewards.Clear();
			foreach(ArenaResponse.ArenaRewardData r in rewardDatas)
			{
				// Instances from an earlier run are removed above, so there is one per reward data.
				winRewards.Add(Utility.CreateGameObject<WinReward>(this.winRewardPrefab.gameObject, this.ScrollContent));
			}


			// Content width is the reward count times the fixed width, rounded; e.g. 5 rewards
			// give round(1746.67) = 1747.
			ScrollContent.sizeDelta = new Vector2(Mathf.Round(rewardWidth * winRewards.Count), ScrollContent.sizeDelta.y);
			
			for(int i = 0; i < winRewards.Count; i++)
			{
				winRewards[i].Init(i);
			}
			// No reward is shown until the length of the animator's current layer-0 state has
			// passed; cover clicks are ignored until startAnimation is set below.
			yield return new WaitForSeconds(boxAnimator.GetCurrentAnimatorStateInfo(0).length);
			startAnimation = true;

			// Three or fewer rewards need no dragging, so the scroll view is turned off; Update
			// also leaves the arrows alone in that case.
			if(winRewards.Count <= 3)
			{
				scrollRect.enabled = false;
			}

			bool isSkip = false;
			bool isPlaySkipSe = false;
			for(int i = 0; i < winRewards.Count; i++)
			{
				// The skip sound starts only once, on the first reward reached after a skip, with
				// the number of rewards left; e.g. skipping while index 1 of 6 is shown gives 6 -
				// 2 = 4 sounds.
				if(isSkip && isPlaySkipSe == false)
				{
					isPlaySkipSe = true;
					StartCoroutine(PlaySkippedTreasureOpenSe(winRewards.Count - i));
				}

				yield return winRewards[i].Show(rewardDatas[i], isSkip, () => { isSkip = this.onClickCover; return isSkip; } );
				if(i >= 2)
				{
					if(i + 1 < winRewards.Count)
					{
						float beforeX = ScrollContent.localPosition.x;
						
						// From the third reward on, and only when another reward follows, moves
						// the content left at 1500 units per second; an overshoot or a skip snaps
						// it to exactly one width left, and while skipping it does not yield, so
						// the slide finishes in the same frame.
						while(ScrollContent.localPosition.x > beforeX - rewardWidth)
						{
							leftArrow.enabled = true;
							isSkip = onClickCover;
							Utility.SetLocalPositionX(ScrollContent.transform, ScrollContent.localPosition.x - 1500f * Time.deltaTime);
							if(ScrollContent.localPosition.x < beforeX - rewardWidth || isSkip)
							{
								Utility.SetLocalPositionX(ScrollContent.transform, beforeX - rewardWidth);
								break;
							}
							if(isSkip == false)
							{
								yield return null;
							}
						}
					}
				}
			}
			leftLimit = -527f;
			// e.g. with 5 rewards: -527 - 349.3333 * 2 + 6 = -1219.67.
			rightLimit = leftLimit - 349.3333f * (this.winRewards.Count - 3) + 6f;
			
			this.cover.gameObject.SetActive(false);
			endAnimation = true;
			okButton.interactable = true;
		}

		private IEnumerator PlaySkippedTreasureOpenSe(int count)
		{
			for(int i = 0; i < count; i++)
			{
				Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_RESULT_TREASULE_OPEN, false);
				yield return new WaitForSeconds(SettingMaster.Get<float>("SKIPPED_TREASURE_OPEN_INTERVAL"));
			}
		}

		private void Update()
		{
			if(endAnimation)
			{
				if(this.winRewards == null)
				{
					return;
				}
				if(this.winRewards.Count <= 3)
				{
					return;
				}

				float posX = ScrollContent.localPosition.x;
				leftArrow.enabled = posX < leftLimit;
				rightArrow.enabled = posX > rightLimit;
			}
		}

		/// <summary>
		/// Clicks during the box animation are dropped; once set, the flag stays true until the
		/// next AnimationDialog clears it.
		/// </summary>
		public void OnClickCover()
		{
			if(startAnimation == false)
			{
				return;
			}
			onClickCover = true;
		}
	}
}
