/*
 * Runs coroutines so that an exception thrown inside them ends the coroutine and goes to a
 * callback instead of escaping. ThrowingRoutine steps the wrapped enumerator by hand, and
 * WaitAllCoroutines starts several at once and waits for all of them.
 */
namespace Base.Util {
	using System;
	using System.Collections;
	using System.Collections.Generic;

	using UnityEngine;

	public class CoroutineUtil {

		//コルーチンを開始し、実行中にExceptionが発生したら処理するコールバックを渡す
		public static Coroutine StartThrowingCoroutine(MonoBehaviour mono, IEnumerator coroutine, Action<Exception> onExcetion = null) {
			return mono.StartCoroutine(ThrowingRoutine(coroutine, onExcetion));
		}


		//例外処理するコールバックを登録出来る
		public static IEnumerator ThrowingRoutine(IEnumerator coroutine, Action<Exception> onExcetion) {
			while (true) {
				object current;
				try {
					if (!coroutine.MoveNext()) {
						break;
					}
					// Current is stored and yielded outside the try, because C# allows no yield
					// return inside a try block that has a catch.
					current = coroutine.Current;
				} catch (Exception e) {
					if (onExcetion != null) { onExcetion(e); }
					break;
				}
				yield return current;
			}
		}

		//並列で実行したコルチーンを全部終わるまで待つ、かつ例外処理を実行する
		public static IEnumerator WaitAllCoroutines(MonoBehaviour mono, List<Func<IEnumerator>> routines, Action<Exception> onExcetion = null) {
			var coroutines = new List<Coroutine>();

			Exception ex = null;
			foreach (var routine in routines) {
				// All routines share ex; it holds the latest failure, is checked after each wait
				// and is cleared once passed on.
				coroutines.Add(StartThrowingCoroutine(mono, routine(), (e) => {
					ex = e;
				}));
			}

			foreach (var co in coroutines) {
				yield return co;
				if (ex != null && onExcetion != null) {
					onExcetion(ex);
					ex = null;
				}
			}

		}


	}
}
