/*
 * Shows an intermission object between the two halves of a transition. InactiveEffect activates
 * the long or short object according to the mode set by SetMode, and NONE shows nothing.
 * ActiveEffect hides it again, and Reset hides both objects.
 */
using System.Collections;
using UnityEngine;

public class LongTransition : AbstractTransition
{
	public enum Mode
	{
		NONE,
		SHORT,
		LONG,
	}

	[SerializeField]
	private GameObject shortIntermission;
	[SerializeField]
	private GameObject longIntermission;

	private GameObject intermission;

	private Mode mode;

	public override IEnumerator InactiveEffect()
	{
		if (mode != Mode.NONE)
		{
			intermission = mode == Mode.LONG ? longIntermission.gameObject : shortIntermission;
			intermission.SetActive(true);
		}
		yield break;
	}

	public override IEnumerator ActiveEffect()
	{
		if (intermission != null)
			intermission.SetActive(false);
		// Clearing the reference keeps a later ActiveEffect from hiding an object that this round
		// did not show.
		intermission = null;
		yield break;
	}

	public void SetMode(Mode mode)
	{
		this.mode = mode;
	}

	public override void Reset()
	{
		if (shortIntermission != null)
			shortIntermission.SetActive(false);
		if (longIntermission != null)
			longIntermission.SetActive(false);
	}
}
