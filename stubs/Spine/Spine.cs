// Stand-in for the Spine runtime (Spine, Spine.Unity): animation state that advances with game
// time and fires Complete, skeleton data whose animations exist by name with duration 0 unless set.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Spine {
  public class ExposedList<T> : IEnumerable<T> {
    public T[] Items = new T[0];
    public int Count;
    internal void Add(T item) {
      System.Array.Resize(ref Items, Count + 1);
      Items[Count++] = item;
    }
    public IEnumerator<T> GetEnumerator() { for (int i = 0; i < Count; i++) yield return Items[i]; }
    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }

  public class Animation {
    public string name;
    internal Animation(string name, float duration) { this.name = name; Duration = duration; }
    public string Name { get { return name; } }
    public float Duration { get; set; }
  }

  public class SkeletonData {
    public ExposedList<Animation> animations = new ExposedList<Animation>();
    /// <summary>An exported skeleton holds at least one animation (an effect plays its first by index).</summary>
    public SkeletonData() { animations.Add(new Animation("animation", 0f)); }
    public ExposedList<Animation> Animations { get { return animations; } }
    public Animation FindAnimation(string animationName) {
      animationName = animationName ?? "";
      foreach (var a in animations) if (a.name == animationName) return a;
      var n = new Animation(animationName, 0f);
      animations.Add(n);
      return n;
    }
  }

  public class AnimationStateData {
    public SkeletonData skeletonData;
    internal AnimationStateData(SkeletonData skeletonData) { this.skeletonData = skeletonData; }
    public SkeletonData SkeletonData { get { return skeletonData; } }
  }

  public class Skeleton {
    Color color = Color.white;
    internal Skeleton(SkeletonData data) { Data = data; }
    public SkeletonData Data { get; private set; }
    public void SetToSetupPose() { }
    public void SetColor(Color color) { this.color = color; }
    public Color GetColor() { return color; }
  }

  public class TrackEntry {
    internal TrackEntry next;
    internal float delay;
    internal bool completed;
    public Animation Animation { get; internal set; }
    public bool Loop { get; internal set; }
    public float TrackTime { get; set; }
    public float AnimationEnd { get; set; }
    public float TimeScale { get; set; } = 1f;
    public float mixTime, mixDuration;
  }

  public class AnimationState {
    public delegate void TrackEntryDelegate(TrackEntry trackEntry);
    public event TrackEntryDelegate Complete;
    readonly List<TrackEntry> tracks = new List<TrackEntry>();

    internal AnimationState(AnimationStateData data) { Data = data; }
    public AnimationStateData Data { get; private set; }
    public float TimeScale { get; set; } = 1f;

    TrackEntry NewEntry(string animationName, bool loop) {
      var a = Data.SkeletonData.FindAnimation(animationName);
      return new TrackEntry { Animation = a, Loop = loop, AnimationEnd = a.Duration };
    }

    public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop) {
      var e = NewEntry(animationName, loop);
      while (tracks.Count <= trackIndex) tracks.Add(null);
      tracks[trackIndex] = e;
      return e;
    }

    public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay) {
      var last = GetCurrent(trackIndex);
      if (last == null) {
        var first = SetAnimation(trackIndex, animationName, loop);
        first.delay = delay;
        return first;
      }
      while (last.next != null) last = last.next;
      var e = NewEntry(animationName, loop);
      e.delay = delay > 0 ? delay : last.AnimationEnd + delay;
      last.next = e;
      return e;
    }

    public TrackEntry GetCurrent(int trackIndex) { return trackIndex < tracks.Count ? tracks[trackIndex] : null; }
    public void ClearTrack(int trackIndex) { if (trackIndex < tracks.Count) tracks[trackIndex] = null; }
    public void ClearTracks() { tracks.Clear(); }

    /// <summary>Advances every track by delta seconds of animation time, then fires Complete.</summary>
    internal void Update(float delta) {
      delta *= TimeScale;
      var done = new List<TrackEntry>();
      for (int i = 0; i < tracks.Count; i++) {
        var e = tracks[i];
        if (e == null) continue;
        float d = delta * e.TimeScale;
        if (e.delay > 0) {
          e.delay -= d;
          if (e.delay > 0) continue;
          d = -e.delay;
          e.delay = 0;
        }
        float last = e.TrackTime;
        e.TrackTime += d;
        e.mixTime += d;
        if (e.next != null && e.TrackTime >= e.next.delay) {
          var n = e.next;
          n.TrackTime = e.TrackTime - n.delay;
          n.delay = 0;
          tracks[i] = n;
        }
        float end = e.AnimationEnd;
        if (e.Loop ? end <= 0 || (int)(last / end) < (int)(e.TrackTime / end) : !e.completed && e.TrackTime >= end) {
          e.completed = true;
          done.Add(e);
        }
      }
      foreach (var e in done) Complete?.Invoke(e);
    }
  }
}

