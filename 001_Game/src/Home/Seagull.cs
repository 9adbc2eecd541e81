/*
 * Runs a home-screen seagull that offers a rewarded video ad once the player's movie time has
 * passed and an ad is ready. Update polls CheckMovie, which switches only between NONE and STAY; a
 * tap in STAY moves to PLAY, locks the UI and opens a confirm dialog. Option 0 sends a skip-start
 * request and plays the down animation, and any other option sends a play-start request and starts
 * the ad. The ad's status callbacks return the state to NONE and, after a finished ad, request the
 * end and show the reward. The request coroutines report failures through BaseSystem's shared
 * exception slot.
 */
using System;
using System.Collections;
using UnityEngine;
using Spine.Unity;
using Game.Core.Net;
using Base.Ui;
using AdfurikunMovieRewardUtility;

namespace Home
{
	public class Seagull : MonoBehaviour
	{
		[SerializeField]
		HomeScene homeScene;

		[SerializeField]
		SkeletonGraphic seagullAnimation;

		/// <summary>
		/// Length in seconds of the down animation, read in Start; the DOWN coroutine waits this
		/// long before returning to NONE.
		/// </summary>
		float seagullDownTime;

		/// <summary>
		/// STAY and DOWN also serve as indexes into SEAGULL_ANIMATION_NAMES, so their order must
		/// match that array.
		/// </summary>
		enum STATE
		{
			STAY,
			DOWN,
			NONE,
			PLAY,
		}

		enum PLAY_STATE
		{
			START,
			FAILED,
			FINISH,
		}

		STATE state = STATE.NONE;

		/// <summary>
		/// Set by the movie status callbacks; only FINISH makes the close callback request the
		/// reward.
		/// </summary>
		PLAY_STATE playState;

		static readonly string[] SEAGULL_ANIMATION_NAMES =
		{
			"stay",
			"down",
		};

		UiLocker uiLocker;

		void Start()
		{
			seagullDownTime = seagullAnimation.AnimationState.Data.SkeletonData.FindAnimation(SEAGULL_ANIMATION_NAMES[(int)STATE.DOWN]).Duration;

			if (Tutorial.TutorialScreen.Instance.GetIsTutorial())
			{
				gameObject.SetActive(false);
			}
		}

		void Update()
		{
			CheckMovie();
		}

		void OnDisable()
		{
			SetEnabledUiLocker(false);
		}

		public void Setup()
		{
			SetState(STATE.NONE);
		}

		void CheckMovie()
		{
			// PLAY and DOWN are left alone, so polling cannot hide the seagull during an ad or
			// during the down animation.
			if (state == STATE.PLAY || state == STATE.DOWN)
			{
				return;
			}

			// Playable only when a movie time is set and server time has reached it; a null
			// movieTime fails the pattern. For example, a movie time of 12:00 and a server time of
			// 12:05 give true, and an ad must still be prepared.
			var isPlayable = UserData.GetPlayerData().movieTime is DateTime time && ServerDateTime.Now >= time;

			isPlayable &= AdManager.IsPrepare();

			// Only the NONE to STAY and STAY to NONE changes happen here, so frames with the same
			// result change nothing.
			if (isPlayable && state == STATE.NONE)
			{
				SetState(STATE.STAY);
			}

			if (!isPlayable && state == STATE.STAY)
			{
				SetState(STATE.NONE);
			}
		}

		public void OnClickSeagull()
		{
			if (state != STATE.STAY)
			{
				return;
			}

			// Entering PLAY at once blocks further taps and keeps CheckMovie from hiding the
			// seagull while the dialog is open.
			SetState(STATE.PLAY);
			Game.Sound.SoundPlayer.PlaySe(62);

			StartCoroutine(Analytics.TrackEvent(Analytics.HOME, "3", 1));

			homeScene.OpenPlayMovieConfirmDialog(o =>
			{
				// Option 0 is tracked with "n" and takes the skip-start request; any other option
				// starts the ad.
				if (o == 0)
				{
					Analytics.TrackTapjoyEvent("広告", "動画リワード広告", "n", null, 0L);
				}

				StartMoviePlay(o == 0);
			});
		}

