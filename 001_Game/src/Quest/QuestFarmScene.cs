/*
 * Drives the quest team-building screen. Each time it is shown, it rebuilds the character panel,
 * team setting and teaming panel, and keeps the three on-screen team characters in a list whose
 * order matches their slots. Static getters read the most recently constructed instance to hand
 * out sprites and the viewport. Selecting a character stores a pending selection, and the next
 * click on a team or roster character sends a unit-change request that swaps the two, then
 * refreshes the team display. Movement helpers slide team characters between the fixed slot
 * positions and a spot OUT_X further right.
 */
using System.Collections;
using System.Collections.Generic;
using Base.Ui;
using UnityEngine;
using Spine.Unity;
using UnityEngine.SceneManagement;
using Game.Core.Net;
using UnityEngine.UI;
using Game;
using Game.Core;
using Evolution;
using Game.Core.Data;
using Game.Sound;
using Common.Ui;

namespace Quest
{
	public class QuestFarmScene : BaseMenuScene
	{
		/// <summary>
		/// Records itself as the static instance that every static member reads; a later
		/// construction replaces it.
		/// </summary>
		public QuestFarmScene() : base()
		{
			instance = this;
		}

		private static QuestFarmScene instance = null;

		[SerializeField]
		private RectTransform viewport;
		[SerializeField]
		private QuestTeamSetting teamSetting;
		[SerializeField]
		private Sprite nothingSprite;
		[SerializeField]
		private List<Sprite> attributeIconSprites;
		[SerializeField]
		private List<Sprite> weightSprites;
		[SerializeField]
		private List<Sprite> weight2Sprites;
		[SerializeField]
		private QuestCharacterPanel questCharacterPanel;
		[SerializeField]
		private QuestTeamingPanel questTeamingPanel;

		private Home.SceneScroller sceneScroller;
		private List<MovingCharacter> movingCharacters;
		private FarmScene.SelectCharacterInfo selectCharacterInfo;
		/// <summary>
		/// Slot positions for team orders 0 to 2, left to right. The x values decide where
		/// characters walk, and y is added as an offset in SetCharacterPositionY.
		/// </summary>
		private static readonly Vector2[] TEAM_POSITIONS = new Vector2[] { new Vector2(-5.5f, -1.5f), new Vector2(-1f, -1.5f), new Vector2(3.5f, -1.5f) };
		/// <summary>
		/// Distance added to a slot's x to park a character to the right; for example, slot 0 goes
		/// to -5.5 + 15 = 9.5.
		/// </summary>
		private static readonly float OUT_X = 15f;

		public enum Mode
		{
			FARM,
			DETAIL,
			TRAINING,
			LEVELUP,
			SKILL,
			EVOLUTION,
			EVOLUTION_AFTER,
			ITEM,
			EVOLUTION_BEFORE,
			PROFILE,
		};

		#region Override
		public static RectTransform GetViewposrt()
		{
			return instance.viewport;
		}

		public override IEnumerator LoadAssets()
		{
			yield return base.LoadAssets();
		}

		public override void OnShow()
		{
			base.OnShow();
			Setup();
		}

		#endregion

		#region Method
		/// <summary>
		/// Runs on every show, after the base OnShow, and drops any pending selection so a
		/// selection made before hiding cannot trigger a swap afterwards.
		/// </summary>
		public void Setup()
		{
			questCharacterPanel.Setup();
			questCharacterPanel.MoveInitPosition(false);
			movingCharacters = questCharacterPanel.GetMovingCharcters();
			teamSetting.Init();
			questTeamingPanel.Setup();

			selectCharacterInfo = null;

			for (int i = 0; i < movingCharacters.Count; i++)
			{
				// Makes each character's x scale positive, undoing any mirroring left from earlier
				// moves, while keeping y and z.
				Character ch = movingCharacters[i].GetComponentInChildren<Character>();
				Vector3 s = ch.transform.localScale;
				s.x = Mathf.Abs(ch.transform.localScale.x);
				ch.transform.localScale = s;
			}
		}
		#endregion

