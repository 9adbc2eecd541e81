/*
 * Places and shows per-player tags for a race. Setup stores the player list, picks sprites by race
 * mode, shows the gauge head and stamina gauge for the local player, and resets the skill
 * exclamation icons. Until Setup has run, LateUpdate does nothing. After that, every frame while
 * visible, it compares each racer's x with the background view rect. A racer in view gets a tag
 * over its head; one outside the rect gets a left or right tag pinned to that edge. Side tags
 * sharing a lane are then spread vertically by rank.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Game.Sound;

public class PlayerTagController : MonoBehaviour {
	[SerializeField]
	SpriteRenderer[] playerTag = new SpriteRenderer[ 4 ];
	[SerializeField]
	SpriteRenderer[] playerLeftTag = new SpriteRenderer[ 4 ];
	[SerializeField]
	SpriteRenderer[] playerRightTag = new SpriteRenderer[ 4 ];
	[SerializeField]
	Animator[] playerLeftTagAnimator = new Animator[ 4 ];
	[SerializeField]
	Animator[] playerRightTagAnimator = new Animator[ 4 ];
	[SerializeField]
	Animator[] leftSkillExclamation = new Animator[ 4 ];
	[SerializeField]
	Animator[] rightSkillExclamation = new Animator[ 4 ];
	[SerializeField]
	Image[] leftSkillExclamationImage = new Image[ 4 ];
	[SerializeField]
	Image[] rightSkillExclamationImage = new Image[ 4 ];

	[SerializeField]
	Animator[] gaugeHeadAnimator = new Animator[ 4 ];
	[SerializeField]
	Image[] gaugeHeadImage = new Image[ 4 ];
	[SerializeField]
	Image[] weightImage = new Image[ 4 ];
	[SerializeField]
	GameObject[] gaugeHeadStaminaObj = new GameObject[ 4 ];

	[SerializeField]
	Sprite[] tagSprites = new Sprite[ 4 ];
	[SerializeField]
	Sprite[] leftTagSprites = new Sprite[ 4 ];
	[SerializeField]
	Sprite[] righttagSprites = new Sprite[ 4 ];
	[SerializeField]
	Sprite[] arenaTagSprites = new Sprite[ 4 ];
	[SerializeField]
	Sprite[] arenaLeftTagSprites = new Sprite[ 4 ];
	[SerializeField]
	Sprite[] arenaRighttagSprites = new Sprite[ 4 ];
	[SerializeField]
	Sprite[] gaugeHeadSprites = new Sprite[ 4 ];
	[SerializeField]
	Sprite[] weightSprites = new Sprite[ 4 ];

	[SerializeField]
	StaminaGauge[] staminaGauge = new StaminaGauge[ 4 ];

	GameController gameController;
	List<Player> players;
	Rect viewRect;

	/// <summary>
	/// Mirrors SetActiveTags, and LateUpdate skips all work while it is false.
	/// </summary>
	bool isVisible;

	/// <summary>
	/// Slot of the local player, set in Setup and used by PlayHopAnimation and OnChangedRacer.
	/// </summary>
	int myPlayerIndex;
	/// <summary>
	/// Cleared in Setup, so AdjustCenterY runs once after it, the first time any racer is in view.
	/// </summary>
	bool isAdjustedCenterY;

	/// <summary>
	/// Reused for every lane on every frame and cleared before each use.
	/// </summary>
	List<int> adjustIndexes = new List<int>();

	void Start() {
		// Needs a RaceScene component on the root transform.
		gameController = this.transform.root.GetComponent<RaceScene>().gameController;
	}

	void LateUpdate() {
		if ( players == null ) {
			return;
		}

		if ( isVisible == false ) {
			return;
		}

		viewRect = gameController.bgController.GetViewRect();

		for ( int i = 0; i < players.Count; ++i ) {
			UpdatePlayerTag( i );
		}

		// Runs after every tag is placed, so its lane offsets replace the y that UpdatePlayerTag
		// set.
		AdjustSideY();
	}

	public void Init() {
		SetActiveTags( false );
	}

	public void Setup( List<Player> players ) {
		SetActiveTags( true );

		this.players = players;

		bool isArena = UserData.GetRaceData().IsMulti();
		var isFrendBattle = UserData.GetRaceData().IsFriendBattle();
		var isFriendChickenBattle = UserData.GetRaceData().IsFriendChickenBattle();

		isAdjustedCenterY = false;
		for ( int i = 0; i < players.Count; ++ i ) {

			// Friend battles pick sprites by GetIndex; other modes use id - 1, so id 2 reads
			// element 1. Arena gauge heads read id + 3, so id 1 reads element 4.
			if( isFrendBattle || isFriendChickenBattle ) {
				int playerIndex = players[i].GetIndex();
				playerTag[ i ].sprite = tagSprites[ playerIndex ];
				playerLeftTag[ i ].sprite = leftTagSprites[ playerIndex ];
				playerRightTag[ i ].sprite = righttagSprites[ playerIndex ];
				gaugeHeadImage[ i ].sprite = gaugeHeadSprites[ playerIndex ];
			}
			else {
				playerTag[ i ].sprite = isArena ? arenaTagSprites[ players[ i ].id - 1 ] : tagSprites[ players[ i ].id - 1 ];
				playerLeftTag[ i ].sprite = isArena ? arenaLeftTagSprites[ players[ i ].id - 1 ] : leftTagSprites[ players[ i ].id - 1 ];
				playerRightTag[ i ].sprite = isArena ? arenaRighttagSprites[ players[ i ].id - 1 ] : righttagSprites[ players[ i ].id - 1 ];
				gaugeHeadImage[ i ].sprite = isArena ? gaugeHeadSprites[ players[ i ].id + 3 ] : gaugeHeadSprites[ players[ i ].id - 1 ];
			}

			bool isMyPlayer = players[ i ].IsMine();
			playerTag[i].gameObject.SetActive( false );
			// The head tag stays hidden; the gauge head shows only for the local player here, and
			// UpdatePlayerTag changes it each frame.
			gaugeHeadImage[i].gameObject.SetActive( isMyPlayer );

			Character character = players[i].GetActiveRacer();
			// weightType counts from 1, so type 1 reads weightSprites[0].
			weightImage[i].sprite = weightSprites[character.info.weightType - 1];
			if ( isMyPlayer ) {
				myPlayerIndex = i;

				staminaGauge[i].Setup( character );
			}
			else {
				// Other players get a gauge head at 0.85 scale with no stamina part.
				Utility.SetLocalScale( gaugeHeadAnimator[ i ].transform, 0.85f, 0.85f );
				gaugeHeadStaminaObj[ i ].gameObject.SetActive( false );
			}
		}

		// アイコン表示リセットしておく
		for( int i = 0; i < leftSkillExclamation.Length; ++i ) {
			leftSkillExclamationImage[ i ].enabled = false;
			leftSkillExclamation[ i ].Play("None");
		}

		for( int i = 0; i < rightSkillExclamation.Length; ++i ) {
			rightSkillExclamationImage[ i ].enabled = false;
			rightSkillExclamation[ i ].Play("None");
		}
	}

	/// <summary>
	/// Refreshes only the weight sprites, using the same slot and weightType - 1 mapping as Setup.
	/// </summary>
	public void SetWeightIcon( List<Player> players )
	{
		for ( int i = 0; i < players.Count; ++ i )
		{
			Character character = players[ i ].GetActiveRacer();
			weightImage[ i ].sprite = weightSprites[ character.info.weightType - 1 ];
		}
	}

	//============tag update==================

	void UpdatePlayerTag( int index ) {
		// Only one flag is set, except when a racer is off the left edge before the start: then
		// all tags hide and the tag root keeps its last position.
		bool isHead = false;
		bool isLeft = false;
		bool isRight = false;

		Transform playerTransform = players[ index ].transform;

		if( playerTransform.localPosition.x < viewRect.xMin ) {
			if( gameController.isStarted ) {
				isLeft = true;

				Utility.SetLocalPosition( playerTag[ index ].transform.parent, viewRect.xMin, playerTransform.localPosition.y );
				// The distance passed on is how far the racer is past the edge, always positive.
				SetTagAnimation( playerLeftTagAnimator[ index ], viewRect.xMin - playerTransform.localPosition.x, index );
			}
		}
		else if( playerTransform.localPosition.x > viewRect.xMax ) {
			isRight = true;

			Utility.SetLocalPosition( playerTag[ index ].transform.parent, viewRect.xMax, playerTransform.localPosition.y );

			SetTagAnimation( playerRightTagAnimator[ index ], playerTransform.localPosition.x - viewRect.xMax, index );
		}
		else {
			isHead = true;

			Utility.SetLocalPosition( playerTag[ index ].transform.parent, playerTransform.localPosition.x, playerTransform.localPosition.y );
		}

		SetActiveTag( playerLeftTag[ index ], isLeft );
		SetActiveTag( playerRightTag[ index ], isRight );
		gaugeHeadImage[ index ].gameObject.SetActive( isHead );

		// Matches every slot's exclamation to its side tag, so this loop repeats for each player
		// on each frame.
		for( int i = 0; i < playerLeftTag.Length; ++i ) {
			leftSkillExclamation[ i ].gameObject.SetActive( playerLeftTag[ i ].gameObject.activeSelf );
		}
		for( int i = 0; i < playerRightTag.Length; ++i ) {
			rightSkillExclamation[ i ].gameObject.SetActive( playerRightTag[ i ].gameObject.activeSelf );
		}

		if( isHead ) {
			AdjustCenterY();
		}
	}

	public void PlayUseSkillAnimation( int playerId ) {
		var player = gameController.GetPlayer( playerId );
		if( player == null ) {
			return;
		}

		// The index from GetPlayerIndex is one higher than the slot, so it is reduced by one.
		int index = gameController.GetPlayerIndex( player ) - 1;
		if( playerLeftTag[ index ].gameObject.activeSelf ) {
			SoundPlayer.PlaySe( SoundConstants.SE_FARM_EX01, false );
			leftSkillExclamation[ index ].Play( "PlayerExclaMark" );
		}

		if( playerRightTag[ index ].gameObject.activeSelf ) {
			SoundPlayer.PlaySe( SoundConstants.SE_FARM_EX01, false );
			rightSkillExclamation[ index ].Play( "PlayerExclaMark" );
		}
	}

	void SetActiveTag( SpriteRenderer tag, bool active ) {
		GameObject tagobject = tag.gameObject;
		// Only acts on a change. A newly shown tag's animator is frozen at speed 0 until
		// SetTagAnimation or PlaySideTagAnimation restarts it.
		if( active != tagobject.activeSelf ) {
			tagobject.SetActive( active );

			if ( active ) {
				tag.GetComponent<Animator>().speed = 0;
			}
		}
	}

	void SetTagAnimation( Animator animator, float distance, int index ) {
		if( animator.gameObject.activeInHierarchy == false ||
			animator.enabled == false ||
			gameController.isGoaled ) {
			return;
		}

		// The near threshold is the setting times 1.92, so a setting of 2 gives 3.84. Inside it,
		// the Near animation starts unless PlayerSideTag or Near is already playing. Beyond it,
		// the tag goes back to None with unit scale unless PlayerSideTag is playing.
		if ( distance < SettingMaster.Get<float>("SIDE_TAG_NEAR") * 1.92f //1.92 is line adjust
			&& animator.gameObject.activeInHierarchy ) {
			//通常時
			if ( animator.GetCurrentAnimatorStateInfo(0).IsName("Base Layer.PlayerSideTag") ) {
				return;
			}
			if ( animator.GetCurrentAnimatorStateInfo(0).IsName("Base Layer.PlayerSideTagNear") ) {
				return;
			}

			animator.Play( "PlayerSideTagNear" );
			animator.speed = 1;
		}
		else {
			//非通常時
			if ( animator.GetCurrentAnimatorStateInfo(0).IsName("Base Layer.PlayerSideTag") ) {
				return;
			}
			animator.Play( "None" );
			animator.transform.localScale = new Vector3( 1, 1, 1 );
			animator.transform.Rotate( 0, 0, 0 );
		}
	}

	/// <summary>
	/// Restarts the full side-tag animation on whichever side tags of this slot are showing.
	/// </summary>
	public void PlaySideTagAnimation( int index )
	{
		if( playerLeftTag[ index ].gameObject.activeSelf ) {
			PlaySideTagAnimation( playerLeftTag[ index ] );
		}

		if( playerRightTag[ index ].gameObject.activeSelf ) {
			PlaySideTagAnimation( playerRightTag[ index ] );
		}
	}

	void PlaySideTagAnimation( SpriteRenderer tag )
	{
		var animator = tag.GetComponent<Animator>();
		// Plays from normalized time 0 on layer 0, even if the state is already running.
		animator.Play( "PlayerSideTag", 0, 0 );
		animator.speed = 1;
	}

	public void SetActiveTags( bool b ) {
		isVisible = b;
		// Turning this object off also stops LateUpdate.
		this.gameObject.SetActive( b );
	}

	//============other function==================

	public void OnChangedRacer( Player player ) {
		// Resets the tag heights for the new racer's bounds. The weight icon here is indexed by id
		// - 1, not by slot.
		AdjustCenterY( player );

		Character character = player.GetActiveRacer();
		weightImage[ player.id - 1 ].sprite = weightSprites[ character.info.weightType - 1 ];
		if ( player.IsMine() ) {
			staminaGauge[ myPlayerIndex ].Setup( character );
		}
	}

	public void PlayHopAnimation() {
		gaugeHeadAnimator[ myPlayerIndex ].Play( "Hop" );
	}

	public GameObject GetGaugeHead( int index ) {
		return gaugeHeadAnimator[ index ].gameObject;
	}

	void AdjustSideY() { // 横にキャラが重なった場合の表示位置調整
		AdjustSideY( playerLeftTag );
		AdjustSideY( playerRightTag );
	}

	void AdjustSideY( SpriteRenderer[] tag ) {
		// Lanes 0 to 3 are checked; a player in any other lane is never spread.
		for ( int lane = 0; lane < 4; ++ lane ) {
			adjustIndexes.Clear();

			for ( int i = 0; i < gameController.GetPlayers().Count; ++i ) {
				if ( players[ i ].lane != lane ) {
					continue;
				}
				if ( tag[ i ].gameObject.activeSelf ) {
					adjustIndexes.Add( i );
				}
			}

			// Sorted by ascending rank, so the lowest rank value gets the largest offset.
			adjustIndexes.Sort( ( a, b ) => players[ a ].rank - players[ b ].rank );

			for ( int i = 0; i < adjustIndexes.Count; ++ i ) {
				// The offsets are centred on zero in 0.5 steps. Three tags get 0.5, 0 and -0.5; a
				// single tag gets 0.
				float dy = ( ( adjustIndexes.Count - 1 ) / 2.0f - i ) * 0.5f;
				SetTagPositionY( adjustIndexes[ i ], dy );
			}
		}
	}

	void SetTagPositionY( int index, float dy ) {
		// Sets the tag root's y to the racer's y plus the offset.
		Utility.SetLocalPositionY( playerTag[ index ].transform.parent, players[ index ].transform.localPosition.y + dy );
	}

	void AdjustCenterY() {
		if ( isAdjustedCenterY ) {
			return;
		}

		// Sets every player's head tag height in one pass.
		foreach ( Player player in players ) {
			AdjustCenterY( player );
		}

		isAdjustedCenterY = true;
	}

	void AdjustCenterY( Player player )
	{
		Bounds playerBounds = player.GetActiveRacer().bounds;
		int index = player.GetIndex();
		// The head tag and the gauge head's grandparent go 0.5 above the racer's bounds height, so
		// a height of 1.2 gives y 1.7; the slot comes from GetIndex.
		Utility.SetLocalPositionY( playerTag[ index ].transform, playerBounds.size.y + 0.5f );
		Utility.SetLocalPositionY( gaugeHeadImage[ index ].transform.parent.parent, playerBounds.size.y + 0.5f );
	}
}
