/*
 * Plays one looping background track and up to eight sound effects on audio sources added to its
 * own object. The track's position is saved when the app pauses and restored on resume, unless
 * Pause forced a pause that only Resume ends. Fades step the volume in coroutines, and StopBgm
 * cancels any running fade.
 */
using System.Collections.Generic;
using UnityEngine;

using Game.Core.Data;
using Game.Core.Net;

[AddComponentMenu("Sound/SoundManager")]
public class SoundManager : MonoBehaviour {

	private const int MAX_SE = 8;

	private static SoundManager instance = null;

	private AudioSource bgmSource;
	/// <summary>
	/// Pool of effect sources. A new effect takes the first source that is not playing.
	/// </summary>
	private AudioSource[] seSources = new AudioSource[MAX_SE];

	private float bgmVolume = 0.75f;
	private float seVolume = 0.75f;
	private int bgmTimeSamples;

	private bool isForcedPause;

	/// <summary>
	/// Only the first instance creates sources. Later instances return early with none.
	/// </summary>
	private void Awake() {
		if (instance != null) {
			return;
		}
		instance = this;
		bgmSource = gameObject.AddComponent<AudioSource>();
		bgmSource.loop = true;
		for (int i = 0; i < seSources.Length; i++) {
			seSources[i] = gameObject.AddComponent<AudioSource>();
		}
	}

	private void Start() {
	}

	private void Update() {
	}

	private void OnApplicationPause(bool pauseStatus) {
		if (pauseStatus) {
			OnSuspend();
		} else {
			OnResume();
		}
	}

	private void OnSuspend() {
		SuspendBgm();
		StopAllSe();
	}

	private void OnResume() {
		// A forced pause keeps the track silent when the app returns.
		if (isForcedPause) {
			return;
		}
		ResumeBgm();
	}

	private void SuspendBgm() {
		if (bgmSource == null) {
			return;
		}
		if (bgmSource.clip == null) {
			return;
		}
		if (!bgmSource.isPlaying) {
			return;
		}
		// Saving timeSamples lets ResumeBgm restart at the same sample.
		bgmSource.mute = true;
		bgmSource.Pause();
		bgmTimeSamples = bgmSource.timeSamples;
	}

	private void ResumeBgm() {
		if (bgmSource == null) {
			return;
		}
		if (bgmSource.clip == null) {
			return;
		}
		if (bgmSource.isPlaying) {
			return;
		}
		bgmSource.Play();
		bgmSource.timeSamples = bgmTimeSamples;
		bgmSource.mute = false;
	}

	public static SoundManager GetInstance() {
		return instance;
	}

	public static void PlayBgm(AudioClip clip) {
		instance._PlayBgm(clip);
	}

	private void _PlayBgm(AudioClip clip) {
		// Passing the clip already set does nothing, so the track is not restarted.
		if (bgmSource.clip == clip) {
			return;
		}
		bgmSource.Stop();
		bgmSource.clip = clip;
		bgmSource.Play();
		bgmSource.timeSamples = 0;
		bgmSource.time = 0;
		bgmSource.volume = bgmVolume;
		bgmSource.pitch = 1;
	}

	public static void StopBgm() {
		instance._StopBgm();
	}

	private void _StopBgm() {
		StopAllCoroutines();
		bgmSource.Stop();
		bgmSource.clip = null;
	}

	public static void Pause() {
		instance.isForcedPause = true;
		instance.OnSuspend();
	}

	public static void Resume() {
		instance.ResumeBgm();
		instance.isForcedPause = false;
	}

	public static void SetBgmTime(float time) {
		instance._SetBgmTime(time);
	}

	private void _SetBgmTime(float time) {
		bgmSource.time = time;
	}

	public static AudioSource PlaySe(AudioClip clip, bool isLoop = false) {
		return instance._PlaySe(clip, isLoop);
	}

	private AudioSource _PlaySe(AudioClip clip, bool isLoop = false) {
		foreach (AudioSource source in seSources) {
			if (source.isPlaying) {
				continue;
			}
			source.clip = clip;
			source.Play();
			source.volume = seVolume;
			source.loop = isLoop;
			return source;
		}
		// Returns null when all eight sources are busy.
		return null;
	}

	public static void StopSe(AudioSource source) {
		source.Stop();
		source.clip = null;
	}

	public void StopAllSe() {
		foreach (AudioSource source in seSources) {
			source.Stop();
			source.clip = null;
		}
	}

	public float GetBgmVolume() {
		return bgmVolume;
	}

	public void SetBgmVolume(float volume) {
		bgmVolume = volume;
		bgmSource.volume = volume;
	}

	public void SetSeVolume(float volume) {
		seVolume = volume;
		for (int i = 0; i < seSources.Length; i++) {
			seSources[i].volume = volume;
		}
	}

	public void SetBgmPitch(float pitch) {
		bgmSource.pitch = pitch;
	}

	public void playBgmFadeIn(AudioClip clip, float startWait = 2f, float duration = 2f) {
		StartCoroutine(IEnumeratorPlayBgmFadeIn(clip, startWait, duration));
	}

	/// <summary>
	/// After startWait the stored volume is set to 0 before PlayBgm, which applies the stored
	/// volume, so the clip starts silent. The volume then rises by fixedDeltaTime per step, with
	/// one step about every 0.02 s. With duration 2 and fixedDeltaTime 0.02, full volume arrives
	/// after about 100 steps.
	/// </summary>
	private static System.Collections.IEnumerator IEnumeratorPlayBgmFadeIn(AudioClip clip, float startWait, float duration) {
		float currentTime = 0;
		float volume = GetInstance().GetBgmVolume();
		float waitTime = 0.02f;

		yield return new WaitForSeconds(startWait);	// 待ち時間

		GetInstance().SetBgmVolume(0.0f);
		yield return null;
		PlayBgm(clip);

		while (duration > currentTime) {
			currentTime += Time.fixedDeltaTime;
			float bgmVolume = Mathf.Lerp(0.0f, volume, currentTime / duration);
			GetInstance().SetBgmVolume(bgmVolume);
			yield return new WaitForSeconds(waitTime);
		}
		GetInstance().SetBgmVolume(volume);
	}


	public void PlayBgmFadeOut(float duration = 1f) {
		StartCoroutine(BgmFadeOut(duration));
	}

	private static System.Collections.IEnumerator BgmFadeOut(float duration) {
		if (!instance.bgmSource.isPlaying) {
			yield break;
		}

		float currentTime = 0;
		float volume = GetInstance().GetBgmVolume();
		float waitTime = 0.02f;
		while (duration > currentTime) {
			currentTime += Time.fixedDeltaTime;
			float bgmVolume = Mathf.Lerp(volume, 0.0f, currentTime / duration);
			GetInstance().SetBgmVolume(bgmVolume);
			yield return new WaitForSeconds(waitTime);
		}
		// The pre-fade volume is restored before stopping, so the next track plays at that level.
		GetInstance().SetBgmVolume(volume);
		instance.bgmSource.Stop();
		instance.bgmSource.clip = null;
	}

}
