/*
 * Cycles a shop clerk through a list of lines. Init restarts a coroutine loop that plays the speak
 * animation, types the current line one character at a time, waits, and then moves to the next
 * line, wrapping back to the first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Shop
{
	public class Clerk : MonoBehaviour
	{
		[SerializeField]
		private Animator animator;

		[SerializeField]
		private Text message;

		private int messageIndex;

		[Multiline(2)]
		[SerializeField]
		private List<string> messages = new List<string>();

		[SerializeField]
		private float time = 12f;

		private static readonly string ANIMATION_STATE_SPEAK = "Speak";

		private void Start()
		{
		}

		private void Update()
		{
		}

		public void Init()
		{
			this.messageIndex = 0;
			// Stopping first means repeated Init calls never leave two loops, or a half-typed
			// line, writing to the same text.
			base.StopAllCoroutines();
			base.StartCoroutine(this.MessageChangeRoutine());
		}

		private IEnumerator MessageChangeRoutine()
		{
			// With no messages the loop ends at once, so the modulo below never divides by a zero
			// count.
			if (this.messages.Count == 0)
			{
				yield break;
			}
			while (true)
			{
				this.animator.Play(ANIMATION_STATE_SPEAK, 0, 0f);
				yield return base.StartCoroutine(this.DisplayMessageRoutine(this.messages[this.messageIndex]));
				yield return new WaitForSeconds(this.time);
				this.messageIndex = (this.messageIndex + 1) % this.messages.Count;
			}
		}

		private IEnumerator DisplayMessageRoutine(string s)
		{
			for (int i = 0; i < s.Length; i++)
			{
				// Typing takes 0.05 s per character, so a 20-character line fills in over 1 s
				// before the wait of time seconds starts.
				this.message.text = s.Substring(0, i + 1);
				yield return new WaitForSeconds(0.05f);
			}
			yield break;
		}
	}
}
