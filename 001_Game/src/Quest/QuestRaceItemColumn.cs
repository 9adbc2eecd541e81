
/*
 * Shows one race item as a row in the item window. Setup copies the item's icon, name, count,
 * description and pocket size into the UI, shows the set marker, and disables the button when the
 * item is out of stock or too big for the team's pocket. A click hands the item id to the window.
 */
using Farm;
using UnityEngine;
using UnityEngine.UI;

namespace Quest
{
	/// <summary>
	/// レースアイテムのコントローラー
	/// </summary>
	public class QuestRaceItemColumn : MonoBehaviour
	{
		[SerializeField]
		private QuestRaceItemWindow raceItemWindow;

		[SerializeField]
		private Image iconImage;

		[SerializeField]
		private GameObject setImage;

		[SerializeField]
		private Text nameText;

		[SerializeField]
		private Text labelText;

		[SerializeField]
		private Text numText;

		[SerializeField]
		private Text description;

		[SerializeField]
		private Text pocketText;

		private RaceItemData data = null;

		// Use this for initialization
		private void Start()
		{

		}

		// Update is called once per frame
		private void Update()
		{
		}

		/// <summary>
		/// 構成
		/// </summary>
		/// <param name="data">データ</param>
		/// <param name="isEnabled">選択可能か</param>
		/// <param name="isSet">セットされているか</param>
		public void Setup(RaceItemData data, bool isEnabled, bool isSet, bool isPoket)
		{
			this.data = data;
			iconImage.sprite = FarmScene.GetRaceItemSprite(data.master.id);
			setImage.gameObject.SetActive(isSet);
			nameText.text = data.master.name;
			numText.text = data.count.ToString();
			description.text = data.master.description;
			pocketText.text = data.master.pocket.ToString();

			// Out of stock: the button is disabled, the icon is grayed and the label and count
			// turn red.
			if (!isEnabled)
			{
				GetComponent<Button>().interactable = false;
				iconImage.color *= Color.gray;

				labelText.color = Color.red;
				numText.color = Color.red;
			}

			// Too big for the pocket: the pocket text turns red, and the icon is grayed only if
			// the stock check has not already done so, so gray is never multiplied in twice.
			if (!isPoket)
			{
				pocketText.color = Color.red;
				GetComponent<Button>().interactable = false;

				if (isEnabled)
				{
					iconImage.color *= Color.gray;
				}
			}
		}

		public RaceItemData GetData()
		{
			return this.data;
		}

		public void SetTeamItem(bool b)
		{
			setImage.gameObject.SetActive(b);
		}

		/// <summary>
		/// Requires Setup to have run first, since it reads the stored data.
		/// </summary>
		public void OnClick()
		{
			raceItemWindow.OnClickItem(data.master.id);
		}
	}
}
