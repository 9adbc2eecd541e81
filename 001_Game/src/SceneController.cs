/*
 * Switches scenes additively and keeps a static stack of scene names whose last entry is the front
 * scene. ChangeScene either replaces the whole stack or, with isActiveCurrentScene, pushes a scene
 * over the current one. LoadNextScene does the work under a UI lock and then hands over to
 * BaseScene.InitScene. While old scenes are unloaded, a scene named "Empty" serves as a
 * placeholder. A request made during a load is held and replayed when the load ends. All
 * coroutines run on the first instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using AssetBundles;
using Game.Core.Data;
using Base.Ui;

[AddComponentMenu("Scene/SceneController")]
public class SceneController : MonoBehaviour {

	/// <summary>
	/// Holds the arguments of a change requested during a load. Each new request overwrites the
	/// held one, so only the last runs.
	/// </summary>
	private class ReservedSceneInfo {

		public string sceneName;
		public bool isUnload;
		public bool isActiveCurrentScene;
		public int stackMax;

		public ReservedSceneInfo(string sceneName, bool isUnload = false, bool isActiveCurrentScene = false, int stackMax = 1) {
			this.sceneName = sceneName;
			this.isUnload = isUnload;
			this.isActiveCurrentScene = isActiveCurrentScene;
			this.stackMax = stackMax;
		}
	}

	private static SceneController instance = null;
	private static readonly string SCENE_EMPTY = "Empty";

	public static bool isLoading;
	private static ReservedSceneInfo reservedSceneInfo;

	public static List<string> sceneStack = new List<string>();

	/// <summary>
	/// Zero means no limit. Every ChangeScene call overwrites it.
	/// </summary>
	private static int sceneStackMax = 0;

	private void Awake() {
		if (instance != null) {
			return;
		}
		instance = this;
	}

	public static void ChangeScene(string sceneName, bool isUnload = false, bool isActiveCurrentScene = false, int stackMax = 1) {
		if (isLoading) {
			reservedSceneInfo = new ReservedSceneInfo(sceneName, isUnload, isActiveCurrentScene, stackMax);
			return;
		}
		SetStackMax(stackMax);
		instance.StartCoroutine(instance.LoadNextScene(sceneName, isUnload, isActiveCurrentScene));
	}

	private void ChangeScene(ReservedSceneInfo info) {
		ChangeScene(info.sceneName, info.isUnload, info.isActiveCurrentScene, info.stackMax);
	}

	private IEnumerator LoadNextScene(string sceneName, bool isUnload, bool isActiveCurrentScene) {
		UiLocker locker = new UiLocker(gameObject);
		isLoading = true;

		Scene active = SceneManager.GetActiveScene();
		BaseScene cs = GetBaseScene(active);
		string currentSceneName = active.name;
		string prevSceneName = currentSceneName;
		cs.nextSceneName = sceneName;

		// A push onto a full stack ends the front scene and pops it. A plain change ends every
		// loaded scene, keeps the bottom stack entry as the previous scene and clears the stack. A
		// push with room only deactivates the current scene and leaves it loaded.
		if (!isActiveCurrentScene || IsStackFull()) {
			if (isActiveCurrentScene) {
				yield return StartCoroutine(cs.EndScene(currentSceneName));
				PopStack();
			} else {
				yield return StartCoroutine(cs.EndLoadedScene(currentSceneName));
				if (sceneStack.Count > 0) {
					prevSceneName = sceneStack[0];
				}
				sceneStack.Clear();
			}
		} else {
			cs.OnDeactivate();
		}
		sceneStack.Add(cs.nextSceneName);

		// Unless the target asks for a direct change, the placeholder is shown first and scenes no
		// longer reachable from the stack are unloaded before new ones load. With a direct change
		// they are unloaded after the target loads.
		if (!cs.IsChangeDirectScene(sceneName)) {
			yield return instance.StartCoroutine(ActiveScene(SCENE_EMPTY, false));
			yield return StartCoroutine(UnloadUnloadableScenes(cs, isUnload));
		}
		yield return StartCoroutine(PreloadScenes(cs, sceneName));

		// Sub scenes that are already loaded and active are skipped. The rest load before the
		// target.
		var subSceneNames = GetLoadSubSceneName(cs, sceneName);
		foreach (var subSceneName in subSceneNames) {
			yield return StartCoroutine(ActiveScene(subSceneName, cs.IsAssetBundleScene(subSceneName)));
		}
		yield return StartCoroutine(ActiveScene(sceneName, cs.IsAssetBundleScene(sceneName)));
		Scene scene = SceneManager.GetSceneByName(sceneName);
		BaseScene ns = GetBaseScene(scene);
		UnloadAssetBundles(ns, currentSceneName, sceneName);
		if (SceneManager.GetSceneByName(SCENE_EMPTY).IsValid()) {
			yield return instance.StartCoroutine(InactiveScene(SCENE_EMPTY, true));
		}
		if (cs.IsChangeDirectScene(sceneName)) {
			yield return StartCoroutine(UnloadUnloadableScenes(cs, isUnload));
		}
		// The target becomes Unity's active scene before InitScene, which relies on that.
		SceneManager.SetActiveScene(scene);
		locker.Dispose();

		ns.prevSceneName = prevSceneName;
		yield return StartCoroutine(ns.InitScene(sceneName));

		// Clearing the flag lets the held request start now. Its load sets the flag again before
		// its first yield, and the held copy is then dropped.
		isLoading = false;
		if (reservedSceneInfo != null) {
			this.ChangeScene(reservedSceneInfo);
		}
		reservedSceneInfo = null;
	}

	public static void CloseScene(BaseScene bs, bool isUnload = false) {
		instance.StartCoroutine(bs.CloseScene(1, isUnload));
	}

	public static Coroutine CloseFrontScene(bool isUnload = false) {
		return instance.StartCoroutine(_CloseFrontSceneRoutine(isUnload));
	}

	private static IEnumerator _CloseFrontSceneRoutine(bool isUnload = false) {
		// The pop happens before the first yield, so calls made in a row each remove a different
		// entry.
		string sceneName = PopStack();
		BaseScene bs = GetBaseScene(sceneName);
		yield return instance.StartCoroutine(bs.InactiveEffect());
		bs.OnDeactivate();
		bs.OnHide();
		yield return UnloadUnloadableScenes(bs, isUnload);
	}

	/// <summary>
	/// Returns the first BaseScene found under the scene's roots, inactive objects included.
	/// Returns null if the scene is unloaded or has none.
	/// </summary>
	public static BaseScene GetBaseScene(Scene scene) {
		if (!scene.isLoaded) {
			return null;
		}
		GameObject[] roots = scene.GetRootGameObjects();
		foreach (GameObject obj in roots) {
			BaseScene bs = obj.GetComponentInChildren<BaseScene>(true);
			if (bs == null) {
				continue;
			}
			return bs;
		}
		return null;
	}

	public static BaseScene GetBaseScene(string sceneName) {
		Scene scene = SceneManager.GetSceneByName(sceneName);
		return GetBaseScene(scene);
	}

	public static BaseScene GetBaseScene(GameObject go) {
		return GetBaseScene(go.scene);
	}

	public static BaseScene GetActiveBaseScene() {
		Scene scene = SceneManager.GetActiveScene();
		return GetBaseScene(scene);
	}

	public static IEnumerator ActiveScene(string sceneName, bool isAssetBundle) {
		Scene scene = SceneManager.GetSceneByName(sceneName);

		// A loaded scene is only re-enabled. Otherwise it loads additively from an asset bundle or
		// from the build, and its BaseScene gets its name, except for the placeholder.
		if (scene.isLoaded) {
			SetActiveScene(scene, true);
		} else {
			if (isAssetBundle) {
				string assetBundleName = AssetData.GetSceneBundleName(sceneName);
				AssetBundleLoadOperation op = AssetBundleManager.LoadLevelAsync(assetBundleName, sceneName, true);
				if (op == null) {
					yield break;
				}
				while (!op.IsDone()) {
					yield return null;
				}
			} else {
				AsyncOperation async = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
				yield return async;
			}
			if (sceneName != SCENE_EMPTY) {
				scene = SceneManager.GetSceneByName(sceneName);
				GetBaseScene(scene).sceneName = sceneName;
			}
		}
	}

	public static IEnumerator InactiveScene(string sceneName, bool isUnload) {
		// With isUnload the scene is disposed, unloaded, and its bundle reference count is
		// lowered. Without it, only its root objects are disabled.
		if (isUnload) {
			BaseScene bs = GetBaseScene(sceneName);
			if (bs != null) {
				bs.Dispose();
			}
			AsyncOperation op = SceneManager.UnloadSceneAsync(sceneName);
			if (op == null) {
				yield break;
			}
			while (!op.isDone) {
				yield return null;
			}
			string bundle = AssetData.GetSceneBundleName(sceneName);
			AssetBundleManager.DecreaseReferencedCount(bundle);
		} else {
			Scene scene = SceneManager.GetSceneByName(sceneName);
			SetActiveScene(scene, false);
		}
	}

	public static List<string> GetLoadSubSceneName(BaseScene next, string sceneName) {
		var subSceneNames = new List<string>();
		List<string> subScenes = next.GetSubScenes(sceneName);
		foreach (string subSceneName in subScenes) {
			if (IsLoadedAndActiveScene(subSceneName)) {
				continue;
			}
			subSceneNames.Add(subSceneName);
		}
		return subSceneNames;
	}

	public static IEnumerator UnloadUnloadableScenes(BaseScene bs, bool isUnload) {
		var subSceneNames = GetUnloadableSceneNames(bs);
		foreach (string subSceneName in subSceneNames) {
			// The placeholder is skipped so it stays up during the transition.
			if (subSceneName == SCENE_EMPTY) {
				continue;
			}
			yield return InactiveScene(subSceneName, isUnload);
		}
		AsyncOperation op = Resources.UnloadUnusedAssets();
		while (!op.isDone) {
			yield return null;
		}
		System.GC.Collect();
	}

	public static void UnloadAssetBundles(BaseScene bs, string sceneName, string nextSceneName) {
		List<string> bundles = bs.GetUnloadAssetBundles(sceneName, nextSceneName);
		foreach (string bundle in bundles) {
			if (!AssetBundleManager.IsLoadedBundle(bundle)) {
				continue;
			}
			AssetBundleManager.UnloadAssetBundle(bundle, true);
		}
	}

	private static IEnumerator PreloadScenes(BaseScene bs, string sceneName) {
		// Each preload scene is loaded, then the placeholder is dropped and unused assets are
		// freed. The placeholder comes back unless the change is direct, and the preload scene is
		// unloaded again.
		foreach (string s in bs.GetPreloadScenes(sceneName)) {
			yield return instance.StartCoroutine(ActiveScene(s, bs.IsAssetBundleScene(s)));
			if (SceneManager.GetSceneByName(SCENE_EMPTY).IsValid()) {
				yield return instance.StartCoroutine(InactiveScene(SCENE_EMPTY, true));
			}
			AsyncOperation op = Resources.UnloadUnusedAssets();
			while (!op.isDone) {
				yield return null;
			}
			if (!bs.IsChangeDirectScene(s)) {
				yield return instance.StartCoroutine(ActiveScene(SCENE_EMPTY, false));
			}
			yield return instance.StartCoroutine(InactiveScene(s, true));
		}
	}

	/// <summary>
	/// Keeps each stacked scene and every sub scene reachable from it through bs's lists, and
	/// returns all other loaded scenes. Example: stack [Home], where Home lists Header and Header
	/// lists Footer, keeps all three.
	/// </summary>
	private static List<string> GetUnloadableSceneNames(BaseScene bs) {
		var names = new List<string>();
		var front = new HashSet<string>();
		foreach (string sceneName in sceneStack) {
			front.Add(sceneName);
			front.UnionWith(GetSubSceneNames(bs, sceneName));
		}
		foreach (string sceneName in GetLoadedScenes()) {
			if (front.Contains(sceneName)) {
				continue;
			}
			names.Add(sceneName);
		}
		return names;
	}

	private static HashSet<string> GetSubSceneNames(BaseScene bs, string sceneName) {
		var names = new HashSet<string>();
		foreach (var name in bs.GetSubScenes(sceneName)) {
			names.Add(name);
			names.UnionWith(GetSubSceneNames(bs, name));
		}
		return names;
	}

	public static void SetActiveScene(Scene scene, bool b) {
		GameObject[] roots = scene.GetRootGameObjects();
		foreach (GameObject obj in roots) {
			obj.SetActive(b);
		}
	}

	public static List<string> GetLoadedScenes() {
		var names = new List<string>();
		for (int i = 0; i < SceneManager.sceneCount; i++) {
			names.Add(SceneManager.GetSceneAt(i).name);
		}
		return names;
	}

	public static bool IsLoadedAndActiveScene(string sceneName) {
		var bs = GetBaseScene(sceneName);
		if (bs == null) {
			return false;
		}
		return bs.gameObject.activeInHierarchy;
	}

	public static string PopStack() {
		string name = PeekStack();
		if (name != null) {
			sceneStack.RemoveAt(sceneStack.Count - 1);
		}
		return name;
	}

	public static string PeekStack() {
		int i = sceneStack.Count - 1;
		if (i < 0) {
			return null;
		}
		return sceneStack[i];
	}

	public static bool IsStackFull() {
		// Example: with a max of 2, a stack of [A, B] is full.
		return sceneStackMax > 0 && sceneStack.Count >= sceneStackMax;
	}

	public static void SetStackMax(int max) {
		sceneStackMax = max;
	}

	public static int GetStackIndex(string name) {
		for (int i = 0; i < sceneStack.Count; i++) {
			if (sceneStack[i] == name) {
				return i;
			}
		}
		return -1;
	}

}
