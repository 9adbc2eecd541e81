/*
 * Base behaviour for a scene's controller object, which SceneController finds in each loaded scene
 * and calls into while switching scenes. Subclasses override the virtual hooks to supply assets,
 * effects and the names of sub, preload and unloadable scenes. The base versions do nothing or
 * return empty lists. Opening runs InitScene: Init on the sub scenes and then the main scene,
 * every LoadAssets at once, every ActiveEffect at once, then OnShow and OnActivate. Closing runs
 * InactiveEffect and then OnDeactivate and OnHide.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

using Base.Util;

public class BaseScene : MonoBehaviour {

	private enum Routine {
		LOAD,
		ACTIVE,
		INACTIVE
	}

	[NonSerialized]
	public string prevSceneName;

	[NonSerialized]
	public string nextSceneName;

	[NonSerialized]
	public string sceneName;

	/// <summary>
	/// Set by OnActivate and cleared by OnDeactivate. A scene left loaded under an overlay is
	/// therefore not front.
	/// </summary>
	protected bool activated;

	// Use this for initialization
	void Start() {
	
	}
	
	// Update is called once per frame
	void Update() {
		OnUpdate();
	}

	public virtual IEnumerator LoadAssets() {
		yield break;
	}

	public virtual void Init() {
	}

	public virtual void Dispose() {
	}

	public virtual void OnShow() {
	}

	public virtual void OnHide() {
	}

	public virtual void OnActivate() {
		activated = true;
	}

	public virtual void OnDeactivate() {
		activated = false;
	}

	public virtual bool IsFront() {
		return activated;
	}

	public virtual bool IsActive() {
		// True only while Unity's active scene holds this component. SceneController sets the
		// active scene after a load, and CloseScene sets it after closing overlays.
		return SceneController.GetActiveBaseScene() == this;
	}

	public bool IsActiveAndFront() {
		return IsActive() && IsFront();
	}

	public virtual IEnumerator InactiveEffect() {
		yield break;
	}

	public virtual IEnumerator ActiveEffect() {
		yield break;
	}

	public virtual void OnUpdate() {
	}

	public virtual bool IsAssetBundleScene(string sceneName) {
		return false;
	}

	public virtual bool IsChangeDirectScene(string sceneName) {
		return false;
	}

	public virtual List<string> GetSubScenes(string sceneName) {
		return new List<string>();
	}

	public virtual List<string> GetPreloadScenes(string sceneName) {
		return new List<string>();
	}

	public virtual List<string> GetUnloadAssetBundles(string sceneName, string nextSceneName) {
		return new List<string>();
	}

	public virtual void ChangeScene(string sceneName, bool isUnload = false, bool isActiveCurrentScene = false) {
		SceneController.ChangeScene(sceneName, isUnload, isActiveCurrentScene);
	}

	/// <summary>
	/// Only the named scene's InactiveEffect runs and is awaited before its close hooks fire.
	/// </summary>
	public IEnumerator EndScene(string sceneName) {
		var cs = SceneController.GetBaseScene(sceneName);
		yield return cs.InactiveEffect();
		DispatchCloseEvent(sceneName);
	}

	public IEnumerator EndLoadedScene(string sceneName) {
		// Every loaded scene's InactiveEffect runs at once, and all of them finish before any
		// scene gets OnDeactivate and OnHide.
		yield return Utility.WaitAllCoroutines(this, GetAllLoadedRoutines(Routine.INACTIVE, sceneName));
		foreach (var name in SceneController.GetLoadedScenes()) {
			DispatchCloseEvent(name);
		}
	}

	private static void DispatchCloseEvent(string sceneName) {
		var bs = SceneController.GetBaseScene(sceneName);
		bs.OnDeactivate();
		bs.OnHide();
	}

	/// <summary>
	/// SceneController makes the new scene Unity's active scene first, so this re-enables that
	/// scene's root objects. Any exception from StartScene goes to BaseSystem.onError.
	/// </summary>
	public IEnumerator InitScene(string sceneName) {
		var scene = SceneManager.GetActiveScene();
		SceneController.SetActiveScene(scene, true);

		yield return CoroutineUtil.StartThrowingCoroutine(this, StartScene(sceneName), e => {
			BaseSystem.onError(e);
		});
	}

	private IEnumerator StartScene(string sceneName) {
		Exception exception = null;
		var subScenes = GetSubScenes(sceneName);
		foreach (var name in subScenes) {
			var bs = SceneController.GetBaseScene(SceneManager.GetSceneByName(name));
			bs.Init();
		}
		Init();

		// The first error is kept. An exception stored in BaseSystem also stops the start before
		// any effect or show hook runs.
		yield return Base.Util.CoroutineUtil.WaitAllCoroutines(this, GetAllSubRoutines(Routine.LOAD, sceneName), e => {
			exception = e;
		});
		if (exception == null) {
			exception = BaseSystem.GetException();
		}
		if (exception != null) {
			throw exception;
		}
		yield return Base.Util.CoroutineUtil.WaitAllCoroutines(this, GetAllSubRoutines(Routine.ACTIVE, sceneName), null);

		foreach (var name in subScenes) {
			var bs = SceneController.GetBaseScene(SceneManager.GetSceneByName(name));
			bs.OnShow();
			bs.OnActivate();
		}

		OnShow();
		OnActivate();
	}

	/// <summary>
	/// Returns a delegate bound to this instance, so calling it runs this scene's override. An
	/// unknown value gives null.
	/// </summary>
	private Func<IEnumerator> GetEnumratorRoutine(Routine routine) {
		if (routine == Routine.LOAD) {
			return LoadAssets;
		}
		if (routine == Routine.INACTIVE) {
			return InactiveEffect;
		}
		if (routine == Routine.ACTIVE) {
			return ActiveEffect;
		}
		return null;
	}

	private List<Func<IEnumerator>> GetAllSubRoutines(Routine routine, string sceneName) {
		var enumrators = new List<Func<IEnumerator>>();
		var subscenes = GetSubScenes(sceneName);
		foreach (var name in subscenes) {
			var bs = SceneController.GetBaseScene(SceneManager.GetSceneByName(name));
			enumrators.Add(bs.GetEnumratorRoutine(routine));
		}
		var cs = SceneController.GetBaseScene(sceneName);
		enumrators.Add(cs.GetEnumratorRoutine(routine));
		return enumrators;
	}

	private List<Func<IEnumerator>> GetAllLoadedRoutines(Routine routine, string sceneName) {
		var enumrators = new List<Func<IEnumerator>>();
		foreach (var name in SceneController.GetLoadedScenes()) {
			var bs = SceneController.GetBaseScene(SceneManager.GetSceneByName(name));
			enumrators.Add(bs.GetEnumratorRoutine(routine));
		}
		return enumrators;
	}

	/// <summary>
	/// Pushes sceneName over the current scene. With the default stackMax of 2 and a stack of [A,
	/// B], opening C ends B and leaves [A, C]. Reopening the top scene does nothing.
	/// </summary>
	public virtual void OpenScene(string sceneName, int stackMax = 2, bool isUnload = false) {
		if (sceneName == SceneController.PeekStack()) {
			return;
		}
		SceneController.ChangeScene(sceneName, isUnload, true, stackMax);
	}

	public virtual IEnumerator CloseScene(int num = 1, bool isUnload = false) {
		// At least one scene must remain after closing, so closing 1 needs two or more entries.
		if (SceneController.sceneStack.Count < num + 1) {
			yield break;
		}
		var coroutines = new Coroutine[num];
		// Each close pops its stack entry before its first yield, so the pops happen in order from
		// the top before any close is awaited.
		for (int i = 0; i < num; i++) {
			coroutines[i] = SceneController.CloseFrontScene(isUnload);
		}
		for (int i = 0; i < coroutines.Length; i++) {
			yield return coroutines[i];
		}
		// The new top stayed loaded underneath, so it gets OnActivate but not OnShow. Its sub
		// scene list comes from this scene's GetSubScenes.
		string activeName = SceneController.PeekStack();
		Scene activeScene = SceneManager.GetSceneByName(activeName);
		SceneManager.SetActiveScene(activeScene);
		var baseScene = SceneController.GetBaseScene(activeScene);
		var subScenes = GetSubScenes(activeName);
		foreach (var name in subScenes) {
			var bs = SceneController.GetBaseScene(SceneManager.GetSceneByName(name));
			bs.OnActivate();
		}
		baseScene.OnActivate();
	}

	public virtual void GoBackScene(bool isUnload = false) {
		// If the previous scene is still stacked, this scene is an overlay and is closed.
		// Otherwise the previous scene is loaded by a full change.
		if (SceneController.GetStackIndex(prevSceneName) >= 0) {
			SceneController.CloseScene(this, isUnload);
		} else {
			this.ChangeScene(prevSceneName, isUnload);
		}
	}

	public void ThrowException() {
		BaseSystem.ThrowException();
	}

	public void HandlingException() {
		BaseSystem.HandlingException();
	}

	public Coroutine StartThrowingCoroutine(IEnumerator coroutine, Action<Exception> onExcetion = null) {
		return CoroutineUtil.StartThrowingCoroutine(this, coroutine, onExcetion);
	}
}