		#region Getter
		public static GameObject GetUiCharacterPrefab(int id)
		{
			return HomeScene.GetUiCharacterPrefab(id);
		}

		public static Sprite GetRaceItemSprite(int id)
		{
			// Id 0 means no item and gets nothingSprite; any other id is looked up as an item
			// icon.
			if (id == 0)
			{
				return instance.nothingSprite;
			}
			return AssetData.GetItemIcon(id);
		}
		/// <summary>
		/// 属性アイコン取得
		/// </summary>
		/// <returns>The attribute icon sprite.</returns>
		/// <param name="id">Identifier.</param>
		public static Sprite GetAttributeIconSprite(int id)
		{
			// Ids are 1-based: id 1 returns the first sprite, and 0 or an id past the list count
			// throws.
			return instance.attributeIconSprites[id - 1];
		}
		/// <summary>
		/// 天候アイコン取得
		/// </summary>
		/// <returns>The weight sprite.</returns>
		/// <param name="type">Type.</param>
		public static Sprite GetWeightSprite(int type)
		{
			// Same 1-based indexing as the attribute icons, over weightSprites.
			return instance.weightSprites[type - 1];
		}
		/// <summary>
		/// 天候アイコン取得
		/// </summary>
		/// <returns>The weight sprite.</returns>
		/// <param name="type">Type.</param>
		public static Sprite GetWeight2Sprite(int type)
		{
			// Same 1-based indexing, over the second weight sprite list.
			return instance.weight2Sprites[type - 1];
		}
		#endregion

		#region Setter
		public static void SetEnabledSceneChange(bool b)
		{

		}

		public void SetTitle(Mode mode)
		{

		}

		public void SetTicker(Mode mode)
		{

		}
		#endregion

		#region Current

		public bool IsCenter()
		{
			// Compares against 0 with float tolerance, so a viewport settled a hair off centre
			// still counts.
			return Mathf.Approximately(viewport.anchoredPosition.x, 0f);
		}

		/// <summary>
		/// Refuses while the loading screen is visible or when the active Unity scene is not the
		/// home scene.
		/// </summary>
		public bool CanCheckFinishTraining()
		{
			if (LoadingScreen.IsVisible())
			{
				return false;
			}

			if (SceneManager.GetActiveScene().name != Constants.SCENE_HOME)
			{
				return false;
			}
			return true;
		}

		public void Refresh()
		{
			teamSetting.Refresh();
		}

		#endregion

		#region Common UI

		public static void GoHome()
		{
			instance.sceneScroller.Snap(0);
		}

		/// <summary>
		/// Keeps the UI locked until the slowest character has walked off, so the scene change
		/// starts only after the exit animation.
		/// </summary>
		IEnumerator GotoRaceMenu()
		{
			SetEnabledSceneChange(false);

			using (new UiLocker())
			{
				float time = MoveRightPosition();
				yield return new WaitForSeconds(time);

				ChangeScene(Constants.SCENE_RACE_MENU, false);
			}
		}

		public static void GotoEvolution()
		{
			instance.ChangeScene(Constants.SCENE_EVOLUTION, true);
		}
		#endregion

		#region Input
		#region Change Scene
		public void OnClickHome()
		{
			sceneScroller.Snap(0);
		}

		public void OnClickRace()
		{
			StartCoroutine(GotoRaceMenu());
		}
		#endregion
		#endregion

		#region Common
		/// <summary>
		/// Checks only the x of the first three characters against their slots; y is ignored.
		/// </summary>
		private bool IsTeamPosition()
		{
			for (int i = 0; i < 3; ++i)
			{
				if (!Mathf.Approximately(movingCharacters[i].GetPos().x, TEAM_POSITIONS[i].x))
				{
					return false;
				}
			}
			return true;
		}

