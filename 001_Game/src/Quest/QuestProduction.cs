/*
 * Plays the first-quest intro. Show fills the message template with difficulty, area and character
 * name, activates the object, loads the character's UI prefab and spawns it under characterParent,
 * scaled, drawn in black and looping the "win" animation. The first click afterwards fades to
 * black, hides the object, calls onClose, then fades back out. isEnd keeps later clicks from
 * starting another fade.
 */
using System;
using System.Collections;

using Base.Ui;



using Game.Core.Net;


using Game.Util;

using UnityEngine;
using EventMenu;
using Spine.Unity;
using UnityEngine.UI;

namespace Quest
{
	/// <summary>
	/// はじめてのクエスト演出
	/// </summary>
	public class QuestProduction : MonoBehaviour
	{
		[SerializeField]
		private Text message;

		[SerializeField]
		private Transform characterParent;

		/// <summary>
		/// キャラクターのアニメーションカーブ
		/// </summary>
		[SerializeField]
		private AnimationCurve animationCurve;

		[SerializeField]
		private float duration = 0.5f;

		/// <summary>
		/// 黒フェードシステム
		/// </summary>
		[SerializeField]
		private Fade fade;

		/// <summary>
		/// 閉じたときの通知
		/// </summary>
		private Action onClose;

		/// <summary>
		/// 終了するとき
		/// </summary>
		private bool isEnd;

		public IEnumerator Show(string difficulty, string areaName, int characterId, string characterName, Action onClose, float characterScale = 1.5f)
		{
			this.onClose = onClose;
			this.isEnd = false;

			// The text already on the label is the format template, with {0} difficulty, {1} area
			// and {2} character name.
			this.message.text = string.Format(this.message.text, difficulty, areaName, characterName);

			this.gameObject.SetActive(true);

			var loader = new AssetLoader();
			loader.AddUiCharacterRequest(characterId);

			yield return StartCoroutine(loader.Load());

			var go = Utility.CreateGameObject(loader.GetUiCharacter<GameObject>(characterId), this.characterParent);
			var s = go.transform.localScale;
			// Sets only x and y to characterScale and keeps the prefab's z.
			s.x = characterScale;
			s.y = characterScale;
			go.transform.localScale = s;
			var skeletonGraphics = go.GetComponentInChildren<SkeletonGraphic>();
			// The black tint turns the character into a silhouette, and tracks are cleared so
			// "win" plays alone on track 0, looping.
			skeletonGraphics.color = Color.black;
			skeletonGraphics.AnimationState.ClearTracks();
			skeletonGraphics.AnimationState.SetAnimation(0, "win", true);
		}

		private void Update()
		{
			if (this.isEnd)
			{
				return;
			}

			if (Input.GetButtonDown("Fire1"))
			{
				this.isEnd = true;
				// The object is hidden and onClose called only once the screen is fully black; the
				// fade-out then runs without a callback.
				this.fade.SetFadeIn(this.animationCurve, this.duration, () =>
				{
					this.gameObject.SetActive(false);
					if (this.onClose != null)
					{
						this.onClose();
					}
					this.fade.SetFadeOut(this.animationCurve, this.duration, () =>
					{
					});
				});
			}
		}
	}
}
