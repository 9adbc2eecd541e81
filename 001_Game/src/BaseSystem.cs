/*
 * Keeps one system object alive across scene loads and routes the Escape key to UI handlers in the
 * loaded scenes. It also holds a last-date mark, version values and one stored exception, which
 * can be rethrown or passed to onError. Most members are static and read the single instance, so
 * they need Awake to have run first.
 */
using System;
using UnityEngine;

public class BaseSystem : MonoBehaviour {

	private static BaseSystem instance;
	private static Exception exception;

	public static System.Action<Exception> onError = null;

	private DateTime lastDateTime;

	private int versionCode;
	private string dataVersion;
	private bool isReview;

	/// <summary>
	/// The first instance survives scene changes. Any later copy destroys its own object.
	/// </summary>
	private void Awake() {
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad(this.gameObject);
		} else {
			GameObject.Destroy(this.gameObject);
		}
	}

	// Update is called once per frame
	void Update() {
		CheckBackKey();
	}

	public static BaseSystem GetInstance() {
		return instance;
	}

	public static Coroutine StartCoroutineStatic(System.Collections.IEnumerator routine) {
		return instance.StartCoroutine(routine);
	}

	private void CheckBackKey() {
		// Nothing happens while the UI lock is held. Otherwise the active IEscapeHandler
		// components of each loaded scene are asked in turn, and the first one that returns true
		// ends the search.
		if (Input.GetKeyDown(KeyCode.Escape)) {
			if (Base.Ui.UiLocker.IsLocked()) {
				return;
			}
			foreach (var sceneName in SceneController.GetLoadedScenes()) {
				var bs = SceneController.GetBaseScene(sceneName);
				if (bs == null) {
					continue;
				}
				var components = bs.GetComponentsInChildren(typeof(Base.Ui.IEscapeHandler), false);
				foreach (var component in components) {
					if (!component.gameObject.activeInHierarchy) {
						continue;
					}
					var eh = component as Base.Ui.IEscapeHandler;
					if (eh.OnEscape()) {
						return;
					}
				}
			}
		}
	}

	public static void SetLastDateTime(DateTime dateTime) {
		instance.lastDateTime = dateTime;
	}

	/// <summary>
	/// Compares calendar days after shifting both times by dh hours, and an unset last time gives
	/// false. Example: last 23:00 and now 01:00 the next day with dh -4 become 19:00 and 21:00 of
	/// one day, so the result is false.
	/// </summary>
	public static bool CheckDate(DateTime now, int dh) {
		if (instance.lastDateTime == default(DateTime)) {
			return false;
		}
		var baseDate = instance.lastDateTime.AddHours(dh);
		now = now.AddHours(dh);
		if (now.Year != baseDate.Year) {
			return true;
		}
		if (now.Month != baseDate.Month) {
			return true;
		}
		if (now.Day != baseDate.Day) {
			return true;
		}
		return false;
	}

	public static void SetVersion(string versionCode, string dataVersion) {
		instance.versionCode = Base.Util.StringUtil.ToInt(versionCode);
		instance.dataVersion = dataVersion;
		int cur = GetCurrentVersionCode();
		int next = GetNewVersionCode();
		// Review state is set when a positive code passed to SetVersion is lower than this build's
		// own code.
		instance.isReview = next > 0 && cur > next;
	}

	public static bool CheckVersionCode() {
		int cur = GetCurrentVersionCode();
		int next = GetNewVersionCode();
		return cur < next;
	}

	public static int GetCurrentVersionCode() {
		int ver = Base.Util.StringUtil.ToInt("21");
		return ver;
	}

	public static int GetNewVersionCode() {
		return instance.versionCode;
	}

	public static bool IsReviewState() {
		// Outside the PRD server setting the result is always false.
		if (Game.Core.Net.ServerSettings.type != Game.Core.Net.ServerSettings.Type.PRD) {
			return false;
		}
		return instance.isReview;
	}

	public static bool CheckDataVersion(string dataVersion) {
		return instance.dataVersion != dataVersion;
	}

	public static string GetDataVersion() {
		return instance.dataVersion;
	}

	public static void SetException(Exception e) {
		exception = e;
	}

	public static Exception GetException() {
		return exception;
	}

	public static bool ExistsException() {
		return exception != null;
	}

	public static void ThrowException() {
		if (exception != null) {
			throw exception;
		}
	}

	public static void ThrowException(Exception e) {
		SetException(e);
		ThrowException();
	}

	/// <summary>
	/// Passes the stored exception to onError without clearing it.
	/// </summary>
	public static void HandlingException() {
		if (exception != null) {
			onError(exception);
		}
	}

	public static void HandlingException(Exception e) {
		SetException(e);
		onError(exception);
	}


}
