/*
 * Wraps Android runtime permission checks and requests through PermissionPlugin. A request's
 * result comes back by name to OnRequestPermissionsResult on this persistent object, which parses
 * it and calls the stored callback.
 */
using UnityEngine;
using Base.Util;

/// <summary>
/// 権限
/// </summary>
public class PermissionManager : MonoBehaviour
{
	// 許可
	public static string PERMISSION_CAMERA = "android.permission.CAMERA";// カメラ
	public static string PERMISSION_RECORD_AUDIO = "android.permission.RECORD_AUDIO";// マイク

	private static PermissionManager instance = null;

	private System.Action<int[]> callback;

	private void Awake()
	{
		if (instance == null)
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
		}
	}

	void Start ()
	{
	}
	
	void Update ()
	{
	}

	/// <summary>
	/// 許可されているかどうか
	/// </summary>
	public static bool GrantedPermission(string permission)
	{
		return PermissionPlugin.CheckPermission(permission) == PermissionPlugin.PERMISSION_GRANTED;
	}

	/// <summary>
	/// 以前に「次回から許可しない」がオフにされているかどうか
	/// </summary>
	public static bool ShouldShowRationale(string permission)
	{
		return PermissionPlugin.ShouldShowRationale(permission);
	}

	/// <summary>
	/// 許可を求める
	/// </summary>
	public static void GrantPermission(string[] permissions, System.Action<int[]> callback)
	{
		// Only one callback is kept, so a newer request replaces the one before it.
		instance.callback = callback;
		// The plugin reports back by this object's name and the method name, so renaming either
		// stops delivery.
		PermissionPlugin.RequestPermissions(permissions, instance.gameObject.name, "OnRequestPermissionsResult");
	}

	// 報告
	public void OnRequestPermissionsResult(string result)
	{
		if (callback == null) return;
		// Expects comma-separated codes; for example, "0,1" becomes {0, 1} through
		// StringUtil.ToInt.
		string[] results = result.Split(',');
		int[] r = new int[results.Length];
		for (int i = 0; i < r.Length; i++)
		{
			r[i] = StringUtil.ToInt(results[i]);
		}
		callback(r);
	}
}
