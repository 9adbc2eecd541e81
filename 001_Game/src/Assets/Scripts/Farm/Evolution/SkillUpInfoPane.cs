/*
 * Shows a character's next skill level and its cost in one item kind and coins, and sends the
 * skill level-up request. Setup stops any running level-up coroutine and sets the item name.
 * Refresh then fills the preview through SetAfterSkill and marks shortages in red. OnClickSkillUp
 * checks items, coins and training state with CheckSkillUp and opens a confirm dialog. The
 * coroutine then posts the request, applies the returned character and item use, and plays the
 * pane effect, all under a UI lock. It then calls Setup with the fresh data and starts a second
 * coroutine for the exp animation and an optional rank-up dialog.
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
/// スキルアップ情報ペイン
/// </summary>
public class SkillUpInfoPane : MonoBehaviour
{
	/* ref start */
	[SerializeField] DetailWindow detailWindow;
	[SerializeField] DialogManager dialogManager;
	[SerializeField] CharacterPane characterPane;
	/* ref end */

	/* info start */
	[SerializeField] Text afterSkillName;
	[SerializeField] Text afterSkillLevelText;
	[SerializeField] Image afterSkillLevelMax;
	[SerializeField] Text afterSkillDescription;
	[SerializeField] SkillIcon afterSkillIcon;

	[SerializeField] Text itemText;
	[SerializeField] GameObject itemCheck;
	[SerializeField] Image itemIcon;
	[SerializeField] Text coinText;

	[SerializeField] GameObject itemFukidashi;
	[SerializeField] Text itemName;

	CharacterData characterData;
	/// <summary>
	/// Handle of the running level-up coroutine. Setup and SkillUp keep it so they can stop that
	/// coroutine before starting over.
	/// </summary>
	Coroutine skillUpRoutine;
	/* info end */

	void Start() {
	}

	void Update() {
	}

	public void Setup(CharacterData data) {
		this.characterData = data;
		if (skillUpRoutine != null) {
			StopCoroutine(skillUpRoutine);
		}
		// The result is used without a null check, so skillUpItemId must name an existing item.
		ItemMaster master = ItemMaster.Get(characterData.skillUpItemId);
		itemName.text = master.name;
		Refresh();
	}

	public void OnClickSkillItem() {
		InactiveItemName();
		itemFukidashi.SetActive(true);
		CancelInvoke();
		// Invoke looks the method up by name. The CancelInvoke above restarts the three-second
		// timer on every tap.
		Invoke("InactiveItemName", 3.0f);
	}

	private void InactiveItemName() {
		itemFukidashi.SetActive(false);
	}

	public void Refresh()
	{
		SetAfterSkill();

		int cur = PlayerData.GetItemCount(characterData.skillUpItemId);
		int req = characterData.skillUpItemNum;
		// Only the owned count turns red, e.g. 2 owned of 5 needed shows a red 2 followed by /5.
		string curNum = (cur < req) ? string.Format("<color=\"red\">{0}</color>", cur) : cur.ToString();
		itemText.text = string.Format("{0}/{1}", curNum, req);
		// The check mark appears once owned meets or exceeds the requirement.
		itemCheck.gameObject.SetActive( (cur >= req) );

		itemIcon.sprite = Game.Core.Data.AssetData.GetItemIcon(characterData.skillUpItemId);
		itemIcon.SetNativeSize();

		itemFukidashi.SetActive(false);

		long reqCoin = characterData.skillUpCoin;
		long curCoin = UserData.GetPlayerData().coin;
		string numString = string.Format("{0:#,0}", reqCoin);
		// At max skill level the cost shows as a dash instead of a number.
		if (characterData.skillLevel >= characterData.skill.levelMax) {
			coinText.text = string.Format("{0:#,0}", "-"); // max
		} else {
			coinText.text = (curCoin < reqCoin) ? string.Format("<color=\"red\">{0}</color>", numString) : numString;
		}
	}

	public bool IsShortageCoin() {
		bool isShortage = (UserData.GetPlayerData().coin < characterData.skillUpCoin);
		// At max level no coin shortage is reported, whatever the balance.
		if (characterData.skillLevel >= characterData.skill.levelMax) {
			isShortage = false;
		}
		return isShortage;
	}

	/// <summary>
	/// Builds an error code by OR-ing one flag per failed condition: too few items, too few coins,
	/// or a training course id above zero. A character short on both items and coins gets both
	/// flags, and zero means the level-up may proceed.
	/// </summary>
	public static int CheckSkillUp(CharacterData characterData) {
		int error = 0;

		int cur = PlayerData.GetItemCount(characterData.skillUpItemId);
		int req = characterData.skillUpItemNum;
		long reqCoin = characterData.skillUpCoin;
		long curCoin = UserData.GetPlayerData().coin;
		if (cur < req) error |= ErrorMessage.ERROR_SOUL;
		if (curCoin < reqCoin) error |= ErrorMessage.ERROR_COIN;
		if (characterData.trainingCourseId > 0) error |= ErrorMessage.ERROR_TRAINING;

		return error;
	}

	private void SetAfterSkill() {
		SkillMaster skill = characterData.skill;
		// Previews the next level, e.g. level 4 of max 5 shows level 5. At max level, name, level
		// and description keep their last text and only the max marker shows.
		int level = characterData.skillLevel + 1;
		if (level <= characterData.skill.levelMax) {
			afterSkillName.text = skill.name;
			afterSkillLevelText.text = level.ToString();
			// 説明文の更新
			afterSkillDescription.text = DetailInfoPane.GetSkillDescription(characterData, level, 0);
		}
		afterSkillIcon.SetIcon(skill);
		afterSkillLevelMax.gameObject.SetActive( (characterData.skillLevel >= characterData.skill.levelMax) );
	}

	public void OnClickSkillUp() {
		int error = CheckSkillUp(characterData);
		// Rechecks live values on every tap rather than using a cached error.
		if (error > 0) {
			dialogManager.OpenErrorMessage(ErrorMessage.Title.SKILL_UP, error);
			return;
		}

		Action<int> callback = (int selected) => {
			if (selected == 1) SkillUp();
		};
		dialogManager.OpenConfirmDialog(ConfirmDialog.Message.SKILL_UP, ConfirmDialog.Title.SKILL_UP, callback);
	}

	private void SkillUp() {
		// Stops any earlier request coroutine so that only one level-up coroutine from this pane
		// runs.
		if (skillUpRoutine != null) {
			StopCoroutine(skillUpRoutine);
		}
		skillUpRoutine = StartCoroutine(ConnectSkillUp());
	}

	private IEnumerator ConnectSkillUp() {
		// Player exp before the request, handed to OnCloseLevelUpDialog to detect an exp gain.
		int exp = UserData.GetPlayerData().exp;

		// スキルレベルアップ
		CharacterSkillLevelupConnection con = new CharacterSkillLevelupConnection(characterData.id.ToString());
		con.Connect(true);
		while (!con.isDone) {
			yield return null;
		}

		if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK) {
			// Input stays locked for the whole using block, across the response handling and the
			// level-up effect.
			using(new Base.Ui.UiLocker()) {
				CharacterUseItemResponse response = con.GetResponse();
				PlayerData playerData = UserData.GetPlayerData();
				playerData.SetCharacterResponse(response.character);
				playerData.SetUseItemResponse(response.used_member_items);
				// Read after SetCharacterResponse so it carries the values from the response.
				CharacterData newCharaData = PlayerData.GetCharacterData(characterData.id);

				SetAfterSkill();

				// 演出
				SoundPlayer.PlaySe(SoundConstants.JINGLE_SKILL_LVUP);
				// Waits for the character pane's level-up effect to finish before resetting the
				// pane.
				yield return StartCoroutine(characterPane.StartSkillUp());

				Setup(newCharaData);

				FarmScene.GetInstance().Refresh();

				// ★分析用
				StartCoroutine(Game.Core.Net.Analytics.TrackEvent(Game.Core.Net.Analytics.FARM_SKILLUP, "1", 1));

				// Started separately rather than awaited, and it takes its own UI lock.
				StartCoroutine(OnCloseLevelUpDialog(response, exp));
			}
		} else {
			// Records a generic exception when none is pending, so HandlingException below has
			// something to process.
			if (BaseSystem.GetException() == null) {
				BaseSystem.SetException(new Exception());
			}
		}

		BaseSystem.HandlingException();
	}

	private IEnumerator OnCloseLevelUpDialog(CharacterRankUpResponse response, int lastExp) {
		using(new Base.Ui.UiLocker()) {
			// Plays the exp animation only when player exp rose above the pre-request value.
			if (UserData.GetPlayerData().exp > lastExp) {
				SoundPlayer.PlaySe(SoundConstants.SE_FARM_EX01);
				yield return StartCoroutine(CommonMenuScene.PlayExpAcquisitionAnimation());
			}

			if (response.rankup != null) {
				// new_rank arrives as a string, and int.Parse throws if it is not a whole number.
				int newRank = int.Parse(response.rankup.new_rank);
				Analytics.RankUpTrackEvent(newRank);

				// ★分析用
				Game.Core.Net.Analytics.SetTapjoyCohortVariable(Game.Core.Net.Analytics.PLAYER_RANK, response.rankup.new_rank);

				// With a rank-up the pane refreshes when the dialog closes. Otherwise it refreshes
				// at once.
				dialogManager.OpenRankupDialog(response, () => this.Refresh());
			} else {
				Refresh();
			}
		}
	}
}

} // end namespace
