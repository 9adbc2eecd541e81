// Stand-in for Unity's Mecanim types (Animator, RuntimeAnimatorController, AnimationClip, AnimationCurve...): keeps the state played, parameters, speed and elapsed time; a state's length is its clip's (0 unless set); exit-time and trigger transitions only where scene data names them; nothing moves or draws.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine {
  public enum AnimatorUpdateMode { UnscaledTime = 2 }

  public class RuntimeAnimatorController : Object {
    public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
  }

  public sealed class AnimationClip : Object {
    readonly List<AnimationEvent> eventList = new List<AnimationEvent>();
    /// <summary>Length in seconds: 0 unless set (the stand-in holds no curves).</summary>
    public float length { get; set; }
    public float frameRate { get; set; } = 60f;
    public AnimationEvent[] events { get { return eventList.ToArray(); } }
    public void AddEvent(AnimationEvent evt) { eventList.Add(evt); }
  }

  public sealed class AnimationEvent {
    public string functionName = "";
    public int intParameter;
    public float time;
  }

  public struct AnimatorStateInfo {
    public int fullPathHash { get; internal set; }
    public int shortNameHash { get; internal set; }
    public float normalizedTime { get; internal set; }
    public float length { get; internal set; }
    public bool IsName(string name) { int h = Animator.StringToHash(name); return h == fullPathHash || h == shortNameHash; }
  }

  public struct AnimatorTransitionInfo {
    /// <summary>The stand-in runs no transitions.</summary>
    public bool IsName(string name) { return false; }
  }

  public class Animator : Behaviour {
    class State { public string name = ""; public int fullHash, shortHash; public float started, offset; }
    readonly Dictionary<int, State> layers = new Dictionary<int, State>();
    readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
    float speedValue = 1f;

    public RuntimeAnimatorController runtimeAnimatorController;
    /// <summary>Scene data: the controller's transitions, "State>Next,...": a state whose clip has played moves on
    /// ("State>Next@trigger": once that trigger is set, which it uses up).</summary>
    public string exits = "";
    public AnimatorUpdateMode updateMode { get; set; }
    public bool applyRootMotion { get; set; }

    float Now { get { return updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledTime : Time.time; } }
    float Elapsed(State s) { return s.offset + (Now - s.started) * speedValue; }

    public float speed {
      get { return speedValue; }
      set { foreach (var s in layers.Values) { s.offset = Elapsed(s); s.started = Now; } speedValue = value; }
    }

    State Layer(int layer) {
      // A layer of -1 is taken as layer 0 here, whereas Unity with -1 plays the first state of
      // that name in any layer.
      if (layer < 0) layer = 0;
      if (!layers.TryGetValue(layer, out var s)) { s = new State { started = Now }; layers[layer] = s; }
      return s;
    }

    public void Play(string stateName) { Play(stateName, -1, 0f); }
    public void Play(string stateName, int layer) { Play(stateName, layer, 0f); }
    public void Play(string stateName, int layer, float normalizedTime) {
      var s = Layer(layer);
      int dot = stateName.LastIndexOf('.');
      s.name = dot >= 0 ? stateName.Substring(dot + 1) : stateName;
      s.shortHash = StringToHash(s.name);
      s.fullHash = dot >= 0 ? StringToHash(stateName) : StringToHash((layer <= 0 ? "Base Layer" : "Layer " + layer) + "." + stateName);
      s.started = Now;
      // When no clip length is set, the requested normalizedTime is lost and the state starts at
      // 0, whereas Unity starts that far into the state.
      s.offset = normalizedTime * ClipLength(s.name);
    }

    float ClipLength(string state) {
      var clips = runtimeAnimatorController != null ? runtimeAnimatorController.animationClips : null;
      if (clips != null) foreach (var c in clips) if (c != null && c.name == state) return c.length;
      return 0f;
    }

    public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) {
      var s = Layer(layerIndex);
      // Exits are taken only when this is called, and at once, whereas Unity moves between states
      // during its own update and blends over each transition's duration.
      foreach (var e in exits.Split(',')) {
        var p = e.Split('>', '@'); // state, next[, trigger]
        if (p.Length < 2 || p[0] != s.name || (p.Length > 2 ? !GetBool(p[2]) : Elapsed(s) < ClipLength(s.name))) continue;
        if (p.Length > 2) ResetTrigger(p[2]);
        Play(p[1], layerIndex);
        break;
      }
      float len = ClipLength(s.name);
      return new AnimatorStateInfo {
        fullPathHash = s.fullHash, shortNameHash = s.shortHash, length = len,
        normalizedTime = len > 0f ? Elapsed(s) / len : 1f,
      };
    }
    public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) { return new AnimatorTransitionInfo(); }

    public void SetTrigger(string name) { parameters[name] = true; }
    public void ResetTrigger(string name) { parameters[name] = false; }
    /// <summary>A bool or trigger parameter (a trigger reads true while set, as in Unity).</summary>
    public bool GetBool(string name) { return parameters.TryGetValue(name, out var v) && v is bool b && b; }
    public void SetInteger(string name, int value) { parameters[name] = value; }
    public int GetInteger(string name) { return parameters.TryGetValue(name, out var v) && v is int i ? i : 0; }
    public void SetFloat(string name, float value) { parameters[name] = value; }

    static uint[] crcTable;
    /// <summary>Unity's state hash: the CRC-32 of the name.</summary>
    public static int StringToHash(string name) {
      if (crcTable == null) {
        var t = new uint[256];
        for (uint i = 0; i < 256; i++) { uint c = i; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1; t[i] = c; }
        crcTable = t;
      }
      uint crc = 0xFFFFFFFFu;
      foreach (var b in Encoding.UTF8.GetBytes(name ?? "")) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
      return (int)(crc ^ 0xFFFFFFFFu);
    }
  }

  public struct Keyframe {
    public float time, value, inTangent, outTangent;
    public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
    public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
  }

  /// <summary>A curve of keyframes evaluated by cubic Hermite interpolation, clamped at both ends.</summary>
  [Serializable]
  public class AnimationCurve {
    public Keyframe[] keys = new Keyframe[0];
    public AnimationCurve() { }
    public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }

    public static AnimationCurve Linear(float t0, float v0, float t1, float v1) {
      float slope = t1 != t0 ? (v1 - v0) / (t1 - t0) : 0f;
      return new AnimationCurve(new Keyframe(t0, v0, slope, slope), new Keyframe(t1, v1, slope, slope));
    }
    public static AnimationCurve EaseInOut(float t0, float v0, float t1, float v1) {
      return new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));
    }

    public float Evaluate(float t) {
      if (keys == null || keys.Length == 0) return 0f;
      if (t <= keys[0].time) return keys[0].value;
      var last = keys[keys.Length - 1];
      if (t >= last.time) return last.value;
      int i = 1;
      while (keys[i].time < t) i++;
      Keyframe a = keys[i - 1], b = keys[i];
      float dt = b.time - a.time, s = (t - a.time) / dt, s2 = s * s, s3 = s2 * s;
      return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * a.outTangent + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * dt * b.inTangent;
    }
  }
}