		#region Move Animation
		/// <summary>
		/// Coming from the race menu, each character is first placed at its offscreen spot on its
		/// slot's row and then walks back. The wait covers the longest of the three moves.
		/// </summary>
		IEnumerator MoveFrom(bool fromRace)
		{
			using (new UiLocker())
			{
				float time = 0f;

				SoundPlayer.PlaySe(SoundConstants.SE_MOVE01);
				for (int i = 0; i < 3; ++i)
				{
					MovingCharacter ch = movingCharacters[i];
					if (fromRace)
					{
						ch.SetPos(TEAM_POSITIONS[i].x + OUT_X, TEAM_POSITIONS[i].y);
					}
					float f = ch.MoveTo(TEAM_POSITIONS[i], HomeScene.Mode.FARM);

					if (f > time)
					{
						time = f;
					}
				}
				yield return new WaitForSeconds(time);
			}

		}

		/// <summary>
		/// Sends each character to its slot x plus OUT_X, keeping its current y. Returns the
		/// longest move time so the caller can wait for all three.
		/// </summary>
		private float MoveRightPosition()
		{
			float time = 0f;

			SoundPlayer.PlaySe(SoundConstants.SE_MOVE01);
			for (int i = 0; i < 3; ++i)
			{
				MovingCharacter ch = movingCharacters[i];
				Vector2 pos = ch.GetPos();
				pos.x = TEAM_POSITIONS[i].x + OUT_X;
				float f = ch.MoveTo(pos, HomeScene.Mode.RACE_MENU, false);
				if (f > time)
				{
					time = f;
				}
			}
			return time;
		}
		#endregion
		#endregion
		#region TimeLimit
		public void SetTeamCharacter(int index, CharacterData data)
		{
			movingCharacters[index].SetCharacter(data);
		}

		/// <summary>
		/// Index must be 0 or 1 because index + 1 is used. Each of the two characters walks to the
		/// other's slot x and keeps its own y, then the list entries are exchanged so list order
		/// still matches slot order. For example, with index 1 the character at -1 heads to 3.5 and
		/// the one at 3.5 heads to -1.
		/// </summary>
		public void SwapTeamOrder(int index)
		{
			Vector2 pos1 = movingCharacters[index].GetPos();
			pos1.x = TEAM_POSITIONS[index + 1].x;

			Vector2 pos2 = movingCharacters[index + 1].GetPos();
			pos2.x = TEAM_POSITIONS[index].x;

			SoundPlayer.PlaySe(SoundConstants.SE_MOVE01);

			movingCharacters[index].MoveTo(pos1, HomeScene.Mode.FARM, false);
			movingCharacters[index + 1].MoveTo(pos2, HomeScene.Mode.FARM, false);

			MovingCharacter temp = movingCharacters[index];
			movingCharacters[index] = movingCharacters[index + 1];
			movingCharacters[index + 1] = temp;
		}

		/// <summary>
		/// The y value is an offset from each slot's own y, so 0 puts all three at -1.5.
		/// </summary>
		public void SetCharacterPositionY(float y)
		{
			for (int i = 0; i < 3; ++i)
			{
				movingCharacters[i].SetPos(movingCharacters[i].GetPos().x, y + TEAM_POSITIONS[i].y);
			}
		}

		public static void SetCharacterTeamPosition()
		{
			instance.SetCharacterPositionY(0f);
		}
		#endregion
		public static Sprite GetCharacterIcon(int id)
		{
			return AssetData.GetCharacterIcon(id);
		}

		#region SelectCharacter
		public bool IsSelectingCharacter()
		{
			return selectCharacterInfo != null;
		}

		/// <summary>
		/// The selected character shakes in teamSetting until CanselSelectCharacter stops it.
		/// </summary>
		public void SetSelectedCharacter(FarmScene.SelectCharacterInfo info)
		{
			selectCharacterInfo = info;
			teamSetting.Shake(info);
		}

		public void CanselSelectCharacter()
		{
			if (selectCharacterInfo == null)
			{
				return;
			}
			teamSetting.StopShake();
			selectCharacterInfo = null;
		}

		/// <summary>
		/// Without a pending selection the click only clears state; with one, the selected and
		/// clicked characters are swapped. The selection is cleared before the swap request
		/// finishes.
		/// </summary>
		public void OnClickTeamCharacter(int id, int order)
		{
			var targetInfo = new FarmScene.SelectCharacterInfo(PlayerData.GetTeamData(id), order);

			if (IsSelectingCharacter())
			{
				SwapCharacter(targetInfo);
			}
			selectCharacterInfo = null;
		}

