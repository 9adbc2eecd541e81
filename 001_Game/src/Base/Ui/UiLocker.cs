/*
 * Counts active UI locks and disables the shared SingleEventSystem while any lock is held,
 * enabling it again when the count returns to zero. A lock tied to a GameObject is counted only
 * once per object, and Dispose, usable in a using block, releases it.
 */
namespace Base.Ui {
	using System;
	using System.Collections.Generic;

	using UnityEngine;

	public class UiLocker : IDisposable {
		private static int count = 0;
		private static List<GameObject> list = new List<GameObject>();

		public UiLocker() {
			count++;
			SingleEventSystem.GetInstance().enabled = false;
		}

		private GameObject go;
		private bool isCounted = true;

		public UiLocker(GameObject go) {
			if (list.Contains (go)) {
				// The object is counted once; this locker's Dispose leaves the count alone.
				isCounted = false;
				return;
			}
			list.Add (go);
			this.go = go;
			count++;
			SingleEventSystem.GetInstance().enabled = false;
		}

		public  void Dispose() {
			if (isCounted) {
				DisposeStatic( go);
			}
		}

		public static void DisposeStatic(GameObject go) {
			if (go != null) {
				list.Remove (go);
			}

			// The floor at zero keeps extra releases from driving the count negative, so the next
			// lock still disables input.
			count--;
			if (count < 0) {
				count = 0;
			}
			if (count > 0) {
				return;
			}
			SingleEventSystem.GetInstance().enabled = true;
		}

		public static void Reset() {
			count = 0;
			SingleEventSystem.GetInstance().enabled = true;
		}

		public static bool IsLocked() {
			return count > 0;
		}
	}
}
