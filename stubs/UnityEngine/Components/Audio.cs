// Stand-in for Unity's audio (AudioSource, AudioClip, AudioListener, AudioSettings): keeps clip, volume, pitch, loop and the play position in unscaled time; no sound is made.
using System;

namespace UnityEngine {
  public sealed class AudioClip : Object {
    /// <summary>Length in seconds: 0 unless set (the stand-in holds no sound data).</summary>
    public float length { get; set; }
    public bool LoadAudioData() { return true; }
    public bool UnloadAudioData() { return true; }
  }

  public class AudioSource : Behaviour {
    bool playing;
    float offset, startedAt;
    float pitchValue = 1f;

    public AudioClip clip { get; set; }
    public float volume { get; set; } = 1f;
    public bool loop { get; set; }
    public bool mute { get; set; }
    public float pitch { get { return pitchValue; } set { offset = Elapsed; startedAt = Time.unscaledTime; pitchValue = value; } }

    float Elapsed { get { return playing ? offset + (Time.unscaledTime - startedAt) * pitchValue : offset; } }
    float Length { get { return clip == null ? 0f : clip.length; } }

    public bool isPlaying { get { return playing && clip != null && (loop || Elapsed <= Length); } }
    public float time {
      get { float e = Elapsed, l = Length; return l <= 0f ? 0f : loop ? e % l : Mathf.Min(e, l); }
      set { offset = value; startedAt = Time.unscaledTime; }
    }
    /// <summary>The play position in samples at the output rate (the stand-in's clips hold no samples of their own).</summary>
    public int timeSamples { get { return (int)(time * AudioSettings.outputSampleRate); } set { time = value / (float)AudioSettings.outputSampleRate; } }

    public void Play() { playing = clip != null; offset = 0f; startedAt = Time.unscaledTime; }
    public void Stop() { playing = false; offset = 0f; }
    public void Pause() { if (!playing) return; offset = Elapsed; playing = false; }
  }

  public sealed class AudioListener : Behaviour {
    public static void GetOutputData(float[] samples, int channel) { Array.Clear(samples, 0, samples.Length); }
  }

  public enum AudioSpeakerMode { Mono = 1, Stereo = 2 }

  public static class AudioSettings {
    public static AudioSpeakerMode speakerMode { get; set; } = AudioSpeakerMode.Stereo;
    public static int outputSampleRate { get; set; } = 48000;
  }
}
