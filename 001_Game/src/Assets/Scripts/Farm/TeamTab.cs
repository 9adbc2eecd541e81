/*
 * Shows one tab per player team, marks the selected team's tab, and asks the server to switch the
 * current team when another tab is tapped. Setup reads the cached player data fetched in Start, so
 * it must run after Start. A tab tap starts a coroutine that waits for the server reply. On
 * success it updates the highlighted tab and the stored selected team id, reloads home characters,
 * and raises onChange. On failure it leaves a generic exception for BaseSystem to handle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Game.Core.Net;
using Game.Sound;


namespace Farm
{
	public class TeamTab : MonoBehaviour {
		[SerializeField]
		private FarmScene farmScene;
		[SerializeField]
		private List<Button> tabButtons;
		[SerializeField]
		private List<Sprite> tabOnSprites;
		[SerializeField]
		private List<Sprite> tabOffSprites;
		[SerializeField]
		private GameObject plusButton;
		/// <summary>
		/// Raised after a successful team change. Setup clears all listeners, so owners must re-add
		/// theirs after each Setup call.
		/// </summary>
		public UnityEngine.Events.UnityEvent onChange;
		
		private PlayerData playerData;
		/// <summary>
		/// Position in tabButtons of the selected team, or -1 when the selected team id is not in
		/// the team list.
		/// </summary>
		private int activeIndex;

		void Start() 
		{
			playerData = UserData.GetPlayerData();
		}
		
		void Update () 
		{
		}

		public void Setup()
		{
			// Clearing here stops repeated Setup calls from stacking copies of the same listener.
			onChange.RemoveAllListeners();
			// The tab index is looked up by team id, since team ids need not match list positions.
			SetSelectTeam(playerData.team.FindIndex(t => t.id == playerData.selectTeamId));
			int teamLength = playerData.team.Count;
			// Tabs beyond the number of teams are hidden; for example, with 2 teams and 4 tabs,
			// tabs 0 and 1 show and the plus button appears.
			for (int i = 0; i < tabButtons.Count; i++) {
				tabButtons[i].gameObject.SetActive (i < teamLength);
			}
			plusButton.SetActive (teamLength < tabButtons.Count);

			SetActiveButtons (true);
		}

		/// <summary>
		/// The selected tab shows its on sprite and cannot be pressed again. With index -1, every
		/// tab is off and pressable. Both sprite lists must be at least as long as tabButtons.
		/// </summary>
		private void SetSelectTeam(int index)
		{
			for (int i = 0; i < tabButtons.Count; i++) {
				tabButtons[i].image.sprite = i == index ? tabOnSprites[i] : tabOffSprites[i];
				tabButtons[i].interactable = i != index;
			}
			activeIndex = index;
		}

		//チーム番号指定
		public void OnClick(int index)
		{
			if (farmScene.IsSelectingCharacter()){
				return;
			}
			
			SoundPlayer.PlaySe(SoundConstants.SE_BUTTON, false);
			// The button index is a list position, and the server is sent that team's id, not the
			// index.
			ConnectChangeTeam(playerData.team[index].id);
		}

		public void OnClickPlus()
		{
			StartCoroutine(Analytics.TrackEvent(Analytics.FARM_TEAM, "1", 1)); // 課金導線ログ(編成画面)
			ShopScene.SetStartMode(ShopScene.Mode.DEPART);
			farmScene.ChangeScene(Game.Constants.SCENE_SHOP);
		}

		/// <summary>
		/// With b false, only the active tab keeps a white disabled tint and the rest turn gray;
		/// the active tab is never interactable.
		/// </summary>
		public void SetActiveButtons(bool b)
		{
			for (int i = 0; i < tabButtons.Count; i++) {
				SetDisabledColor(tabButtons[i], b || i == activeIndex ? Color.white : Color.gray);
				tabButtons[i].interactable = b && i != activeIndex;
			}
		}

		private void SetDisabledColor(Button button, Color color)
		{
			ColorBlock colors = button.colors;
			colors.disabledColor = color;
			button.colors = colors;
		}

		private void ConnectChangeTeam(int no)
		{
			StartCoroutine(ChangeCurrentUnit(no));
		}
		
		private IEnumerator ChangeCurrentUnit(int no)
		{
			var con = new UnitChangeCurrentConnection(no);
			con.Connect();
			
			// Polls once per frame until the request finishes.
			while (!con.isDone) {
				yield return null;
			}
			if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK) {
				int index = playerData.team.FindIndex(t => t.id == no);
				SetSelectTeam(index);
				playerData.selectTeamId = no;
				
				// onChange fires only after home characters finish reloading, so listeners see the
				// new team.
				yield return HomeScene.ReloadCharacters();

				if (onChange != null && !BaseSystem.ExistsException()) {
					onChange.Invoke();
				}
			} else if (!BaseSystem.ExistsException()) {
				BaseSystem.SetException(new System.Exception());
			}
			// Called on both paths, so any pending exception is handled once the request ends.
			BaseSystem.HandlingException();
		}

	}
}
