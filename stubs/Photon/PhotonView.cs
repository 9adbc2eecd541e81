// Stand-in for Photon PUN's PhotonView, [PunRPC] and Photon.MonoBehaviour. An RPC runs the
// [PunRPC] methods of that name on the view's object (for a scene's placeholder view on a child
// object: on the nearest parent that has one); every player but this client lives in another
// process, so an RPC only for them is not run here. ReceiveRpc runs one the host part's player sends.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public class PhotonView : MonoBehaviour {
  static readonly List<PhotonView> views = new List<PhotonView>();
  [SerializeField] int id;

  public int viewID {
    get { return id; }
    set { id = value; Register(); }
  }

  void Awake() { Register(); }
  void OnDestroy() { views.Remove(this); }
  void Register() { if (!views.Contains(this)) views.Add(this); }

  public static PhotonView Find(int viewID) {
    views.RemoveAll(v => !v);
    return views.FirstOrDefault(v => v.viewID == viewID);
  }

  public void RPC(string methodName, PhotonTargets target, params object[] parameters) {
    if (target != PhotonTargets.Others) Execute(methodName, parameters);
  }

  public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters) {
    if (targetPlayer == PhotonNetwork.player) Execute(methodName, parameters);
  }

  /// <summary>For tests: an RPC that another client's player sent to this view.</summary>
  public void ReceiveRpc(string methodName, params object[] parameters) { Execute(methodName, parameters); }

  void Execute(string methodName, object[] parameters) {
    parameters = parameters ?? new object[0];
    for (var t = transform; t != null; t = t.parent) {
      bool found = false;
      foreach (var mb in t.GetComponents<MonoBehaviour>()) {
        var m = FindRpc(mb.GetType(), methodName, parameters.Length);
        if (m == null) continue;
        found = true;
        try {
          if (m.Invoke(mb, parameters) is IEnumerator routine) mb.StartCoroutine(routine);
        } catch (TargetInvocationException e) {
          Debug.LogException(e.InnerException ?? e);
        }
      }
      if (found) return;
    }
    Debug.LogError("PhotonView with ID " + viewID + " has no method \"" + methodName + "\" marked with the [PunRPC] attribute taking " + parameters.Length + " parameter(s).");
  }

  static MethodInfo FindRpc(Type type, string name, int argc) {
    for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType) {
      var m = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argc && x.IsDefined(typeof(PunRPC), true));
      if (m != null) return m;
    }
    return null;
  }
}

public static class PhotonViewExtensions {
  public static PhotonView GetPhotonView(this GameObject go) { return go.GetComponent<PhotonView>(); }
}

namespace Photon {
  /// <summary>PUN's base class for networked behaviours.</summary>
  public class MonoBehaviour : UnityEngine.MonoBehaviour { }
}
