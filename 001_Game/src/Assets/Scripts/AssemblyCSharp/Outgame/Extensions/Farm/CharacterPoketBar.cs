/*
 * Shows a pocket count both as digit images and as that many active icons, with a signed balloon
 * for a change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Farm
{
	public class CharacterPocketBar : MonoBehaviour
	{
		[SerializeField] List<Image> numImages;
		[SerializeField] List<GameObject> iconImages;
		[SerializeField] GameObject baloon;
		[SerializeField] Text baloonText;
		[SerializeField] List<Sprite> digitSprites = new List<Sprite>(10);

		// Use this for initialization
		void Start()
		{
		}

		// Update is called once per frame
		void Update()
		{
		}

		public void Setup(int value,int baloonNum = 0)
		{
			SetNum(value);
			SetIcon(value);
			SetBaloon(baloonNum);
		}

		void SetNum(int num)
		{
			foreach(var img in numImages)
			{
				img.gameObject.SetActive(false);
			}

			// Digits fill numImages from the ones place upward until the number runs out: 12 puts
			// 2 in element 0 and 1 in element 1, and 0 still shows a single zero digit.
			for (int i = 0; i < numImages.Count; i++)
			{
				var img = numImages[i];
				img.sprite = digitSprites[num % 10];
				img.gameObject.SetActive(true);
				num /= 10;

				if (num == 0)
					break;
			}
		}

		void SetIcon(int num)
		{
			for(int i = 0; i < iconImages.Count; i++)
			{
				iconImages[i].gameObject.SetActive(i < num);
			}
		}

		void SetBaloon(int num)
		{
			if(baloon == null)
			{
				return;
			}

			baloon.gameObject.SetActive(num != 0);
			if (num != 0)
			{
				// Positive numbers get a plus sign; negative ones keep their own minus.
				baloonText.text = (num > 0 ? "+" : string.Empty) + num;
			}
		}
	}
}
