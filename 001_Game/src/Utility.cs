using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 汎用ユーティリティ (also called as extension methods). In the setters a float.NaN argument leaves that component unchanged.
/// </summary>
public static class Utility {

	private static float Pick(float value, float current) {
		return float.IsNaN(value) ? current : value;
	}

	private static Vector3 Pick(Vector3 v, float x, float y, float z) {
		return new Vector3(Pick(x, v.x), Pick(y, v.y), Pick(z, v.z));
	}

	public static void SetLocalPosition(this Transform t, float x, float y = float.NaN, float z = float.NaN) {
		t.localPosition = Pick(t.localPosition, x, y, z);
	}

	public static void SetLocalPositionX(this Transform t, float x) {
		SetLocalPosition(t, x);
	}

	public static void SetLocalPositionY(this Transform t, float y) {
		SetLocalPosition(t, float.NaN, y);
	}

	public static void SetLocalPositionZ(this Transform t, float z) {
		SetLocalPosition(t, float.NaN, float.NaN, z);
	}

	public static void SetPosition(this Transform t, float x, float y = float.NaN, float z = float.NaN) {
		t.position = Pick(t.position, x, y, z);
	}

	/// <summary>
	/// Two arguments scale x and y; one scales every axis alike.
	/// </summary>
	public static void SetLocalScale(this Transform t, float s) {
		t.localScale = Pick(t.localScale, s, s, s);
	}

	public static void SetLocalScale(this Transform t, float x, float y, float z = float.NaN) {
		t.localScale = Pick(t.localScale, x, y, z);
	}

	public static void SetLocalScaleX(this Transform t, float x) {
		SetLocalScale(t, x, float.NaN);
	}

	public static void SetLocalScaleY(this Transform t, float y) {
		SetLocalScale(t, float.NaN, y);
	}

	public static void SetAngleY(this Transform t, float y) {
		var e = t.eulerAngles;
		t.eulerAngles = new Vector3(e.x, y, e.z);
	}

	public static void SetLocalAngleZ(this Transform t, float z) {
		var e = t.localEulerAngles;
		t.localEulerAngles = new Vector3(e.x, e.y, z);
	}

	public static void SetAnchoredPosition(this RectTransform t, float x, float y = float.NaN) {
		var p = t.anchoredPosition;
		t.anchoredPosition = new Vector2(Pick(x, p.x), Pick(y, p.y));
	}

	public static void SetSizeDeleta(this RectTransform t, float x, float y = float.NaN) {
		var s = t.sizeDelta;
		t.sizeDelta = new Vector2(Pick(x, s.x), Pick(y, s.y));
	}

	/// <summary>
	/// offsetMin (left, bottom) and offsetMax (right, top).
	/// </summary>
	public static void SetAnchoredOffset(this RectTransform t, float left, float bottom, float right, float top) {
		var min = t.offsetMin;
		var max = t.offsetMax;
		t.offsetMin = new Vector2(Pick(left, min.x), Pick(bottom, min.y));
		t.offsetMax = new Vector2(Pick(right, max.x), Pick(top, max.y));
	}

	public static Vector2 GetLocalCenter(this RectTransform t) {
		return t.rect.center;
	}

	public static void SetImageAlpha(this Image image, float a) {
		var c = image.color;
		c.a = a;
		image.color = c;
	}

	public static void SetSpriteAlpha(this SpriteRenderer sr, float a) {
		var c = sr.color;
		c.a = a;
		sr.color = c;
	}

	/// <summary>
	/// "#RRGGBB" or "#RRGGBBAA"; white when unreadable.
	/// </summary>
	public static Color GetColor(string code) {
		Color color;
		if (code != null && !code.StartsWith("#")) {
			code = "#" + code;
		}
		return ColorUtility.TryParseHtmlString(code, out color) ? color : Color.white;
	}

	/// <summary>
	/// The first part of s from start to the following end, both included; s itself when either
	/// is missing.
	/// </summary>
	public static string GetBetweenStrings(string start, string end, string s) {
		int i = s.IndexOf(start);
		int j = i < 0 ? -1 : s.IndexOf(end, i + start.Length);
		return j < 0 ? s : s.Substring(i, j + end.Length - i);
	}

	public static void Shuffle<T>(this T[] array) {
		for (int i = array.Length - 1; i > 0; i--) {
			int j = UnityEngine.Random.Range(0, i + 1);
			T tmp = array[i];
			array[i] = array[j];
			array[j] = tmp;
		}
	}

	/// <summary>
	/// A copy of the prefab under parent, with its local position, rotation and scale reset.
	/// </summary>
	public static GameObject CreateGameObject(GameObject prefab, Transform parent) {
		var go = UnityEngine.Object.Instantiate(prefab);
		go.transform.SetParent(parent, false);
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;
		return go;
	}

	public static T CreateGameObject<T>(GameObject prefab, Transform parent) {
		return CreateGameObject(prefab, parent).GetComponent<T>();
	}

	/// <summary>
	/// Runs every routine at once and waits for all of them.
	/// </summary>
	public static IEnumerator WaitAllCoroutines(MonoBehaviour mono, List<Func<IEnumerator>> routines) {
		return Base.Util.CoroutineUtil.WaitAllCoroutines(mono, routines);
	}
}
