/*
 * Shows what a character's evolution costs and sends the evolution request. Setup stores the
 * character, fills four EvolutionItem slots from the master's item A to D ids and counts, then
 * Refresh caches the error code from DetailWindow.CheckEvolution and writes the coin cost.
 * Pressing evolve shows that cached error, or asks for confirmation and starts a coroutine that
 * posts the request. On success the coroutine records an EvolutionContext, lowers local item
 * counts, stores the returned character and moves to the evolution scene. The item-name popups
 * share one Invoke timer, and CancelInvoke clears it in Refresh and in the click handler.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Game.Core.Net;
using Game.Sound;

namespace Farm
{

/// <summary>  
/// 進化情報ペイン
/// </summary>
public class EvolutionInfoPane : MonoBehaviour
{
	/* ref start */
	[SerializeField] DetailWindow detailWindow;
	[SerializeField] DialogManager dialogManager;
	/* ref end */

	/* info start */
	[SerializeField] List<EvolutionItem> items = new List<EvolutionItem>(5);
	[SerializeField] Text coinText;
	[SerializeField] Button evolutionButton;
	CharacterData characterData;
	/// <summary>
	/// Cached by Refresh. OnClickEvolution treats any value above zero as blocking, so coin or item
	/// changes need a Refresh before this value is current.
	/// </summary>
	int error;
	/* info end */

	void Start() {
	}

	void Update() {
	}

	public void Setup(CharacterData data) {
		this.characterData = data;
		SetupItems();
		Refresh();
	}

	public void Refresh()
	{
		// CancelInvoke drops every pending Invoke on this component, so a name hide queued by an
		// earlier tap cannot fire after the refresh.
		CancelInvoke();
		InactiveItemName();
		error = DetailWindow.CheckEvolution(characterData);

		long req = characterData.master.evolutionCoin;	// 進化に必要なコイン
		long cur = UserData.GetPlayerData().coin;
		// Adds group separators, e.g. 12500 becomes 12,500 in a culture that uses commas.
		string numString = string.Format("{0:#,0}", req);
		// Having exactly the required coins is enough. Only a strictly smaller balance turns the
		// cost red.
		if (cur < req) {
			coinText.text = string.Format("<color=\"red\">{0}</color>", numString);
		} else {
			coinText.text = numString;
		}
	}

	/// <summary>
	/// Reads the live balance instead of the cached error, so it reflects coin changes made since
	/// the last Refresh.
	/// </summary>
	public bool IsShortageCoin() {
		return (UserData.GetPlayerData().coin < characterData.master.evolutionCoin);
	}

	private void SetupItems() {
		CharacterMaster master = characterData.master;
		// Each callback captures a literal index, so tapping a slot shows only that slot's name.
		items[0].Setup(master.evolutionItemAId, master.evolutionItemANum, () => OnClickItemIcon(0));
		items[1].Setup(master.evolutionItemBId, master.evolutionItemBNum, () => OnClickItemIcon(1));
		items[2].Setup(master.evolutionItemCId, master.evolutionItemCNum, () => OnClickItemIcon(2));
		items[3].Setup(master.evolutionItemDId, master.evolutionItemDNum, () => OnClickItemIcon(3));
	}

	public void OnClickShowEvolution() {
		detailWindow.SetMode(FarmScene.Mode.EVOLUTION_AFTER);
	}

	/// <summary>
	/// Hides every name, shows the tapped one, then restarts the timer, so repeated taps each get a
	/// full three seconds.
	/// </summary>
	public void OnClickItemIcon(int index) {
		InactiveItemName();
		items[index].SetActiveItemName(true);
		CancelInvoke();
		// Invoke finds the method by its name string, so renaming InactiveItemName silently stops
		// the auto-hide.
		Invoke("InactiveItemName", 3.0f);
	}

	private void InactiveItemName() {
		foreach (EvolutionItem item in items) {
			item.SetActiveItemName(false);
		}
	}

	public void OnClickEvolution() {
		// Uses the error cached at the last Refresh, not a fresh check.
		if (error > 0) {
			dialogManager.OpenErrorMessage(ErrorMessage.Title.EVOLUTION, error);
			return;
		}
		Action<int> callback = (int selected) => {
			// Only a dialog result of 1 starts the request. Any other result does nothing.
			if (selected == 1) Evolution();
		};
		dialogManager.OpenConfirmDialog(ConfirmDialog.Message.EVOLUTION, ConfirmDialog.Title.EVOLUTION, callback);
	}

	/// <summary>
	/// Collects every item id above zero from slots A to E, in that order. It stores them with the
	/// master id, evolution id, server response and an exp-rise flag in the EvolutionContext
	/// singleton before the scene switch.
	/// </summary>
	void CreateContext( CharacterRankUpResponse response, int lastExp)
	{
		var itemIds = new List<int>();

		CharacterMaster master = characterData.master;
		if (master.evolutionItemAId > 0) {
			itemIds.Add(master.evolutionItemAId);
		}

		if (master.evolutionItemBId > 0) {
			itemIds.Add(master.evolutionItemBId);
		}

		if (master.evolutionItemCId > 0) {
			itemIds.Add(master.evolutionItemCId);
		}

		if (master.evolutionItemDId > 0) {
			itemIds.Add(master.evolutionItemDId);
		}

		if (master.evolutionItemEId > 0) {
			itemIds.Add(master.evolutionItemEId);
		}

		// lastExp is the player's exp from before the request, so true means the stored exp rose
		// during the evolution call.
		bool isExpUpdate = (UserData.GetPlayerData().exp > lastExp);
		EvolutionContext.GetInstance().Set(master.id, master.evolutionId, itemIds, response, isExpUpdate);
	}


	/* API start */
	private void Evolution() {
		StartCoroutine(ConnectEvolution());
	}

	private IEnumerator ConnectEvolution() {
		// Baseline taken before connecting, for the exp comparison in CreateContext.
		int exp = UserData.GetPlayerData().exp;
		CharacterEvolutionConnection con = new CharacterEvolutionConnection(characterData.id.ToString());
		con.Connect(true);
		// Polls once per frame until the request completes.
		while (!con.isDone) {
			yield return null;
		}

		// Success needs both an empty error and HTTP 200. Anything else takes the exception path.
		if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK) {
			CharacterRankUpResponse response = con.GetResponse();
			CreateContext(response, exp);

			UpdateItemCount();

			UserData.GetPlayerData().SetCharacterResponse(response.character);

			// ★分析用
			string item1 = characterData.master.evolutionItemAId.ToString();
			int itemNum1 = characterData.master.evolutionItemANum;
			StartCoroutine(Analytics.TrackEvent(Analytics.FARM_EVO, "1", 1));
			StartCoroutine(Analytics.TrackEvent(Analytics.FARM_EVO, item1, itemNum1));
	
			FarmScene.GotoEvolution();
		} else {
			// Records a generic exception when the connection left none, so HandlingException
			// below has something to process.
			if (BaseSystem.GetException() == null) {
				BaseSystem.SetException(new Exception());
			}
		}

		BaseSystem.HandlingException();
	}

	/// <summary>
	/// Subtracts each used slot's required count from the local item count, e.g. holding 7 with a
	/// requirement of 3 leaves 4. Slots with id zero or below are skipped.
	/// </summary>
	private void UpdateItemCount() {
		CharacterMaster master = characterData.master;

		if (master.evolutionItemAId > 0) {
			int cur = PlayerData.GetItemCount(master.evolutionItemAId);
			PlayerData.SetItemCount(master.evolutionItemAId, cur - master.evolutionItemANum);
		}

		if (master.evolutionItemBId > 0) {
			int cur = PlayerData.GetItemCount(master.evolutionItemBId);
			PlayerData.SetItemCount(master.evolutionItemBId, cur - master.evolutionItemBNum);
		}

		if (master.evolutionItemCId > 0) {
			int cur = PlayerData.GetItemCount(master.evolutionItemCId);
			PlayerData.SetItemCount(master.evolutionItemCId, cur - master.evolutionItemCNum);
		}

		if (master.evolutionItemDId > 0) {
			int cur = PlayerData.GetItemCount(master.evolutionItemDId);
			PlayerData.SetItemCount(master.evolutionItemDId, cur - master.evolutionItemDNum);
		}

		if (master.evolutionItemEId > 0) {
			int cur = PlayerData.GetItemCount(master.evolutionItemEId);
			PlayerData.SetItemCount(master.evolutionItemEId, cur - master.evolutionItemENum);
		}
	}

	/* API end */
}

} // end namespace
