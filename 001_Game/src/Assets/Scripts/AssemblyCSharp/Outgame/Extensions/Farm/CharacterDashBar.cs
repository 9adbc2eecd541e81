/*
 * Turns a dash value into a level through the dash level master table. It then shows that many bar
 * segments and activates the value object at that level index. A balloon appears only when a delta
 * is passed; NaN, the default, hides it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Farm
{
	public class CharacterDashBar : MonoBehaviour
	{
		[SerializeField] HorizontalLayoutGroup barGroup;
		[SerializeField] List<GameObject> values;
		[SerializeField] GameObject baloon;
		[SerializeField] Text baloonText;

		Image[] barImages;

		// Use this for initialization
		void Start()
		{
		}

		// Update is called once per frame
		void Update()
		{
		}

		public void Setup(float value, float delta = float.NaN)
		{
			var level = GetDashLevel(value);
			SetBar(level);
			SetValueText(level);
			SetBaloon(level, delta);
		}

		void SetBar(int level)
		{
			if(barGroup == null)
			{
				return;
			}

			if (barImages == null)
			{
				// Collected once, including inactive children, because SetBar itself deactivates
				// them.
				barImages = barGroup.GetComponentsInChildren<Image>(true);
			}
			for (int i = 0; i < barImages.Length; i++)
			{
				barImages[i].gameObject.SetActive(i < level);
			}
		}

		void SetValueText(int level)
		{
			if (values.Count == 0)
			{
				return;
			}

			for (int i = 0; i < values.Count; i++)
			{
				values[i].gameObject.SetActive(i == level);
			}
		}

		int GetDashLevel(float dash)
		{
			var table = MasterData.GetInstance().dashLevelTableMaster;
			// Searches from the top entry down and returns the first threshold reached; with
			// thresholds 0, 10 and 25, a dash of 12 gives level 1.
			for (int i = table.Count - 1; i >= 0; i--)
			{
				if (dash >= table[i].dash)
				{
					return i;
				}
			}
			return 0;
		}

		void SetBaloon(int level, float newValue)
		{
			if (baloon == null) 
			{
				return;
			}

			baloon.gameObject.SetActive(!float.IsNaN(newValue));

			if (float.IsNaN(newValue))
				return;

			int value = (int)newValue;
			baloonText.text = "+ " + value.ToString();
		}
	}
}
