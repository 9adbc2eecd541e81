/*
 * Adds GetActive to GameObject, returning activeSelf, which ignores whether its parents are
 * active.
 */
using UnityEngine;

public static class GameObjectExtensions {
	public static bool GetActive(this GameObject go) {
		return go.activeSelf;
	}
}
