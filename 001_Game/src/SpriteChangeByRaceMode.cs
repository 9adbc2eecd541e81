/*
 * In arena races, sets whichever of the assigned Image and SpriteRenderer exist to the arena
 * sprite once in Awake. Without race data, or in other modes, both are left as authored.
 */
using UnityEngine;

public class SpriteChangeByRaceMode : MonoBehaviour {
	[SerializeField]
	private SpriteRenderer	spriteRenderer;
	[SerializeField]
	private UnityEngine.UI.Image image;
	[SerializeField]
	private Sprite			arenaSprite;

	private bool			isSet = false;



	void Awake()
	{
		var raceData = UserData.GetRaceData ();
		if (raceData == null)
		{	return;
		}

		if (raceData.IsArena ())
		{
			if( image != null )
			{
				image.sprite = arenaSprite;
			}

			if( spriteRenderer != null )
			{

				spriteRenderer.sprite = arenaSprite;
			}
		}
	}
}
