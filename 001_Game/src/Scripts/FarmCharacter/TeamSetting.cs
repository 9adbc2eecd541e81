/*
 * Controls the vertical layout of the farm screen, with the team panel at the top and the
 * character list below it. Init sets up both panels, then jumps to the top. Moving the content
 * also moves the farm scene characters by y/100. Snap animates the scroll between the top (y = 0)
 * and the list start (team panel height + CharacterListPanel.TOP_POSITION). It marks scrolling for
 * IsScrolling, hides the top buttons while moving, and updates the scene mode, ticker and title.
 * Shake, StopShake and Refresh are passed on to both panels.
 */
namespace Farm
{
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.EventSystems;
	using UnityEngine.UI;
	using Game.Sound;

	public class TeamSetting : MonoBehaviour
	{
		[SerializeField]
		private FarmScene farmScene = null;

		[SerializeField]
		private TeamingPanel teamingPanel = null;
		[SerializeField]
		private CharacterListPanel characterListPanel = null;

		[SerializeField]
		private RectTransform content = null;

		[SerializeField]
		private Button upButton = null;

		[SerializeField]
		private GameObject sideButtons = null;
		[SerializeField]
		private GameObject title = null;
		[SerializeField]
		private GameObject helpButton = null;

		private bool scrolling;

		void Start()
		{
		}

		void Update()
		{
		}


		public void Init()
		{
			this.scrolling = false;

			this.teamingPanel.Setup();
			this.characterListPanel.Setup();
			SetTopPosition();
		}

		public void RefreshList()
		{
			this.teamingPanel.RefreshList();
		}

		private void SetScrollPosition(float y)
		{
			Utility.SetAnchoredPosition(this.content, float.NaN, y);
			// Keeps the farm scene characters in step with the scroll. For example, y = 500 moves
			// them to 5.
			this.farmScene.SetCharacterPositionY(y / 100);
		}


		public void SetTopPosition()
		{
			SetMode(FarmScene.Mode.FARM);
			ActiveButtons(true);
			SetScrollPosition(0);
		}

		public void SetListTopPosition()
		{
			SetMode(FarmScene.Mode.LIST);
			ActiveButtons(false);
			// The list start is below the team panel plus a fixed 322 offset.
			SetScrollPosition(this.teamingPanel.GetHeight() + CharacterListPanel.TOP_POSITION);
		}

		public bool IsScrolling()
		{
			Debug.Log("TeamSetting.IsScrolling() scrolling : " + this.scrolling);
			return this.scrolling;
		}

		private void SetActiveTopObjects(bool b)
		{
			this.sideButtons.SetActive(b);
			this.title.SetActive(b);
			this.helpButton.SetActive(b);
		}

		/// <summary>
		/// At the top, the side buttons, title and help are shown and the up button is hidden. Away
		/// from the top, it is the other way round.
		/// </summary>
		private void ActiveButtons(bool isTop)
		{
			SetActiveTopObjects(isTop);
			this.upButton.gameObject.SetActive(!isTop);
			this.farmScene.SetActiveAnimationTitle();
		}

		public void Refresh()
		{
			this.teamingPanel.Refresh();
			this.characterListPanel.Refresh();
			StopShake();
		}

		public void Shake(FarmScene.SelectCharacterInfo info)
		{
			CharacterData data = info.GetCharacterData();
			this.teamingPanel.Shake(data);
			this.characterListPanel.Shake(data);
		}

		public void StopShake()
		{
			this.teamingPanel.StopShake();
			this.characterListPanel.StopShake();
		}

		public void InitPosition()
		{
			this.characterListPanel.SetTopPosition();
		}

		public void OnClickTop()
		{
			SoundPlayer.PlaySe(SoundConstants.SE_BUTTON);
			// Stops a snap already running, so two animations do not move the content at once.
			StopAllCoroutines();
			StartCoroutine(Snap(0));
			SetMode(FarmScene.Mode.FARM);
		}

		public void OnClickListTop()
		{
			StopAllCoroutines();
			StartCoroutine(Snap(this.teamingPanel.GetHeight() + CharacterListPanel.TOP_POSITION));
			SetMode(FarmScene.Mode.LIST);
		}


		private void SetMode(FarmScene.Mode mode)
		{
			this.farmScene.SetMode(mode);
			this.farmScene.SetTicker(mode);
			this.farmScene.SetTitle(mode, true);
		}

		/// <summary>
		/// Uses the same ease-out curve as the list panel's snap, but over 1 second. Once it ends,
		/// the buttons match whether the target was the top (y = 0).
		/// </summary>
		private IEnumerator Snap(float targetY)
		{
			this.scrolling = true;

			SetActiveTopObjects(false);
			this.upButton.gameObject.SetActive(false);

			using (new Base.Ui.UiLocker())
			{
				float lastTime = Time.timeSinceLevelLoad;
				float t = 0;
				float time = 1;
				int power = 5;
				float y0 = content.anchoredPosition.y;
				while (t <= 1)
				{
					float y = y0 + (targetY - y0) * (1 - Mathf.Abs(Mathf.Pow(t - 1, power)));
					SetScrollPosition(y);

					float now = Time.timeSinceLevelLoad;
					t = (now - lastTime) / time;
					yield return null;
				}
			}

			ActiveButtons(targetY == 0);
			this.scrolling = false;
		}
	}
}
