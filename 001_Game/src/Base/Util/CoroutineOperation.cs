/*
 * Wraps an IEnumerator so it can run as a coroutine while callers poll IsDone, which becomes true
 * once the wrapped MoveNext returns false and is false before the first step.
 */
namespace Base.Util {
	using System.Collections;

	public class CoroutineOperation : IEnumerator {
		IEnumerator enumrator;

		private bool isDone = false;
		public CoroutineOperation(IEnumerator enumrator) {
			this.enumrator = enumrator;
		}


		public object Current {
			get {
				return enumrator.Current;
			}
		}

		public bool MoveNext() {
			isDone = !enumrator.MoveNext();
			return !isDone;
		}

		public void Reset() {
			enumrator.Reset();
		}

		public bool IsDone () {
			return isDone;
		}

	}
}