		/// <summary>
		/// Any existing lock is disposed first, so at most one is held; every state other than PLAY
		/// ends with no lock.
		/// </summary>
		private void SetEnabledUiLocker(bool b)
		{
			if (uiLocker != null)
			{
				uiLocker.Dispose();
				uiLocker = null;
			}
			if (b)
			{
				uiLocker = new UiLocker(this.gameObject);
			}
		}

		void SetState(STATE state)
		{
			this.state = state;

			SetEnabledUiLocker(state == STATE.PLAY);

			// PLAY leaves the animation object as it is; only STAY and DOWN show it and start
			// their animation.
			if (state == STATE.STAY || state == STATE.DOWN)
			{
				seagullAnimation.gameObject.SetActive(true);
				StartCoroutine(SetAnimation(state));
			}

			else if (state == STATE.NONE)
			{
				seagullAnimation.gameObject.SetActive(false);
			}
		}

		IEnumerator SetAnimation(STATE state)
		{
			this.state = state;
			if (state == STATE.STAY)
			{
				seagullAnimation.AnimationState.ClearTracks();
				seagullAnimation.AnimationState.SetAnimation(0, SEAGULL_ANIMATION_NAMES[(int)this.state], true);
			}
			else if (state == STATE.DOWN)
			{
				seagullAnimation.AnimationState.ClearTracks();
				seagullAnimation.AnimationState.SetAnimation(0, SEAGULL_ANIMATION_NAMES[(int)this.state], false);

				// After the one-shot down animation ends, the seagull returns to NONE and is
				// hidden.
				yield return new WaitForSeconds(seagullDownTime);

				SetState(STATE.NONE);
			}
		}

		/// <summary>
		/// Passed to AdManager.Play; the checks are separate ifs, so each status takes only its
		/// matching branch.
		/// </summary>
		public void OnChangeMovieRewardStatus(ADF_MovieStatus state)
		{
			if (state == ADF_MovieStatus.adf_mr_status_play)
			{
				Debug.Log("[HomeScene] 再生開始");
				SoundManager.Pause();

				playState = PLAY_STATE.START;
			}
			// On a load or close error, the state returns to NONE, which also releases the UI
			// lock, and no reward is requested.
			if (state == ADF_MovieStatus.adf_mr_status_close_error || state == ADF_MovieStatus.adf_mr_status_load_error)
			{
				Debug.Log("[HomeScene] 再生失敗");
				SoundManager.Resume();

				SetState(STATE.NONE);
				playState = PLAY_STATE.FAILED;
			}
			if (state == ADF_MovieStatus.adf_mr_status_finish)
			{
				Debug.Log("[HomeScene] 再生完了");

				playState = PLAY_STATE.FINISH;
			}
			if (state == ADF_MovieStatus.adf_mr_status_close)
			{
				Debug.Log("[HomeScene] 動画を閉じた");
				SoundManager.Resume();

				SetState(STATE.NONE);

				// The end request is sent only if a finish status arrived before close; closing
				// early gives no reward.
				if (playState == PLAY_STATE.FINISH)
				{
					FinishMoviePlay();
				}
			}
		}

		void OpenRewardDialog(int id, PresentCharacterData character, int num)
		{
			if (character == null)
			{
				return;
			}

			var _name = string.Format("[☆{0}] {1}　ｘ{2}", character.reality, character.name, Base.Util.StringUtil.ToWide(num.ToString()));

			homeScene.OpenCharacterBonusDialog(id, _name, o =>
			{
			});
		}

		void OpenRewardDialog(int id, string name, int num, long lastCoin, long lastDiamond)
		{
			homeScene.OpenItemBonusDialog(id, name, num, o =>
			{
				// After the item dialog closes, the acquisition animation starts from the coin and
				// diamond totals captured before the end request.
				CommonMenuScene.PlayAcquisitionAnimation(lastCoin, lastDiamond);
			});
		}