		public void OnClickCharacter(int id)
		{
			var targetInfo = new FarmScene.SelectCharacterInfo(PlayerData.GetCharacterData(id));

			if (IsSelectingCharacter())
			{
				SwapCharacter(targetInfo);
			}
			selectCharacterInfo = null;
		}

		/// <summary>
		/// Passes the clicked character first and the previously selected one second; ConnectSwap's
		/// branches depend on this order.
		/// </summary>
		void SwapCharacter(FarmScene.SelectCharacterInfo target)
		{
			int targetId = target.GetCharacterData().id;
			int selectedId = selectCharacterInfo.GetCharacterData().id;
			Swap(targetId, selectedId);
		}
		#endregion

		#region Swap Party Connect
		void Swap(int id1, int id2)
		{
			StartCoroutine(ConnectSwap(id1, id2));
		}

		/// <summary>
		/// Builds a unit-change request for the selected team in which only the changed slots carry
		/// an id. If id2 is not in the team, it takes id1's slot and also the leader field when id1
		/// was leader. For example, with team [10,20,30] and Swap(20, 99), only character_id2 =
		/// "99" is sent. If both ids are in the team, their slots are exchanged and no leader is
		/// sent.
		/// </summary>
		IEnumerator ConnectSwap(int id1, int id2)
		{
			string character_id1 = null;
			string character_id2 = null;
			string character_id3 = null;
			string leader_character_id = null;

			var teamData = PlayerData.GetSelectTeamData();

			var index1 = teamData.characterList.FindIndex(c => c.id == id1);
			var index2 = teamData.characterList.FindIndex(c => c.id == id2);

			if (index2 < 0)
			{
				character_id1 = (index1 == 0) ? id2.ToString() : null;
				character_id2 = (index1 == 1) ? id2.ToString() : null;
				character_id3 = (index1 == 2) ? id2.ToString() : null;
				leader_character_id = (index1 == teamData.leaderIndex) ? id2.ToString() : null;
			}
			else if (index1 < 0)
			{
				character_id1 = (index2 == 0) ? id1.ToString() : null;
				character_id2 = (index2 == 1) ? id1.ToString() : null;
				character_id3 = (index2 == 2) ? id1.ToString() : null;
				leader_character_id = (index2 == teamData.leaderIndex) ? id1.ToString() : null;
			}
			else
			{
				character_id1 = (index1 == 0) ? id2.ToString() : ((index2 == 0) ? id1.ToString() : null);
				character_id2 = (index1 == 1) ? id2.ToString() : ((index2 == 1) ? id1.ToString() : null);
				character_id3 = (index1 == 2) ? id2.ToString() : ((index2 == 2) ? id1.ToString() : null);
			}

			var connection = new UnitChangeConnection(teamData.id, character_id1, character_id2, character_id3, leader_character_id, null);
			connection.Connect(true);

			while (!connection.isDone)
			{
				yield return null;
			}

			if (string.IsNullOrEmpty(connection.error) && connection.responseCode == HttpStatus.OK)
			{
				{
					// ユニット入れ替え成功
					UserData.GetPlayerData().SetUnitResponse(connection.GetResponse().unit);

					// Characters are reloaded only when one of them came from outside the team,
					// before the team display refreshes.
					if (index1 < 0 || index2 < 0)
					{
						yield return StartCoroutine(HomeScene.ReloadCharacters());
					}

					teamSetting.Refresh();
				}
			}
			else
			{
				// On failure, a generic exception is recorded unless one is already pending;
				// HandlingException then runs on both paths.
				if (BaseSystem.GetException() == null)
				{
					BaseSystem.SetException(new System.Exception());
				}
			}

			HandlingException();
		}

		#endregion

		public void SetPlaySelectSe(bool flag)
		{
			questTeamingPanel.SetPlaySelectSe(flag);
		}
	};
}
