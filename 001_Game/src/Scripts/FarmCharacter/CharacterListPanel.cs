/*
 * Builds and orders the scrolling list of the player's owned characters. Setup clears any old
 * rows, creates one ListCharacter per character in the player data, restores the saved sort key
 * and order, and then calls Sort. Sort reorders the characterList array with Compare and moves
 * each row's sibling index to match, so the grid shows the same order as the array. The sort
 * buttons and SortWindow change the key or order, re-sort, and write both back to SaveData.
 * CheckScrollPositon turns vertical scrolling and the up and down arrows on or off from the
 * content and window heights.
 */
namespace Farm
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;
	using Game.Core.Net;
	using Base.Ui;

	public class CharacterListPanel : MonoBehaviour
	{
		/// <summary>
		/// TeamSetting adds this to the teaming panel height to get the scroll offset where this
		/// list begins.
		/// </summary>
		public readonly static float TOP_POSITION = 322;

		[SerializeField]
		private FarmScene farmScene = null;

		[SerializeField]
		private GridLayoutGroup layoutGroup = null;
		[SerializeField]
		private ListCharacter listCharacterPrefab = null;

		[SerializeField]
		private Text sortText = null;
		[SerializeField]
		private Text numText = null;

		[SerializeField]
		private GameObject upArrow = null;
		[SerializeField]
		private GameObject downArrow = null;

		[SerializeField]
		private ScrollRect scrollView = null;

		[SerializeField]
		private Button sortAscendButton = null;
		[SerializeField]
		private Button sortDescendButton = null;

		[SerializeField]
		private SortWindow sortWindow = null;

		/// <summary>
		/// Each value's int is an index into SORT_KEY_NAME, the button index SortWindow reports,
		/// and the number stored in SaveData, so the first thirteen values must stay in the same
		/// order as SORT_KEY_NAME. LENGTH has no label.
		/// </summary>
		public enum SortKey
		{
			TIME,
			RARITY,
			LEVEL,
			FAVORITE,       // お気に入り
			ATTRIBUTE,      // タイプ
			WEIGHT,         // 重さ
			DASH,			// ダッシュ
			SPEED,			// スピード
			STAMINA,		// スタミナ
			POCKET,			// ポケット数
			BOOST,			// ブースト

			CONSTITUTION,		// 体質

			TRAINING,       // 自主トレ中

			LENGTH
		}

		/// <summary>
		/// SortWindow makes one button per entry, so this array sets which keys can be picked.
		/// </summary>
		public static readonly string[] SORT_KEY_NAME = new string[]{
			"入手順",
			"レアリティ",
			"レベル",
			"お気に入り",
			"タイプ",
			"重さ",
			"ダッシュ",
			"スピード",
			"スタミナ",
			"ポケット数",
			"ブースト",
			"体質",
			"自主トレ中",
		};

		public enum SortOrder
		{
			ASCEND,
			DESCEND
		}

		private SortKey sortKey;
		private SortOrder sortOrder;

		/// <summary>
		/// Holds one row per owned character. Sort reorders it in place, so GetNextCharacter steps
		/// through characters in the order shown on screen.
		/// </summary>
		private ListCharacter[] characterList;

		void Start()
		{
		}

		void Update()
		{
		}

		/// <summary>
		/// Jumps the content straight back to y = 0 with no animation, then updates the arrows and
		/// the scroll lock for the new position.
		/// </summary>
		public void SetTopPosition()
		{
			Vector2 position = scrollView.content.anchoredPosition;
			position.y = 0;

			scrollView.content.anchoredPosition = position;

			CheckScrollPositon();
		}

		public void Setup()
		{

			// The rows are copied into a list first, and every row under the grid is destroyed, so
			// a second Setup does not add rows on top of the old ones.
			List<ListCharacter> objs = new List<ListCharacter>(this.layoutGroup.GetComponentsInChildren<ListCharacter>());

			objs.ForEach(c =>
			{
				GameObject.Destroy(c.gameObject);
			});

			this.upArrow.gameObject.SetActive(false);
			this.downArrow.gameObject.SetActive(false);

			PlayerData player = UserData.GetPlayerData();
			int playerCharacterNum = player.characterList.Count;
			int characterNum = SettingMaster.Get<int>("num_characters");
			// Shows how many characters are owned against the configured character count, for
			// example "12/200".
			numText.text = string.Format("{0}/{1}", playerCharacterNum, characterNum);

			characterList = new ListCharacter[playerCharacterNum];

			// The saved key and order are cast straight into the enums, so they keep the same
			// number values across sessions.
			SaveData save = SaveData.GetInstance();
			this.sortKey = (SortKey)save.characterSortKey;
			this.sortOrder = (SortOrder)save.characterSortOrder;

			for (int i = 0; i < playerCharacterNum; i++)
			{
				CharacterData character = player.characterList[i];

				ListCharacter obj = Utility.CreateGameObject<ListCharacter>(listCharacterPrefab.gameObject, layoutGroup.transform);
				obj.Setup(character, farmScene.OnClickCharacter, farmScene.OnLongPressCharacter);

				characterList[i] = obj;


				// Rows that report GetIsInSet as false have their transform passed to the farm
				// scenario.
				if (!obj.GetIsInSet())
				{
					farmScene.FarmScenario.SetInSetCharacter(obj.transform);
				}
			}

			Sort();
		}

		/// <summary>
		/// Keeps the existing rows and only refreshes their contents. It then sorts again because
		/// the values being compared may have changed.
		/// </summary>
		public void Refresh()
		{
			foreach (ListCharacter obj in this.layoutGroup.GetComponentsInChildren<ListCharacter>())
			{
				obj.Refresh();
			}

			Sort();
		}

		public void Shake(CharacterData data)
		{
			// Every row except the one whose id matches the given character starts shaking.
			foreach (ListCharacter lc in this.layoutGroup.GetComponentsInChildren<ListCharacter>())
			{
				if (lc.characterData.id != data.id)
				{
					lc.Shake(true);
				}
			}
		}

		public void StopShake()
		{
			foreach (ListCharacter lc in this.layoutGroup.GetComponentsInChildren<ListCharacter>())
			{
				lc.Shake(false);
			}
		}

		public void Sort()
		{

			this.sortText.text = SORT_KEY_NAME[(int)this.sortKey];
			// Only the button for the other direction is shown. For example, while the list is
			// ascending, only the descend button is visible.
			this.sortAscendButton.gameObject.SetActive(this.sortOrder == SortOrder.DESCEND);
			this.sortDescendButton.gameObject.SetActive(this.sortOrder == SortOrder.ASCEND);

			Array.Sort(this.characterList, (a, b) =>
			{
				return Compare(a.characterData, b.characterData);
			});

			// Rows show EXP unless the key is one of the five keys that has its own status view.
			ListCharacter.StatusMode mode = ListCharacter.StatusMode.EXP;
			if (sortKey == SortKey.STAMINA)
			{
				mode = ListCharacter.StatusMode.STAMINA;
			}
			if (sortKey == SortKey.SPEED)
			{
				mode = ListCharacter.StatusMode.SPEED;
			}
			if (sortKey == SortKey.DASH)
			{
				mode = ListCharacter.StatusMode.DASH;
			}
			if (sortKey == SortKey.POCKET)
			{
				mode = ListCharacter.StatusMode.POCKET;
			}
			if (sortKey == SortKey.CONSTITUTION)
			{
				mode = ListCharacter.StatusMode.CONSTITUTION;
			}

			// Setting each sibling index to its array position makes the layout group draw the
			// rows in sorted order.
			for (int i = 0; i < characterList.Length; i++)
			{
				characterList[i].transform.SetSiblingIndex(i);
				characterList[i].SetMode(mode);
			}
		}

		/// <summary>
		/// Compares by the chosen key first. RARITY breaks ties by level. Every other key breaks
		/// ties by rarity. All keys end with master id. For example, with LEVEL ascending, two
		/// level-10 characters with rarities 3 and 5 give -1, so rarity 3 comes first.
		/// </summary>
		private int Compare(CharacterData a, CharacterData b)
		{
			// A multiplier of 1 for ascending and -1 for descending flips every comparison that
			// uses it.
			int order = (int)this.sortOrder == (int)SortOrder.ASCEND ? 1 : -1;

			if (this.sortKey == SortKey.RARITY)
			{
				int result = a.master.rarity.CompareTo(b.master.rarity);
				if (result != 0)
				{
					return result * order;
				}
				result = a.level.CompareTo(b.level);
				if (result != 0)
				{
					return result * order;
				}
			}
			else
			{
				if (this.sortKey == SortKey.TIME)
				{
					int result = a.createTime.CompareTo(b.createTime);
					if (result != 0)
					{
						return result * order;
					}
				}

				if (this.sortKey == SortKey.LEVEL)
				{
					int result = a.level.CompareTo(b.level);
					if (result != 0)
					{
						return result * order;
					}
				}

				if (this.sortKey == SortKey.ATTRIBUTE)
				{
					int result = a.master.attribute.CompareTo(b.master.attribute);
					if (result != 0)
					{
						return result * order;
					}
				}

				if (this.sortKey == SortKey.WEIGHT)
				{
					int result = a.weightType.CompareTo(b.weightType);
					if (result != 0)
					{
						return result * order;
					}
				}

				if (this.sortKey == SortKey.STAMINA)
				{
					int result = a.staminaMax.CompareTo(b.staminaMax);
					if (result != 0)
					{
						return result * order;
					}
				}
				if (this.sortKey == SortKey.SPEED)
				{
					int result = a.speedMax.CompareTo(b.speedMax);
					if (result != 0)
					{
						return result * order;
					}
				}
				if (this.sortKey == SortKey.DASH)
				{
					int result = a.dash.CompareTo(b.dash);
					if (result != 0)
					{
						return result * order;
					}
				}

				if (this.sortKey == SortKey.POCKET)
				{
					int result = a.master.pocket.CompareTo(b.master.pocket);
					if (result != 0)
					{
						return result * order;
					}
				}

				if (this.sortKey == SortKey.CONSTITUTION)
				{
					int result = a.master.personality.type[0].CompareTo(b.master.personality.type[0]);
					if (result != 0)
					{
						return result * order;
					}
				}

				// Ignores the chosen order: characters with a training course id above zero always
				// come before those without. Ties still fall through to rarity and id, and those
				// do follow the order.
				if (this.sortKey == SortKey.TRAINING)
				{
					int result = (a.trainingCourseId > 0).CompareTo(b.trainingCourseId > 0);
					if (result != 0)
					{
						return -result;
					}
				}

				// Ignores the chosen order: the larger favorite value always sorts first.
				if (this.sortKey == SortKey.FAVORITE)
				{
					int result = a.favorite.CompareTo(b.favorite);
					if (result != 0)
					{
						return -result;
					}
				}

				if (this.sortKey == SortKey.BOOST)
				{
					int result = a.boostPlus.CompareTo(b.boostPlus);
					if (result != 0)
					{
						return result * order;
					}
				}

				// This is the shared tie-breaker for every key except RARITY, including a key
				// whose own values were equal.
				int res = a.master.rarity.CompareTo(b.master.rarity);
				if (res != 0)
				{
					return res * order;
				}
			}

			// Two copies of the same master character compare equal here, and Array.Sort does not
			// keep their earlier order.
			return a.master.id.CompareTo(b.master.id) * order;
		}

		/// <summary>
		/// Returns the character addIndex places away from the given one in the current sorted
		/// order, wrapping at both ends. For example, with 5 rows, index 0 and addIndex -1 give (5
		/// + 0 - 1) % 5 = 4. Returns null when the id is not in the list.
		/// </summary>
		public FarmScene.SelectCharacterInfo GetNextCharacter(CharacterData data, int addIndex = 0)
		{
			int index = Array.FindIndex(characterList, o => o.characterData.id == data.id);
			if (index == -1)
			{
				return null;
			}
			index = (characterList.Length + index + addIndex) % characterList.Length;
			return new FarmScene.SelectCharacterInfo(characterList[index].characterData);
		}

		public void OnClickSort()
		{
			// A negative index from the window means it closed without a choice, so the current
			// key is kept and nothing is saved.
			this.sortWindow.Open((int)this.sortKey, index =>
			{
				if (index < 0)
				{
					return;
				}
				this.sortKey = (SortKey)index;
				Sort();
				SaveSort();
			});
		}

		public void OnClickAscend()
		{
			this.sortOrder = SortOrder.ASCEND;
			Sort();
			SaveSort();
		}

		public void OnClickDescend()
		{
			this.sortOrder = SortOrder.DESCEND;
			Sort();
			SaveSort();
		}

		/// <summary>
		/// Writes both the key and the order every time, so Setup can restore exactly what the
		/// player last chose.
		/// </summary>
		private void SaveSort()
		{
			SaveData save = SaveData.GetInstance();
			save.characterSortKey = (int)this.sortKey;
			save.characterSortOrder = (int)this.sortOrder;
			save.Save();
		}

		public void OnValueChanged(Vector2 v)
		{
			CheckScrollPositon();
		}

		/// <summary>
		/// Scrolling is allowed only when the content is taller than the window. Each arrow needs a
		/// 10-unit margin. For example, with a window of 800 and content of 1200, a scroll y of 395
		/// shows the up arrow but hides the down arrow, because 395 is not below 1200 - 800 - 10 =
		/// 390.
		/// </summary>
		private void CheckScrollPositon()
		{
			bool upActive = false;
			bool downActive = false;

			float listWindowHeight = ((RectTransform)scrollView.transform).sizeDelta.y;
			RectTransform content = scrollView.content;
			float contentHeight = content.sizeDelta.y;
			scrollView.vertical = contentHeight > listWindowHeight;
			if (contentHeight > listWindowHeight)
			{
				float scrollPosition = content.anchoredPosition.y;
				upActive = scrollPosition > 10f;
				downActive = scrollPosition < contentHeight - listWindowHeight - 10f;
			}

			// Active state is only written when it changes.
			if (this.upArrow.activeSelf != upActive)
			{
				this.upArrow.SetActive(upActive);
			}
			if (this.downArrow.activeSelf != downActive)
			{
				this.downArrow.SetActive(downActive);
			}
		}

		public void OnClickListTop()
		{
			StartCoroutine(Snap(this.scrollView.content, 0));
		}

		/// <summary>
		/// Eases the content from its current y toward targetY over 0.5 seconds. The eased fraction
		/// is 1 - |(t - 1)^5|, so at t = 0.5 the content has covered 96.875% of the distance. A
		/// UiLocker is held for the whole animation.
		/// </summary>
		private IEnumerator Snap(RectTransform transform, float targetY)
		{

			using (new Base.Ui.UiLocker())
			{
				float lastTime = Time.timeSinceLevelLoad;
				float t = 0;
				float time = 0.5f;
				int power = 5;
				float y0 = transform.anchoredPosition.y;
				while (t <= 1)
				{
					float y = y0 + (targetY - y0) * (1 - Mathf.Abs(Mathf.Pow(t - 1, power)));
					Utility.SetAnchoredPosition(transform, float.NaN, y);

					float now = Time.timeSinceLevelLoad;
					t = (now - lastTime) / time;
					yield return null;
				}
			}
		}
	}
}
