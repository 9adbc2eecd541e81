/*
 * Tracks loading progress as a tree. A node reports its web request's or WWW's progress if one is
 * attached, otherwise its own reported value, or else the unweighted average of its children.
 * State changes climb to the parent, and FINISH is accepted only once every child has finished.
 */
namespace Base.Util {
	using System;
	using System.Collections.Generic;

	using UnityEngine;
	using UnityEngine.Networking;

	public class Progress {
		public enum State {
			IDLE,
			DOWNLOADING,
			LOADING,
			FINISH,
		}
		State state = State.IDLE;

		List<Progress> progresses = new List<Progress>();
		float progress = 0f;
		Progress parent = null;

		UnityWebRequest webRequest = null;
		WWW www = null;

		public Progress() {

		}

		public void Add(Progress progress) {
			progresses.Add(progress);
			progress.parent = this;
		}

		public void SetState(State state) {
			// A parent whose children have not all finished ignores FINISH and passes nothing
			// upward; a node with no children always accepts it.
			if (state == State.FINISH && progresses != null) {
				foreach (var p in this.progresses) {
					if (p.GetState() != State.FINISH) {
						return;//全部FINISH状態じゃないと無理
					}
				}
				progress = 1f;
			}
			this.state = state;
			if (parent != null) {
				parent.SetState(state);
			}

		}
		public State GetState() {
			return state;
		}

		public void SetWebRequest(UnityWebRequest webRequest) {
			this.webRequest = webRequest;
		}
		public void SetWww(WWW www) {
			this.www = www;
		}
		public void Report(float value) {
			this.progress = value;
		}

		public float GetValue() {
			if (webRequest != null) {
				return webRequest.downloadProgress;
			}
			if (www != null) {
				return www.progress;
			}
			if (progresses == null || progresses.Count == 0) {
				return progress;
			}
			float sum = 0f;
			foreach (var p in progresses) {
				sum += p.GetValue();
			}
			// Children count equally, so values of 1.0 and 0.5 give 0.75.
			return sum / progresses.Count;
		}

		public Progress IndexOf(int index) {
			if (progresses == null || index > progresses.Count-1) {
				return null;
			}
			return progresses[index];
		}

	}
}