		void StartMoviePlay(bool isSkip = false)
		{
			StartCoroutine(isSkip? ConnecteSkipMoviePlayStart() : ConnecteMoviePlayStart());
		}

		void FinishMoviePlay()
		{
			StartCoroutine(ConnectMoviePlayEnd());
		}

		IEnumerator ConnecteMoviePlayStart()
		{
			var con = new HomeMoviePlayStartConnection();
			yield return Connect(con);

			// Connect stores failures in BaseSystem's exception slot, so success is checked there
			// and not on the connection.
			if (BaseSystem.GetException() == null)
			{
				SetResponse(con.GetResponse());

				SetState(STATE.PLAY);
				AdManager.Play(OnChangeMovieRewardStatus);
			}

			BaseSystem.HandlingException();
		}

		IEnumerator ConnecteSkipMoviePlayStart()
		{
			var con = new HomeSkipMoviePlayStartConnection();
			yield return Connect(con);

			if (BaseSystem.GetException() == null)
			{
				SetResponse(con.GetResponse());

				SetState(STATE.DOWN);
			}

			BaseSystem.HandlingException();
		}

		IEnumerator ConnectMoviePlayEnd()
		{
			// Totals are read before the request so the reward animation can start from the old
			// values.
			var coin = UserData.GetPlayerData().coin;
			var diamond = UserData.GetPlayerData().diamond;

			var con = new HomeMoviePlayEndConnection();
			yield return Connect(con);
			
			if (BaseSystem.GetException() == null)
			{
				SetState(STATE.NONE);

				var response = con.GetResponse();
				// If the response has neither characters nor items, nothing is tracked or shown.
				if (response.characters == null && response.items == null)
				{
					yield break;
				}
				Analytics.TrackTapjoyEvent("広告", "動画リワード広告", "y", null, 0L);
				// The local play counter is incremented and sent as a Tapjoy cohort variable.
				SaveData.GetInstance().totalPlayCM++;
				var temp = SaveData.GetInstance().totalPlayCM.ToString();
				Analytics.SetTapjoyCohortVariable(Analytics.TOTAL_PLAY_CM, temp);

				var reward = response.movie_played_reward;
				var dataId = reward.data_id;
				// data_kind "1" selects an item and "2" a character, each looked up by data_id in
				// the matching response collection.
				if (reward.data_kind == "1")
				{
					var item = response.items[dataId];
					if (item != null)
					{
						OpenRewardDialog(Base.Util.StringUtil.ToInt(dataId), item.name, Base.Util.StringUtil.ToInt(reward.data_num), coin, diamond);
					}
				}
				else if (reward.data_kind == "2")
				{
					var character = response.characters[dataId];
					OpenRewardDialog(Base.Util.StringUtil.ToInt(dataId), character, Base.Util.StringUtil.ToInt(reward.data_num));
				}
			}

			BaseSystem.HandlingException();
		}

		static IEnumerator Connect(BaseConnection con)
		{
			con.Connect(true);
			while (!con.isDone)
			{
				yield return null;
			}
			// A transport error or any non-OK status counts as failure; an exception that is
			// already stored is kept and not overwritten.
			if (string.IsNullOrEmpty(con.error) == false || con.responseCode != HttpStatus.OK)
			{
				if (BaseSystem.GetException() == null)
				{
					BaseSystem.SetException(new System.Exception(con.error));
				}
			}
		}

		static void SetResponse(HomeMoviePlayStartResponse response)
		{
			// A missing response or an empty playable time leaves the stored movie time unchanged.
			if (response == null || string.IsNullOrEmpty(response.movie_playable_on))
			{
				return;
			}
			UserData.GetPlayerData().movieTime = ServerDateTime.ToDateTime(response.movie_playable_on);
		}
	}
}
