/*
 * Copies the arena menu's scroll content Y onto this object; UpdatePosition does nothing until
 * Setup has run.
 */
using UnityEngine;

public class TowerRoot : MonoBehaviour
{
	private Transform scrollTransform;

	public void Setup()
	{
		scrollTransform = ArenaScene.GetMainMenu().GetScrollContentTransform ();
	}

	public void UpdatePosition()
	{
		if (scrollTransform != null)
		{
			transform.SetLocalPositionY(scrollTransform.transform.localPosition.y);
		}
	}
}
