/*
 * Shows one evolution requirement slot: an item's icon, name and owned/required count, with a grey
 * icon and red count when short. Setup treats an id of zero or below as an empty slot that is
 * hidden and not clickable. Refresh reads the live owned count, and OnClick forwards to the
 * callback given in Setup.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Farm
{
/// <summary>
/// 進化アイテム
/// </summary>
public class EvolutionItem : MonoBehaviour
{
	[SerializeField] Image icon;
	[SerializeField] Text numText;
	[SerializeField] Image check;
	[SerializeField] Text itemNameText;

	Action clickAction;
	Color? textColor = null;
	private int id;
	private int total;
	private bool valid;

	void Start() {
	}

	void Update() {
	}

	public void Setup(int id, int total, Action clickAction = null) {
		this.id = id;
		this.total = total;
		this.clickAction = clickAction;
		this.valid = (id > 0);
		GetComponent<Button>().interactable = valid;
		icon.gameObject.SetActive(valid);
		check.gameObject.SetActive(false);
		if (!valid) {
			numText.text = string.Empty;
			return;
		}
		icon.sprite = Game.Core.Data.AssetData.GetItemIcon(id);
		icon.SetNativeSize();
		ItemMaster master = ItemMaster.Get(id);
		// An id missing from ItemMaster leaves the name blank instead of failing.
		itemNameText.text = (master == null ? string.Empty : master.name);
		Refresh();
	}

	public void Refresh()
	{
		if (!valid) return;
		if (textColor == null) textColor = numText.color;
		int current = PlayerData.GetItemCount(id);
		// Equal counts are enough: 3 owned of 3 needed shows a white icon and the check mark.
		bool isShortage = (current < total);
		string numString = current.ToString() + "/" + total.ToString();
		if (isShortage) {
			numText.text = string.Format("<color=\"red\">{0}</color>", numString);
		} else {
			numText.text = numString;
		}
		icon.color = isShortage ? Color.gray : Color.white;
		check.gameObject.SetActive(!isShortage);
	}

	public void OnClick() {
		if (clickAction != null) clickAction();
	}

	public void SetActiveItemName(bool b) {
		// Toggles the name text's parent object, so the whole container around the name shows or
		// hides.
		itemNameText.transform.parent.gameObject.SetActive(b);
	}
}

} // end namespace