namespace Spine.Unity {
  /// <summary>The skeleton data of an exported Spine file; here blank, shared by its users.</summary>
  public class SkeletonDataAsset : ScriptableObject {
    [System.NonSerialized] SkeletonData data;
    internal SkeletonData GetData() { return data ?? (data = new SkeletonData()); }
  }

  /// <summary>The skeleton and animation state a component keeps and advances in its Update.</summary>
  sealed class SpineRig {
    internal Skeleton skeleton;
    internal AnimationState state;
    internal SpineRig(SkeletonDataAsset asset, ref SkeletonData own) {
      var data = asset != null ? asset.GetData() : own ?? (own = new SkeletonData());
      skeleton = new Skeleton(data);
      state = new AnimationState(new AnimationStateData(data));
    }
  }

  public class SkeletonAnimation : MonoBehaviour {
    public SkeletonDataAsset skeletonDataAsset;
    public bool loop;
    public float timeScale = 1f;
    [SerializeField] string animationName = "";
    [System.NonSerialized] SpineRig rig;
    [System.NonSerialized] SkeletonData own;

    SpineRig Rig { get { if (rig == null) Initialize(false); return rig; } }
    public AnimationState AnimationState { get { return Rig.state; } }
    public AnimationState state { get { return Rig.state; } }
    public Skeleton Skeleton { get { return Rig.skeleton; } }
    public Skeleton skeleton { get { return Rig.skeleton; } }
    public string AnimationName {
      get { var e = rig?.state.GetCurrent(0); return e != null ? e.Animation.Name : animationName; }
    }

    public void Initialize(bool overwrite) {
      if (rig != null && !overwrite) return;
      rig = new SpineRig(skeletonDataAsset, ref own);
      if (!string.IsNullOrEmpty(animationName)) rig.state.SetAnimation(0, animationName, loop);
    }

    void Awake() { Initialize(false); }
    void Update() { Rig.state.Update(Time.deltaTime * timeScale); }
  }

  public class MeshGenerator {
    public Mesh LastGeneratedMesh { get; } = Placeholders.Blank<Mesh>("SkeletonGraphic Mesh");
  }

  public class SkeletonGraphic : UnityEngine.UI.MaskableGraphic {
    public SkeletonDataAsset skeletonDataAsset;
    /// <summary>A blank scene's skeleton starts its default animation, as the editor sets one.</summary>
    public string startingAnimation = "animation";
    public bool startingLoop;
    public float timeScale = 1f;
    public bool freeze;
    /// <summary>The exported animations' lengths the scene data gives, "name:seconds,..." (the rest 0).</summary>
    public string durations = "";
    [System.NonSerialized] SpineRig rig;
    [System.NonSerialized] SkeletonData own;
    [System.NonSerialized] MeshGenerator meshGenerator;

    SpineRig Rig { get { if (rig == null) Initialize(false); return rig; } }
    public AnimationState AnimationState { get { return Rig.state; } }
    public Skeleton Skeleton { get { return Rig.skeleton; } }
    public SkeletonData SkeletonData { get { return Rig.skeleton.Data; } }
    public MeshGenerator SpineMeshGenerator { get { return meshGenerator ?? (meshGenerator = new MeshGenerator()); } }

    public void Initialize(bool overwrite) {
      if (rig != null && !overwrite) return;
      rig = new SpineRig(skeletonDataAsset, ref own);
      foreach (var d in durations.Split(',', System.StringSplitOptions.RemoveEmptyEntries))
        rig.skeleton.Data.FindAnimation(d.Split(':')[0]).Duration = float.Parse(d.Split(':')[1], System.Globalization.CultureInfo.InvariantCulture);
      if (!string.IsNullOrEmpty(startingAnimation)) rig.state.SetAnimation(0, startingAnimation, startingLoop);
    }

    void Update() { if (!freeze) Rig.state.Update(Time.deltaTime * timeScale); }
  }
}
