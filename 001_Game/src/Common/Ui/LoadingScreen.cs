/*
 * Reference-counted loading overlay: each SetEnabled call increments a counter and returns the
 * single instance as an IDisposable, and each Dispose decrements it. The first request shows the
 * screen, creates a UiLocker and, after WAIT_TIME, loops the signal animation. When the count
 * returns to zero, the locker is disposed, the end animation plays and the screen hides. Starting
 * and ending both call StopAllCoroutines, so a pending end cannot hide a newly started screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using Base.Ui;

namespace Common.Ui
{
	public class LoadingScreen : MonoBehaviour, IDisposable
	{
		private static readonly string[] SIGNAL_ANIMATION_NAMES = { "ui_roading_roop", "ui_roading_end" };
		private static readonly float WAIT_TIME = 0.3f;
		private enum STATE { LOOP, END };
		[SerializeField]
		private GameObject screen;
		[SerializeField]
		private SkeletonGraphic signalAnimation;
		static LoadingScreen instance = null;
		private int count = 0;
		private UiLocker locker;

		void Awake()
		{
			if (instance != null)
			{
				return;
			}
			instance = this;
		}

		void Start()
		{
			screen.SetActive(false);
		}

		void Update()
		{

		}

		/// <summary>
		/// Returns null when no instance exists or a scene transition is active, so callers must
		/// handle null; a using block accepts it.
		/// </summary>
		public static LoadingScreen SetEnabled() {
			if (instance == null) {
				return null;
			}

			// シーン遷移中はロード画面を表示しない
			if (CommonScene.IsActiveTransition()) {
				return null;
			}

			if (instance.count == 0) {
				instance.StartSignal();
			}
			instance.count++;
			return instance;
		}

		public static bool IsVisible() {
			return (instance != null && instance.count > 0);
		}

		public static bool IsLoading()
		{
			return (instance != null
				&& instance.screen.activeSelf);
		}


		public void Dispose() {
			if (instance == null)
			{
				return;
			}

			// Skipped while the screen is already hidden and clamped at zero, so extra Dispose
			// calls cannot drive the count negative.
			if (!screen.activeSelf) {
				return;
			}

			count--;
			if (count < 0) {
				count = 0;
			}
			if (count == 0) {
				EndSignal();
			}
		}

		public void StartSignal()
		{
			locker = new UiLocker();

			StopAllCoroutines();
			screen.SetActive(true);
			signalAnimation.gameObject.SetActive(false);

			StartCoroutine(StartSignalRoutine());
		}

		private IEnumerator StartSignalRoutine() {
			// Because of this delay, loads shorter than 0.3 s show only the plain screen, and
			// EndSignalRoutine then hides it without the end animation.
			yield return new WaitForSeconds(WAIT_TIME);
			signalAnimation.gameObject.SetActive(true);
			signalAnimation.AnimationState.ClearTracks();
			signalAnimation.AnimationState.SetAnimation(0, SIGNAL_ANIMATION_NAMES[(int)STATE.LOOP], true);
		}

		public void EndSignal()
		{
			// ロック解除
			if (locker != null)
			{
				locker.Dispose();
			}
			locker = null;

			StopAllCoroutines();

			StartCoroutine(EndSignalRoutine());
		}

		private IEnumerator EndSignalRoutine() {
			if (signalAnimation.gameObject.activeSelf) {
				float signalEndTime = signalAnimation.AnimationState.Data.SkeletonData.FindAnimation(SIGNAL_ANIMATION_NAMES[(int)STATE.END]).Duration;
				signalAnimation.AnimationState.ClearTracks();
				signalAnimation.AnimationState.SetAnimation(0, SIGNAL_ANIMATION_NAMES[(int)STATE.END], false);
				yield return new WaitForSeconds(signalEndTime);
			}
			screen.SetActive(false);
		}
	}
}
