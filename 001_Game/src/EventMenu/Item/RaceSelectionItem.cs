/*
 * Shows one stage button in the race selection list. Init copies a RaceSelectionInfo into the
 * widgets once: two digit sprites, new, clear and complete marks, medal images and the locked or
 * unlocked look. OnClickBanner plays a sound and passes the stored info to the callback.
 * IsOpenCondition decides most of the layout: a locked row hides the marks, medals and plate,
 * darkens the flag and digits, and makes the button non-interactable.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace EventMenu.Item
{
	public class RaceSelectionItem : MonoBehaviour
	{
		/// <summary>
		/// Element 0 shows the ones digit and element 1 the tens digit.
		/// </summary>
		[SerializeField]	private Image[]	numberImages	= new Image[2];

		[SerializeField]	private Image	Gold;
		[SerializeField]	private Image	Silver;
		[SerializeField]	private Image	Bronze;

		[SerializeField]	private Text	title;
		/// <summary>
		/// Indexed by digit value, so the sprites must be ordered 0 to 9.
		/// </summary>
		[SerializeField]	private Sprite[]numbers;
		[SerializeField]	private GameObject	newMark;
		[SerializeField]	private GameObject	clearMark;
		[SerializeField]	private GameObject	completeMark;

		[SerializeField]	private Button	background;
		[SerializeField]	private Image	flag;
		[SerializeField]	private Image	plate;

		[SerializeField]	private Color	darkness = new Color(0.5f, 0.5f, 0.5f, 1.0f);

							private Info.RaceSelectionInfo			raceSelectionInfo;
							private Action<Info.RaceSelectionInfo>	onClickBanner;

		public void Init(Info.RaceSelectionInfo raceSelectionInfo, Action<Info.RaceSelectionInfo> onClickBanner)
		{
			this.raceSelectionInfo	= raceSelectionInfo;
			this.onClickBanner		= onClickBanner;

			title.text				= raceSelectionInfo.Title;

			// For Number 23, ones uses numbers[3] and tens uses numbers[2]. For 5, tens uses
			// numbers[0], so a leading zero is drawn.
			numberImages[0].sprite	= numbers[raceSelectionInfo.Number % 10];
			numberImages[1].sprite	= numbers[raceSelectionInfo.Number / 10];

			// 新規マーク単体ON（新規・解放済み）
			if(raceSelectionInfo.IsNewMark && raceSelectionInfo.IsOpenCondition)
			{
				newMark.SetActive(true);
			}
			// 全て消灯（新規＋未開放・未新規＋未開放）
			else
			{
				newMark.SetActive(false);
			}

			// クリアマーク単体ON（クリア＋解放済み・新規かつクリア＋解放済）
			if(raceSelectionInfo.IsClearMark && raceSelectionInfo.IsOpenCondition)
			{
				// 金銀銅がコンプリート
				if(raceSelectionInfo.IsGold && raceSelectionInfo.IsSilver && raceSelectionInfo.IsBronze)
				{
					// With all three medals the complete mark replaces the clear mark rather than
					// adding to it.
					clearMark.SetActive(false);
					completeMark.SetActive(true);
				}
				// クリアマークのみ点灯
				else
				{
					clearMark.SetActive(true);
					completeMark.SetActive(false);
				}
			}
			// 全て消灯（未クリア＋未開放・新規＋未クリア＋未開放）
			else
			{
				clearMark.SetActive(false);
				completeMark.SetActive(false);
			}
			SetMedal(Gold, raceSelectionInfo.IsGold, raceSelectionInfo.IsOpenCondition);
			SetMedal(Silver, raceSelectionInfo.IsSilver, raceSelectionInfo.IsOpenCondition);
			SetMedal(Bronze, raceSelectionInfo.IsBronze, raceSelectionInfo.IsOpenCondition);

			// A locked row cannot be pressed, so this button never reaches OnClickBanner for it.
			background.interactable	= raceSelectionInfo.IsOpenCondition;
			// 解放済み
			if(raceSelectionInfo.IsOpenCondition)
			{
				flag.color								= Color.white;
				plate.color								= Color.white;
				for(int i = 0; i < numberImages.Length; i++)
				{
					numberImages[i].color				= Color.white;
				}
				plate.gameObject.SetActive(true);
			}
			// 未開放
			else
			{
				flag.color	= darkness;
				for(int i = 0; i < numberImages.Length; i++)
				{
					numberImages[i].color				= darkness;
				}
				// The plate is hidden while locked, so its color is left unchanged in this branch.
				plate.gameObject.SetActive(false);
			}
		}

		public void OnClickBanner()
		{
			if(onClickBanner != null)
			{
				Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_BUTTON, false);
				onClickBanner(raceSelectionInfo);
			}
		}

		/// <summary>
		/// On an open stage, an earned medal is white and an unearned one stays visible but
		/// darkened. On a locked stage all medals are hidden.
		/// </summary>
		private void SetMedal(Image image, bool isMedal, bool isOpenCondition)
		{
			if(isOpenCondition)
			{
				image.color = isMedal ? Color.white : darkness;
				image.gameObject.SetActive(true);
			}
			else
			{
				image.gameObject.SetActive(false);
			}
		}
	}
}
