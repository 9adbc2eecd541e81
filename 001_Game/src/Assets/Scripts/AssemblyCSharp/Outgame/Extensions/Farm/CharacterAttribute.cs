using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Farm 
{
	public class CharacterAttibute : MonoBehaviour
	{
		[SerializeField] Image iconImage;
		[SerializeField] List<Sprite> iconSprites = new List<Sprite>(6);
		[SerializeField] Image weightImage;
		[SerializeField] List<Sprite> weightSprites = new List<Sprite>(3);

		public void Setup(CharacterData data)
		{
			// Attribute and weight type start at 1, so 1 selects the first sprite.
			iconImage.sprite = iconSprites[data.master.attribute - 1];
			weightImage.sprite = weightSprites[data.weightType - 1];
		}

		public void Setup(int attributeId)
		{
			// This overload uses attributeId directly as a zero-based index, unlike the other two
			// overloads.
			iconImage.sprite = iconSprites[attributeId];
		}

		public void Setup(CharacterMaster master)
		{
			iconImage.sprite = iconSprites[master.attribute - 1];
			weightImage.sprite = weightSprites[master.weightType - 1];
		}
	}
}
