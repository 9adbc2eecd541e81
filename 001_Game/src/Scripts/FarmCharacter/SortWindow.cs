/*
 * A modal picker for the character list's sort key. The first Open builds one button per
 * SORT_KEY_NAME entry. Each Open stores the callback, turns the scene blur on, shows the window
 * and highlights the current key. Closing hides the window, turns the blur off and passes the
 * chosen index to the callback, or -1 when closed without a choice.
 */
namespace Farm
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// キャラクター一覧のソート選択
	/// </summary>
	public class SortWindow : MonoBehaviour, Base.Ui.IEscapeHandler
	{
		[SerializeField]
		private FarmScene farmScene = null;

		[SerializeField]
		private Button sortButtonPrefab = null;
		[SerializeField]
		private GridLayoutGroup layoutGroup = null;

		[SerializeField]
		private Sprite normalBg = null;
		[SerializeField]
		private Sprite selectedBg = null;

		private bool initialized = false;

		/// <summary>
		/// These are the button backgrounds in label order, so a list position is also a sort key
		/// index.
		/// </summary>
		private List<Image> images = new List<Image>();

		private Action<int> onClose;

		void Start()
		{
		}

		void Update()
		{
		}

		private void InitComponents()
		{
			if (initialized)
			{
				return;
			}

			images.Clear();

			for (int i = 0; i < CharacterListPanel.SORT_KEY_NAME.Length; i++)
			{
				Button button = Utility.CreateGameObject<Button>(sortButtonPrefab.gameObject, layoutGroup.transform);
				// The loop variable is copied into a local so each listener keeps its own index
				// instead of sharing one variable.
				int index = i;
				button.onClick.AddListener(() =>
				{
					OnClickSortButtont(index);
				});
				button.GetComponentInChildren<Text>().text = CharacterListPanel.SORT_KEY_NAME[i];
				images.Add(button.GetComponent<Image>());
			}

			this.initialized = true;
		}

		public void Open(int selected, Action<int> onClose)
		{
			InitComponents();

			this.onClose = onClose;

			farmScene.SetActiveBlur(true);

			gameObject.SetActive(true);

			SetButtonBg(selected);
		}

		private void SetButtonBg(int selected)
		{
			for (int i = 0; i < images.Count; i++)
			{
				images[i].sprite = i == selected ? selectedBg : normalBg;
			}
		}

		/// <summary>
		/// The default of -1 tells the caller that no key was chosen.
		/// </summary>
		private void Close(int index = -1)
		{
			gameObject.SetActive(false);
			farmScene.SetActiveBlur(false);

			if (this.onClose != null)
			{
				this.onClose(index);
			}
		}

		public void OnClickSortButtont(int index)
		{
			Close(index);
		}

		public void OnClickClose()
		{
			Close();
		}

		/// <summary>
		/// Does nothing and returns false when the home scene is not in front or farmScene.isOpen()
		/// is true. Otherwise it closes without a choice and returns true.
		/// </summary>
		public bool OnEscape()
		{
			if (!HomeScene.GetInstance().IsActiveAndFront()) { return false; }
			if (this.farmScene.isOpen()) { return false; }
			Close();
			return true;
		}
	}
}
