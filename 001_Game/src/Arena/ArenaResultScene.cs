/*
 * Drives the arena result screen. LoadAssets resets the UI, loads the character prefabs, derives
 * the mark interval and builds the follow lists, then sets endLoadAssets. Update starts
 * AnimationCharacter once that flag is set and the recommendation list has reported
 * isExistMultiMember. AnimationCharacter then runs the character phases, decides the winning side
 * and awaits ShowRacePossession, which scores players and animates the gauges. Coroutines report
 * completion through the shared moveEndCount, and a tap runs whatever skipAction currently holds.
 * Tapping afterwards either reveals follow candidates or reloads the unit list and returns to the
 * Arena scene.
 */
using System;
using UnityEngine;
using Game.Core;
using Game.Core.Net;
using Arena;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine.UI;
using Friend;
using System.Linq;
using Game.Sound;
using Base.Util;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Arena
{
/// <summary>
/// Per-slot arrays are indexed by on-screen slot 0-3. AnimationCharacter places slots 0 and 1 under
/// the left root and slots 2 and 3 under the right root.
/// </summary>
public class ArenaResultScene : BaseGameScene {
	[SerializeField] Text arenaNum;
	[SerializeField] Text arenaName;
	[SerializeField] RectTransform leftCharacterRoot;
	[SerializeField] RectTransform rightCharacterRoot;
	[SerializeField] Canvas characterCanvas;
	[SerializeField] SkeletonGraphic confettiAnimation;
	[SerializeField] Image winLoseLogo;
	[SerializeField] Sprite winSprite;
	[SerializeField] Sprite loseSprite;
	[SerializeField] GameObject oneTwoFinish;
	[SerializeField] GameObject touchScreen;
	[SerializeField] GameObject touchArea;
	[SerializeField] MatchingWaitCharacter[] characterInfos;
	/// <summary>
	/// Indexed directly by Player.rank in SetCharacterInfo, so its five entries cover rank values 0
	/// through 4.
	/// </summary>
	[SerializeField] Sprite[] characterRankSprites = new Sprite[5];
	[SerializeField] Image[] characterRanks;
	[SerializeField] GameObject youIcon;
	[SerializeField] GameObject partnerIcon;
	[SerializeField] GameObject leftDark;
	[SerializeField] GameObject rightDark;
	[SerializeField] GameObject leftLight;
	[SerializeField] GameObject rightLight;
	[SerializeField] RuntimeAnimatorController characterAnimator;
	/// <summary>
	/// Animator state names per slot: MoveAnimation plays entry i for slot i, so both arrays need
	/// at least four entries.
	/// </summary>
	private string[] characterAnimationNames = new string[] { "1st", "2nd", "3rd", "4th" };
	private string[] characterJumpAnimationNames = new string[] { "1stJump", "2ndJump", "3rdJump", "4thJump" };
	[SerializeField] SkeletonGraphic judgeSkeleton;
	/// <summary>
	/// Filled in slot order by AnimationCharacter, which later addresses entries 0-3 directly;
	/// LoadAssets clears both lists so a reload does not append past those indexes.
	/// </summary>
	private List<SkeletonGraphic> characterSkeletons = new List<SkeletonGraphic>();
	private List<Animator> characterAnimators = new List<Animator>();
	[SerializeField] Transform dummyFollowerTransform;
	[SerializeField] Transform FollowerDialogTransform;
	[SerializeField] GameObject recommendSearch;
	[SerializeField] FriendList arenaResultFriendList;
	/// <summary>
	/// SetCharacterInfo picks these sprites by the slot index, rotated by two when
	/// isReversePlayerNum is set.
	/// </summary>
	[SerializeField] Image[] playerNumImages = new Image[4];
	[SerializeField] Sprite[] playerNumSprites = new Sprite[4];
	[SerializeField] Image[] playerNumBgImages = new Image[4];
	[SerializeField] Text[] playerNumTexts = new Text[4];
	[SerializeField] Color grayBgColor;
	[SerializeField] FollowCancellDialog FollowCancellDialogData;
	/// <summary>
	/// Instances cloned from the serialized dialog prefabs in ConnectFollow, then handed to the
	/// recommendation list through FRIEND_MANAGER_PARAM.
	/// </summary>
	private FollowCancellDialog FollowCancellDialogInstance;
	[SerializeField] FollowErrorDialog FollowErrorDialogData;
	private FollowErrorDialog FollowErrorDialogInstance;
	/// <summary>
	/// Only elements 0 and 1 are read; ConnectFollow passes them to setArrow on the recommendation
	/// list.
	/// </summary>
	[SerializeField] GameObject[] arrows;


	//--------------------------------
	//   ■変数
	//--------------------------------

	//--------------------------------
	// □再現に必要な変数
	//--------------------------------
	ArenaData arenaData;
	/// <summary>
	/// Created in StartLoadCharacter and read later by GetUiCharacterPrefab, so loading must finish
	/// before AnimationCharacter instantiates characters.
	/// </summary>
	AssetLoader loader;
	/// <summary>
	/// Completion counter shared by MoveAnimation and SetSkeletonAnimation. AnimationCharacter
	/// starts four counted coroutines per phase, waits until the count reaches four, then resets it
	/// to zero.
	/// </summary>
	int moveEndCount = 0;
	/// <summary>
	/// Set at the end of LoadAssets; together with startAnimation it makes Update start
	/// AnimationCharacter only once.
	/// </summary>
	bool endLoadAssets;
	bool startAnimation;
	/// <summary>
	/// Substituted for every slot whose partner or opponent is absent; StartLoadCharacter requests
	/// it whenever any of the three is missing.
	/// </summary>
	private const int defaultCharacterId = 100011;

	//--------------------------------
	// □支配率処理用の変数
	//--------------------------------
	// --------- OBJECT início --------- //
	[SerializeField] Animator possessionAnimator;
	[SerializeField] List<Animator> possessionMarkAnimatorList;
	[SerializeField] List<Image> possessionGaugeList;
	[SerializeField] List<Image> possessionPlayerNumList;
	[SerializeField] Image possessionCenterLine;
	[SerializeField] Image possessionRedLine;
	[SerializeField] Image possessionBlueLine;
	// --------- OBJECT fim --------- //

	// --------- CONSTANTE início --------- //
	static readonly float MARK_MAX = 5f;
	/// <summary>
	/// Used as the duration of the final mark when possessionAnimationTime is computed, and
	/// subtracted from the configured total when markIntervalTime is derived.
	/// </summary>
	static readonly float MARK_ANIMATION_TIME = 0.717f;
	/// <summary>
	/// Delay between starting a mark animation and playing its sound effect.
	/// </summary>
	static readonly float MARK_SE_TIME = 0.42f;
	// --------- CONSTANTE fim --------- //

	// --------- STRING início --------- //
	const string possessionStartAnimName = "ArenaResultPossession";
	const string possessionStopAnimName = "ArenaResultPossessionStop";
	const string possessionEndAnimName = "ArenaResultPossessionEnd";
	const string possessionMarkLeftAnimName = "PossessionMark";
	const string possessionMarkRightAnimName = "PossessionMarkR";
	// --------- STRING fim --------- //

	// --------- VARIABLE início --------- //
	bool isSkip = false;
	/// <summary>
	/// Holds what a tap should do in the current phase. Update calls it on touch end or mouse
	/// release while it is non-null, and each phase resets it to null when it finishes.
	/// </summary>
	Action skipAction = null;
	/// <summary>
	/// Recomputed in ShowRacePossession from the mark count before the gauge runs; every
	/// interpolation helper divides elapsed time by it.
	/// </summary>
	float possessionAnimationTime = 2.0f;
	float markIntervalTime = 0.32f;
	/// <summary>
	/// Score per player, indexed by player id minus one, so ids 1-4 map to 0-3. Players who did not
	/// reach the goal keep the initial zero.
	/// </summary>
	float[] possessionPoint = new float[4];
	/// <summary>
	/// Digit images for one side's total: SetNumber writes the ones digit to index 0, tens to index
	/// 1 and hundreds to index 2.
	/// </summary>
	[SerializeField] Image[] redNumberImages = new Image[3] { null, null, null };
	[SerializeField] Image[] blueNumberImages = new Image[3] { null, null, null };
	/// <summary>
	/// Indexed by digit value 0-9 in SetNumber.
	/// </summary>
	[SerializeField] Sprite[] numberSprites = new Sprite[10] {
		null, null, null, null, null,
		null, null, null, null, null
	};
	// --------- VARIABLE fim --------- //

	//--------------------------------
	// □追加に必要な変数
	//--------------------------------
	[SerializeField] GameObject recommendScrollViewSize;
	[SerializeField] FriendListManager mFriendListManager;
	[SerializeField] Text followerNumText;
	[SerializeField] Text followerMaxNumText;
	[SerializeField] Text followerNumTitleText;
	[SerializeField] Image followerFill;
	/// <summary>
	/// Recommendation list built in ConnectFollow. Update and OnClickTouchScreen treat a null
	/// isExistMultiMember as not yet ready.
	/// </summary>
	FriendListManager mFriendListManagerInstance;
	/// <summary>
	/// Follower list built under dummyFollowerTransform; while it exists, Update refreshes the
	/// follow count texts every frame.
	/// </summary>
	FriendListManager mFriendListManagerInstanceFollower;


	//--------------------------------
	//   ■処理
	//--------------------------------

	/// <summary>
	/// アセット読み込み
	/// </summary>
	public override IEnumerator LoadAssets()
	{
		// The base load runs first, before any scene field is touched.
		yield return base.LoadAssets();

		arenaData = ArenaData.GetInstance();

		// The arena colour from master data is applied only if it parses as an HTML colour string;
		// otherwise the text keeps its existing colour.
		this.arenaNum.text = "アリーナ " + arenaData.activeArenaInfoData.rank;

		Color color;
		if (ColorUtility.TryParseHtmlString(ArenaData.GetArenaData(StringUtil.ToInt(arenaData.activeArenaInfoData.id)).color, out color))
		{
			this.arenaNum.color = color;
		}

		this.arenaName.text = arenaData.activeArenaInfoData.name;

		// Every outcome decoration starts hidden and is shown only once AnimationCharacter has
		// decided the result.
		this.oneTwoFinish.SetActive(false);
		this.touchScreen.SetActive(false);
		this.touchArea.SetActive(false);
		this.youIcon.SetActive(false);
		this.partnerIcon.SetActive(false);
		this.leftDark.SetActive(false);
		this.rightDark.SetActive(false);
		this.leftLight.SetActive(false);
		this.rightLight.SetActive(false);
		this.recommendSearch.SetActive(false);
		this.confettiAnimation.gameObject.SetActive(false);

		characterSkeletons.Clear();
		characterAnimators.Clear();

		possessionAnimator.gameObject.SetActive(false);
		// Both side totals start at 50, the same value the gauge loop interpolates from.
		SetNumber(50, redNumberImages);
		SetNumber(50, blueNumberImages);

        // プレイヤー番号が3以上の場合（敵陣側から開始する場合）プレイヤー番号による支配率ゲージの位置を逆にする
        if (arenaData.player.id >= 3) {
            // Only gauges 0 and 2 are sampled: gauges 0 and 1 receive gauge 2's sprite and gauges
            // 2 and 3 receive gauge 0's. The same swap is applied to the line sprites, the digit
            // colours and label positions 0↔2 and 1↔3, matching the {2,3,0,1} playerIds mapping in
            // PlayPossessionGaugeAnimation.
            var sprite = possessionGaugeList[0].sprite;
            var sprite0 = possessionGaugeList[2].sprite;
            for (int i = 0; i < possessionGaugeList.Count; i++) {
                possessionGaugeList[i].sprite = i <= 1 ? sprite0 : sprite;
            }
            var line = possessionRedLine.sprite;
            var line0 = possessionBlueLine.sprite;
            possessionRedLine.sprite = line0;
            possessionBlueLine.sprite = line;

            var redColor = redNumberImages[0].color;
            var color0 = blueNumberImages[0].color;
            for (int i = 0; i < redNumberImages.Length; i++) {
                redNumberImages[i].color = color0;
                blueNumberImages[i].color = redColor;
            }

            var pos = possessionPlayerNumList[0].rectTransform.anchoredPosition;
            possessionPlayerNumList[0].rectTransform.anchoredPosition = possessionPlayerNumList[2].rectTransform.anchoredPosition;
            possessionPlayerNumList[2].rectTransform.anchoredPosition = pos;
            pos = possessionPlayerNumList[1].rectTransform.anchoredPosition;
            possessionPlayerNumList[1].rectTransform.anchoredPosition = possessionPlayerNumList[3].rectTransform.anchoredPosition;
            possessionPlayerNumList[3].rectTransform.anchoredPosition = pos;
        }

		// Info panels are reset and hidden here; AnimationCharacter activates and fills them after
		// the outcome is known.
		foreach (var character in this.characterInfos)
		{
			character.SetBgDefault();
			character.gameObject.SetActive(false);
		}
		foreach (var rank in this.characterRanks)
		{
			rank.gameObject.SetActive(true);
		}

		this.moveEndCount = 0;

		// The judge loops "stay" on track 1 until a winning side switches it to "clap".
		judgeSkeleton.AnimationState.SetAnimation(1, "stay", true);

		// キャラクターのアセットの読み込み
		yield return StartCoroutine(StartLoadCharacter());

		// The result BGM starts only after the character prefabs have loaded.
		SoundPlayer.PlayBgm(SoundConstants.BGM_RESULT);

		// 支配率ゲージアニメーションの時間を設定する
		float possessionTime = SettingMaster.Get<float>("ARENA_POSSESSION_ANIMATION_TIME");
		// With a setting of 2.0, the interval is (2.0 − 0.717) / 4 ≈ 0.3208. Five marks started at
		// that spacing therefore end at 4 × 0.3208 + 0.717 = 2.0 s, which is the formula
		// ShowRacePossession uses for possessionAnimationTime.
		markIntervalTime = (possessionTime - MARK_ANIMATION_TIME) / (MARK_MAX - 1);

		// The lists are built before endLoadAssets is set, and Update also waits for the
		// recommendation result, so the animation cannot start before both are ready.
		ConnectFollow();

		endLoadAssets = true;
	}

	/// <summary>
	/// キャラクターのアセットの読み込み
	/// </summary>
	IEnumerator StartLoadCharacter()
	{
		this.loader = new AssetLoader();

		foreach (var id in arenaData.useCharacterIds)
		{
			this.loader.AddUiCharacterRequest(id);
		}
		// 対戦相手がいない場合はデフォルトキャラクター
		if (!arenaData.existPartner || !arenaData.existOpponent1 || !arenaData.existOpponent2)
		{
			// One default request covers every slot that AnimationCharacter may replace with
			// defaultCharacterId.
			this.loader.AddUiCharacterRequest(defaultCharacterId);
		}

		yield return StartCoroutine(this.loader.Load());
	}

	/// <summary>
	/// Works in phases, each gated by moveEndCount reaching four: the dash-in Animator clip, the
	/// skeleton switch to "stay", then the jump clip. After the phases it decides the outcome,
	/// awaits the possession display, and then sets up sound, lights, win or fatigue loops and the
	/// player panels.
	/// </summary>
	IEnumerator AnimationCharacter()
	{
		ArenaResultData arenaResultData = ArenaResultData.GetInstance();

		// プレイヤー番号が奇数の場合は1番目が表示される[青キャラ2人(自分・味方) vs 赤キャラ2人(敵2人)]
		// プレイヤー番号が偶数の場合は2番目が表示される[赤キャラ2人(味方・自分) vs 青キャラ2人(敵2人)]
		int myPlayerNum = (int)arenaData.myPropatie["playerNum"];
		// An even player number gives -1, so the missing-partner check below tests slot 0 instead
		// of slot 1. For example, myPlayerNum 2 checks the partner at slot 0.
		int partnerReverse = myPlayerNum % 2 == 0 ? -1 : 0;

		for (int i = 0; i < 4; i++)
		{
			// プレイヤー番号による逆順の処理
			int index = i;
			if (arenaData.isReversePlayerNum)
			{
				// Reversed order rotates by two: slot 0 reads frontCharacterIds[2], 1→3, 2→0 and
				// 3→1.
				index = (i + 2) % 4;
			}

			// 味方・対戦相手がいない場合はデフォルトキャラクター
			int characterId = arenaData.frontCharacterIds[index];
			if ((i == 1 + partnerReverse && !arenaData.existPartner) || (i == 2 && !arenaData.existOpponent1) || (i == 3 && !arenaData.existOpponent2))
			{
				characterId = defaultCharacterId;
			}

			var document = Utility.CreateGameObject(GetUiCharacterPrefab(characterId), i < 2 ? this.leftCharacterRoot : this.rightCharacterRoot);

			var skeletonGraphic = document.transform.GetComponentInChildren<SkeletonGraphic>();
			// The Animator is added at runtime with the shared controller and drives the per-slot
			// movement clip, while the skeleton loops "dash".
			var animator = document.AddComponent<Animator>();
			animator.runtimeAnimatorController = this.characterAnimator;
			skeletonGraphic.AnimationState.SetAnimation(1, "dash", true);
			StartCoroutine(MoveAnimation(animator, this.characterAnimationNames[i]));

			this.characterSkeletons.Add(skeletonGraphic);
			this.characterAnimators.Add(animator);

			if (i > 1)
			{
				// Right-side characters are mirrored with a 180° Y rotation.
				Utility.SetAngleY(document.transform, 180);
			}
		}

		// Waits for all four MoveAnimation coroutines to finish before moving to the next phase.
		while (this.moveEndCount < 4)
		{
			yield return null;
		}
		this.moveEndCount = 0;

		foreach (var skeleton in this.characterSkeletons)
		{
			// Each SetSkeletonAnimation call increments moveEndCount once its mix has completed.
			StartCoroutine(this.SetSkeletonAnimation(skeleton, "stay", true, false));
		}
		while (this.moveEndCount < 4)
		{
			yield return null;
		}
		this.moveEndCount = 0;

		for (int i = 0; i < 4; i++)
		{
			// With jump set, MoveAnimation changes the character canvas planeDistance once 60% of
			// the clip has played.
			StartCoroutine(this.MoveAnimation(this.characterAnimators[i], this.characterJumpAnimationNames[i], true));
		}
		while (this.moveEndCount < 4)
		{
			yield return null;
		}

		//------------------------------------
		// □勝敗を判定し、各種スケルトンアニメーションを実行
		//------------------------------------

		// プレイヤーが途中棄権で表示されていない場合があるので
		bool isPartnerGoaled = arenaData.existPartner ? arenaData.partner.isGoaled : false;
		// Absent players count as not goaled with rank 0, so they can never make either side win.
		bool isOpponent1Goaled = arenaData.existOpponent1 ? arenaData.opponent1.isGoaled : false;
		bool isOpponent2Goaled = arenaData.existOpponent2 ? arenaData.opponent2.isGoaled : false;

		int partnerRank = arenaData.existPartner ? arenaData.partner.rank : 0;
		int opponent1Rank = arenaData.existOpponent1 ? arenaData.opponent1.rank : 0;
		int opponent2Rank = arenaData.existOpponent2 ? arenaData.opponent2.rank : 0;

		// A side wins only through a goaled rank-1 member. If nobody on either side qualifies,
		// both flags stay false and both sides are shown dark.
		bool isWin = (arenaData.player.isGoaled && arenaResultData.myRank == 1) || (isPartnerGoaled && partnerRank == 1);
		bool isOpponentWin = (isOpponent1Goaled && opponent1Rank == 1) || (isOpponent2Goaled && opponent2Rank == 1);

		this.winLoseLogo.sprite = isWin ? this.winSprite : this.loseSprite;

		// レース支配率処理
		yield return ShowRacePossession();

		if(isWin) {
			SoundPlayer.PlaySe(SoundConstants.SE_RESULT_SUCCESS, false);
			SoundPlayer.PlaySe(SoundConstants.SE_RESULT_CHEER01, false);
		}else{
			SoundPlayer.PlaySe(SoundConstants.SE_RESULT_FAILED, false);
			SoundPlayer.PlaySe(SoundConstants.SE_RESULT_CHEER02, false);
		}

		// The one-two banner requires both the result flag and a win for the player's own side.
		this.oneTwoFinish.SetActive(arenaResultData.isOneTwoFinish && isWin);

		// 勝ち負け状態の場合にスケルトンアニメーション追加
		if (isWin || isOpponentWin)
		{
			judgeSkeleton.AnimationState.SetAnimation(1, "clap", true);
		}

		if (isWin)
		{
			confettiAnimation.gameObject.SetActive(true);
			StartCoroutine(this.StartFinishAnimation());
		}
		else if (isOpponentWin)
		{
			// 敵の勝ち負け状態の場合、審判ロボット、紙吹雪アニメーションを反転させる。
			judgeSkeleton.transform.SetLocalScaleX(-1);
			confettiAnimation.gameObject.SetActive(true);
			confettiAnimation.transform.SetLocalScaleX(-1);
			StartCoroutine(this.StartFinishAnimation());
		}

		// The winning side is lit and the other darkened; when neither side won, both are dark.
		this.leftDark.SetActive(!isWin);
		this.rightDark.SetActive(!isOpponentWin);
		this.leftLight.SetActive(isWin);
		this.rightLight.SetActive(isOpponentWin);

		foreach (MatchingWaitCharacter character in this.characterInfos)
		{
			character.gameObject.SetActive(true);
		}

		// Tracks are cleared before the looping "win" or "fatigue" animation; the counter
		// increments these calls cause are not waited on.
		StartCoroutine(this.SetSkeletonAnimation(characterSkeletons[0], isWin ? "win" : "fatigue", true, true));
		StartCoroutine(this.SetSkeletonAnimation(characterSkeletons[1], isWin ? "win" : "fatigue", true, true));
		StartCoroutine(this.SetSkeletonAnimation(characterSkeletons[2], isOpponentWin ? "win" : "fatigue", true, true));
		StartCoroutine(this.SetSkeletonAnimation(characterSkeletons[3], isOpponentWin ? "win" : "fatigue", true, true));

		this.touchScreen.SetActive(true);
		this.touchArea.SetActive(true);

		// プレイヤー番号が2または4の場合はyouIconの位置を入れ替える。
		if (myPlayerNum == 2 || myPlayerNum == 4)
		{
			var youPosition = this.youIcon.transform.localPosition;
			this.youIcon.transform.localPosition = this.partnerIcon.transform.localPosition;
			// This matches the players array below, which puts the partner in slot 0 and the
			// player in slot 1 for even numbers.
			this.partnerIcon.transform.localPosition = youPosition;
		}

		this.youIcon.SetActive(true);
		this.partnerIcon.SetActive(true);

		// プレイヤー結果データを整形
		Player emptyPlayer = new Player();
		emptyPlayer.id = -1;
		Player[] players;
		if (myPlayerNum % 2 == 1)
		{
			players = new Player[]{
				arenaData.player,
				arenaData.existPartner ? arenaData.partner : emptyPlayer,
				arenaData.existOpponent1 ? arenaData.opponent1 : emptyPlayer,
				arenaData.existOpponent2 ? arenaData.opponent2 : emptyPlayer
			};
		}
		else
		{
			players = new Player[]{
				arenaData.existPartner ? arenaData.partner : emptyPlayer,
				arenaData.player,
				arenaData.existOpponent1 ? arenaData.opponent1 : emptyPlayer,
				arenaData.existOpponent2 ? arenaData.opponent2 : emptyPlayer
			};
		}


		// プレイヤー情報表示
		for (int i = 0; i < players.Length; i++)
		{
			// 欠損しているプレイヤーデータは読まない
			if (players[i].id == -1)
			{
				// Empty slots have their info panel removed instead of filled.
				characterInfos[i].Delete();
			}
			else
			{
				Hashtable propaties = null;
				// Finds the custom property table whose playerNum equals this player's id. Null
				// tables and tables without the key are skipped; if nothing matches, the slot is
				// left as reset in LoadAssets.
				foreach (var temp in this.arenaData.customPropaties)
				{
					if (temp == null || !temp.ContainsKey("playerNum"))
					{
						continue;
					}
					if ((int)temp["playerNum"] == players[i].id)
					{
						propaties = temp;
						break;
					}
				}

				if (propaties == null)
				{
					continue;
				}

				// Player numbers 1-2 colour slots 0-1 red, and numbers 3-4 colour slots 2-3 red.
				// For example, myPlayerNum 3 makes slot 2 red and slot 0 blue.
				bool isRed = myPlayerNum <= 2 && i <= 1 || myPlayerNum >= 3 && i >= 2;
				SetCharacterInfo(i, players[i], propaties, false, isRed);
				// A non-empty rental id fills the next slot as a rental from the same property
				// table, and the loop skips that slot.
				if (propaties.ContainsKey(MatchingLobby.PLAYER_KEY_RENTAL_ID) && !string.IsNullOrEmpty((string)propaties[MatchingLobby.PLAYER_KEY_RENTAL_ID]))
				{
					SetCharacterInfo(i + 1, players[i + 1], propaties, true, isRed);
					i++;
				}

			}
		}
	}

	/// <summary>
	/// 名前、階級、トロフィー、背景を設定
	/// </summary>
	void SetCharacterInfo(int i, Player player, Hashtable propaties, bool isRental, bool isRed)
	{
		// Rental entries read name and rank from the rental keys of the same table; all other
		// entries use "name" and "rank".
		string name = (string)propaties[(isRental ? MatchingLobby.PLAYER_KEY_RENTAL_NAME : "name")];
		int rank = (int)propaties[(isRental ? MatchingLobby.PLAYER_KEY_RENTAL_RANK : "rank")];
		string trophy = "?";
        int arenaPoint = 0;

		if (player == arenaData.player)
		{
            arenaPoint = ArenaResultData.GetInstance().trophy;
			// Only the local player shows a signed trophy change: 12 gives "+12", 0 gives "+0" and
			// -5 gives "-5". Everyone else shows "?", and the negative flag passed to SetPlayer is
			// true only for a loss.
			trophy = arenaPoint >= 0 ? "+" + arenaPoint : "" + arenaPoint;
		}
		else
		{
			// Panels for other players get the gray number background and white text.
			playerNumBgImages[i].color = grayBgColor;
			playerNumTexts[i].color = Color.white;
		}

		characterInfos[i].Setup(false, false);
		characterInfos[i].SetPlayer(name, rank, trophy, null, (arenaPoint < 0));
		characterInfos[i].gameObject.SetActive(true);

		if (isRed)
		{
			characterInfos[i].SetBgRed();
		}
		else
		{
			characterInfos[i].SetBgBlue();
		}

		characterRanks[i].sprite = characterRankSprites[player.rank];
		characterRanks[i].SetNativeSize();
		characterRanks[i].gameObject.SetActive(true);

		// プレイヤー番号による逆順の処理
		int index = i;
		// Uses the same rotate-by-two mapping as AnimationCharacter, so each number sprite matches
		// the character shown in that slot.
		if (arenaData.isReversePlayerNum)
		{
			index = (i + 2) % 4;
		}
		playerNumImages[i].sprite = playerNumSprites[index];

	}


	/// <summary>
	/// Scores goaled players into possessionPoint and queues one mark per award. It plays the start
	/// animation and waits for the Animator to reach the stop state, either through its own
	/// transitions or a tap. It then runs the marks alongside the awaited gauge animation, plays
	/// the end animation and waits until neither end nor stop is current.
	/// </summary>
	IEnumerator ShowRacePossession()
	{
		// プレイヤー番号が 3 以上の場合（敵陣から開始する場合）逆順支配率を設定する
		bool isReverse = (arenaData.player.id >= 3);

		// ゴールしたプレイヤーだけ、順位順にリストに追加
		var players = new List<Player>();
		// Only goaled players are scored; after the rank sort, list position i is the finishing
		// order among them.
		if (arenaData.player.isGoaled) { players.Add(arenaData.player); }
		if (arenaData.existPartner && arenaData.partner.isGoaled) { players.Add(arenaData.partner); }
		if (arenaData.existOpponent1 && arenaData.opponent1.isGoaled) { players.Add(arenaData.opponent1); }
		if (arenaData.existOpponent2 && arenaData.opponent2.isGoaled) { players.Add(arenaData.opponent2); }

		players = players.OrderBy(p => p.rank).ToList();

		var playMarkAnimators = new List<Animator>();
		var playMarkAnimNames = new List<string>();

		if (players.Count > 0)
		{
			// 順位ポイント計算
			var rankPoints = new float[4] {
                SettingMaster.Get<float>("ARENA_POSSESSION_RANK_1"),
                SettingMaster.Get<float>("ARENA_POSSESSION_RANK_2"),
                SettingMaster.Get<float>("ARENA_POSSESSION_RANK_3"),
                SettingMaster.Get<float>("ARENA_POSSESSION_RANK_4")
            };

			// 勝利ポイント
			float step1Win = SettingMaster.Get<float>("ARENA_POSSESSION_WIN");

			for (int i = 0; i < players.Count; i++)
			{
				// Points go by position in this list, not by the rank value. For example, if only
				// players 2 and 4 goaled with ranks 2 and 3, they receive RANK_1 and RANK_2
				// points.
				this.possessionPoint[players[i].id - 1] = rankPoints[i]; // 順位ポイント
				playMarkAnimators.Add(this.possessionMarkAnimatorList[i]);
				// A mark uses the left animation for ids 1-2 normally, and for ids 3-4 when
				// reversed.
				playMarkAnimNames.Add((players[i].id <= 2 && !isReverse || players[i].id >= 3 && isReverse) ? possessionMarkLeftAnimName : possessionMarkRightAnimName);
			}

			// ゴールしていないプレイヤーの順位ポイントは上位のプレイヤーに加算する
			if (players.Count == 3)
			{
				this.possessionPoint[players[0].id - 1] += rankPoints[3];
			}
			else if (players.Count == 2)
			{
				this.possessionPoint[players[0].id - 1] += rankPoints[2];
				this.possessionPoint[players[1].id - 1] += rankPoints[3];
			}
			else if (players.Count == 1)
			{
				this.possessionPoint[players[0].id - 1] += rankPoints[1];
				this.possessionPoint[players[0].id - 1] += rankPoints[2];
				this.possessionPoint[players[0].id - 1] += rankPoints[3];
			}

            Debug.Log("■レース支配率計算");
            Debug.Log("順位ポイント");
            for (int i=0; i < possessionPoint.Length; i++)
            {
                Debug.Log("プレイヤー" + (i+1) + "：" + possessionPoint[i]);
            }

			// 1位と同じチームのプレイヤーを探す
			bool isOneTwoFinish = players.Exists(p => (players[0].id + p.id == 3 || players[0].id + p.id == 7));
			var rankTwoPlayer = players.FirstOrDefault(p => (players[0].id + p.id == 3 || players[0].id + p.id == 7));

			// 1-2フィニッシュの場合は加算する
			if (isOneTwoFinish)
			{
				// If the teammate goaled, both get the win bonus; otherwise the winner alone gets
				// it twice.
				this.possessionPoint[players[0].id - 1] += step1Win;
				this.possessionPoint[rankTwoPlayer.id - 1] += step1Win;
			}
			else
			{
				// 1-2フィニッシュではなくても、2倍する
				this.possessionPoint[players[0].id - 1] += step1Win * 2;
			}

            Debug.Log("勝利ポイント");
            for (int i = 0; i < possessionPoint.Length; i++)
            {
                Debug.Log("プレイヤー" + (i + 1) + "：" + possessionPoint[i]);
            }

			// 1-2フィニッシュの場合
			if (isOneTwoFinish && rankTwoPlayer.rank == 2)
			{
				// 3人以上ゴールしている場合は相手チームのポイントを移す
				if (players.Count >= 3) {
					var step1Finish1 = SettingMaster.Get<float>("ARENA_POSSESSION_1_2_FINISH_1");
					var step1Finish2 = SettingMaster.Get<float>("ARENA_POSSESSION_1_2_FINISH_2");
					this.possessionPoint[players[0].id - 1] += step1Finish1;
					this.possessionPoint[rankTwoPlayer.id - 1] += step1Finish2;
					if (players.Count == 4) {
						this.possessionPoint[players[2].id - 1] -= step1Finish1;
						this.possessionPoint[players[3].id - 1] -= step1Finish2;
					}else if (players.Count == 3) {
						this.possessionPoint[players[2].id - 1] -= step1Finish1 + step1Finish2;
					}
				}
				playMarkAnimators.Add(this.possessionMarkAnimatorList[4]);
				playMarkAnimNames.Add((rankTwoPlayer.id <= 2 && !isReverse || rankTwoPlayer.id >= 3 && isReverse) ? possessionMarkLeftAnimName : possessionMarkRightAnimName);
			}

            Debug.Log("1-2フィニッシュ");
            for (int i = 0; i < possessionPoint.Length; i++)
            {
                Debug.Log("プレイヤー" + (i + 1) + "：" + possessionPoint[i]);
            }

			// 1-2フィニッシュ阻止
			if (players.Count >= 2)
			{
				// Example: players 1, 3, 2, 4 finishing in that order. Teammate 2 is rank 3, so
				// player 3 gains BLOCK and player 2 loses it. Without any goaled teammate, the
				// winner loses BLOCK instead. Mark slot 5 is queued.
				if (!isOneTwoFinish || rankTwoPlayer.rank > 2)
				{
					var finish = SettingMaster.Get<float>("ARENA_POSSESSION_1_2_FINISH_BLOCK");
					this.possessionPoint[players[1].id - 1] += finish;
					if (isOneTwoFinish)
					{
						this.possessionPoint[rankTwoPlayer.id - 1] -= finish;
					}
					else
					{
						this.possessionPoint[players[0].id - 1] -= finish;
					}
					playMarkAnimators.Add(this.possessionMarkAnimatorList[5]);
					playMarkAnimNames.Add((players[1].id <= 2 && !isReverse || players[1].id >= 3 && isReverse) ? possessionMarkLeftAnimName : possessionMarkRightAnimName);
				}
			}

            Debug.Log("1-2フィニッシュ阻止");
            for (int i = 0; i < possessionPoint.Length; i++)
            {
                Debug.Log("プレイヤー" + (i + 1) + "：" + possessionPoint[i]);
            }
		}

		possessionAnimator.gameObject.SetActive(true);
		// During this phase, a tap jumps the Animator to the stop state and sets isSkip so the
		// gauge phase also finishes immediately.
		possessionAnimator.Play(possessionStartAnimName);

		skipAction = () =>
		{
			possessionAnimator.Play(possessionStopAnimName);
			isSkip = true;
		};

		// possessionStopAnimNameの再生が始まるまで待つ
		while (!possessionAnimator.GetCurrentAnimatorStateInfo(0).IsName(possessionStopAnimName))
		{
			yield return null;
		}

		skipAction = null;

		// With five marks and a 0.32 interval, the duration is 4 × 0.32 + 0.717 = 1.997 s. No
		// marks counts as one, which gives 0.717 s.
		int markCount = playMarkAnimators.Count;
		if (markCount == 0)
		{
			markCount = 1;
		}
		possessionAnimationTime = markIntervalTime * (markCount - 1) + MARK_ANIMATION_TIME;
		// The marks run unawaited alongside the gauge; skipping the gauge deactivates their
		// objects.
		StartCoroutine(PlayPossessionMarkAnimation(playMarkAnimators, playMarkAnimNames));

		// If nobody goaled, the gauge hides the center line from the start.
		yield return PlayPossessionGaugeAnimation(players.Count == 0, playMarkAnimators, isReverse);

		SoundPlayer.PlaySe(SoundConstants.SE_RACE_LAST_SPURT, false);		//支配率停止演出
		possessionAnimator.Play(possessionEndAnimName);

		// Plays sound effect 11 after 0.96 s, concurrently with the end animation.
		StartCoroutine(PlaySeRoutine(11, 0.96f));

		while (possessionAnimator.GetCurrentAnimatorStateInfo(0).IsName(possessionEndAnimName) || possessionAnimator.GetCurrentAnimatorStateInfo(0).IsName(possessionStopAnimName))
		{
			yield return null;
		}

		skipAction = null;
	}

	/// <summary>
	/// The first mark plays immediately and the rest at markIntervalTime spacing, each with sound
	/// effect 3 after MARK_SE_TIME. Marks whose objects the gauge skip has deactivated are not
	/// played.
	/// </summary>
	IEnumerator PlayPossessionMarkAnimation(List<Animator> playMarkAnimators, List<string> playMarkAnimNames)
	{
		if (playMarkAnimators.Count == 0)
		{
			yield break;
		}

		// 最初の支配率ガジェット演出を再生する
		playMarkAnimators[0].Play(playMarkAnimNames[0]);
		StartCoroutine(PlaySeRoutine(3, MARK_SE_TIME));

		for (int i = 1; i < playMarkAnimators.Count; i++)
		{
			yield return new WaitForSeconds(this.markIntervalTime);

			if (playMarkAnimators[i].gameObject.GetActive())
			{
				playMarkAnimators[i].Play(playMarkAnimNames[i]);
				StartCoroutine(PlaySeRoutine(3, MARK_SE_TIME));
			}
		}
	}

	IEnumerator PlaySeRoutine(int id, float wait)
	{
		yield return new WaitForSeconds(wait);
		SoundPlayer.PlaySe(id, false);
	}

	IEnumerator PlayPossessionGaugeAnimation(bool isAllTimeup, List<Animator> playMarkAnimators, bool isReverse)
	{
		float startTime = Time.time;
		// Gauge i shows player playerIds[i] + 1; when reversed, gauges 0 and 1 show players 3 and
		// 4.
		int[] playerIds = (!isReverse) ? new int[4] { 0, 1, 2, 3 } : new int[4] { 2, 3, 0, 1 };
		float[] defaultGaugeX = new float[4] {
			this.possessionGaugeList[0].rectTransform.anchoredPosition.x,
			this.possessionGaugeList[1].rectTransform.anchoredPosition.x,
			this.possessionGaugeList[2].rectTransform.anchoredPosition.x,
			this.possessionGaugeList[3].rectTransform.anchoredPosition.x
		};
		float[] defaultGaugeWidth = new float[4] {
			this.possessionGaugeList[0].rectTransform.sizeDelta.x,
			this.possessionGaugeList[1].rectTransform.sizeDelta.x,
			this.possessionGaugeList[2].rectTransform.sizeDelta.x,
			this.possessionGaugeList[3].rectTransform.sizeDelta.x
		};
		// Final width scales by points / 25: 25 points keeps the design width, 50 doubles it and 0
		// collapses it.
		float[] lastGaugeWidth = new float[4] {
			defaultGaugeWidth[0] * (this.possessionPoint[playerIds[0]] / 25),
			defaultGaugeWidth[1] * (this.possessionPoint[playerIds[1]] / 25),
			defaultGaugeWidth[2] * (this.possessionPoint[playerIds[2]] / 25),
			defaultGaugeWidth[3] * (this.possessionPoint[playerIds[3]] / 25)
		};
		// The outer gauges end flush with x = -600 and x = 600. For example, a final left width of
		// 300 centers gauge 0 at -450.
		float leftEdgeGaugeLastX = -600 + lastGaugeWidth[0] / 2;
		float rightEdgeGaugeLastX = 600 - lastGaugeWidth[3] / 2;
		// Side totals are the targets for the two counters, which start at 50.
		float leftLastPoint = possessionPoint[playerIds[0]] + possessionPoint[playerIds[1]];
		float rightLastPoint = possessionPoint[playerIds[2]] + possessionPoint[playerIds[3]];

        // 自分のプレイヤー番号テキストを最前面に表示する
        var index = 10;
        // Other players' labels take sibling indexes 10, 9 and 8 in list order, and the local
        // player's label takes 11 so it draws on top.
        for(int i = 0; i < possessionPlayerNumList.Count; i++) {
            if (i == arenaData.player.id - 1) continue;
            possessionPlayerNumList[i].transform.SetSiblingIndex(index);
            index--;
        }
        possessionPlayerNumList[arenaData.player.id - 1].transform.SetSiblingIndex(11);

		if (isAllTimeup)
		{
			possessionCenterLine.gameObject.SetActive(false);
		}

		// アニメーション中のSE。スキップしたら止める
		var drumSe = SoundPlayer.PlaySe(SoundConstants.SE_RESULT_DRUM, false);

		// The gauge-phase skip stops the drum, zeroes startTime so the elapsed time exceeds the
		// duration, and hides every mark.
		skipAction = () =>
		{
			drumSe.Stop();
			startTime = 0;
			for (int i = 0; i < playMarkAnimators.Count; i++)
			{
				playMarkAnimators[i].gameObject.SetActive(false);
			}
		};

		// Positions update after the yield and the time is clamped, so the final iteration always
		// draws the exact end values, including after a skip.
		while ((Time.time - startTime) < possessionAnimationTime)
		{
			// スキップ処理
			if (isSkip)
			{
				skipAction();
				isSkip = false;
			}

			yield return null;

			float time = Time.time - startTime;

			// スキップ時に動いてしまうので値を収める
			if (time > possessionAnimationTime)
			{
				time = possessionAnimationTime;
			}

			for (int i = 0; i < this.possessionGaugeList.Count; i++)
			{
				SetGaugeAnchoredPositionWidth(possessionGaugeList[i], defaultGaugeWidth[i], lastGaugeWidth[i], time);
			}

			// 両端のゲージを画面端に揃え、内側のゲージをその隣に並べる
			SetGaugeAnchoredPositionX(possessionGaugeList[0], defaultGaugeX[0], leftEdgeGaugeLastX, time);
			// Inner gauges sit beside the outer ones: gauge 1 is offset by half of each left
			// width, and gauge 2 by half of each right width.
			SetGaugeAnchoredPositionX(possessionGaugeList[1], defaultGaugeX[1], leftEdgeGaugeLastX + (lastGaugeWidth[0] / 2) + (lastGaugeWidth[1] / 2), time);
			SetGaugeAnchoredPositionX(possessionGaugeList[2], defaultGaugeX[2], rightEdgeGaugeLastX - ((lastGaugeWidth[2] / 2) + (lastGaugeWidth[3] / 2)), time);
			SetGaugeAnchoredPositionX(possessionGaugeList[3], defaultGaugeX[3], rightEdgeGaugeLastX, time);

			// Each number label follows the x of the gauge mapped through playerIds, and keeps its
			// own y.
			for (int i = 0; i < possessionPlayerNumList.Count; i++)
			{
				possessionPlayerNumList[i].rectTransform.anchoredPosition =
					new Vector2(possessionGaugeList[playerIds[i]].rectTransform.anchoredPosition.x, possessionPlayerNumList[i].rectTransform.anchoredPosition.y);
			}
			// The center line ends at the boundary between the two sides, the red line between
			// gauges 0 and 1, and the blue line between gauges 2 and 3.
			SetGaugeAnchoredPositionX(possessionCenterLine, 0, -600 + (lastGaugeWidth[0] + lastGaugeWidth[1]), time);
			SetGaugeAnchoredPositionX(possessionRedLine, -300, -600 + lastGaugeWidth[0], time);
			SetGaugeAnchoredPositionX(possessionBlueLine, 300, 600 - lastGaugeWidth[3], time);
			// With leftLastPoint 62, halfway through the animation shows 50 + 12 × 0.5 = 56.
			SetNumber((int)(50 + (leftLastPoint - 50) * (time / possessionAnimationTime)), redNumberImages);
			SetNumber((int)(50 + (rightLastPoint - 50) * (time / possessionAnimationTime)), blueNumberImages);
		}

		skipAction = null;

		// 支配率が0のゲージがある場合はレッド、ブルーラインは表示しない。
		if (possessionPoint[playerIds[0]] == 0 || possessionPoint[playerIds[1]] == 0)
		{
			possessionRedLine.gameObject.SetActive(false);
		}

		if (possessionPoint[playerIds[2]] == 0 || possessionPoint[playerIds[3]] == 0)
		{
			possessionBlueLine.gameObject.SetActive(false);
		}

		if (possessionPoint[playerIds[0]] + possessionPoint[playerIds[1]] == 0
		|| possessionPoint[playerIds[2]] + possessionPoint[playerIds[3]] == 0)
		{
			possessionCenterLine.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Linear interpolation: time 0 gives defaultX, and time equal to possessionAnimationTime gives
	/// lastX.
	/// </summary>
	private void SetGaugeAnchoredPositionX(Image image, float defaultX, float lastX, float time)
	{
		float diff = lastX - defaultX;
		image.rectTransform.anchoredPosition = new Vector2(defaultX + (diff * (time / possessionAnimationTime)), image.rectTransform.anchoredPosition.y);
	}

	/// <summary>
	/// Same interpolation applied to the width, with height kept.
	/// </summary>
	private void SetGaugeAnchoredPositionWidth(Image image, float defaultWidth, float lastWidth, float time)
	{
		float diff = lastWidth - defaultWidth;
		image.rectTransform.sizeDelta = new Vector2(defaultWidth + (diff * (time / possessionAnimationTime)), image.rectTransform.sizeDelta.y);
	}

	private void SetNumber(int value, Image[] images)
	{
		// 56 shows "5" and "6" with the hundreds digit hidden; 100 shows all three digits. Digits
		// are taken modulo 10, so 1234 would show "2", "3", "4".
		images[1].gameObject.SetActive((value > 9));
		images[2].gameObject.SetActive((value > 99));

		images[2].sprite = numberSprites[(value / 10 / 10) % 10];
		images[1].sprite = numberSprites[(value / 10) % 10];
		images[0].sprite = numberSprites[value % 10];
	}

	IEnumerator MoveAnimation(Animator animator, string animationName, bool jump = false)
	{
		// Restarts the state at time 0. The one-frame yield lets the state info report the new
		// clip before normalizedTime is polled up to 1.
		animator.Play(animationName, 0, 0);
		yield return null; // コレを書かないとおかしくなる

		while (true)
		{
			AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
			if (jump && info.normalizedTime >= 0.6f)
			{
				this.characterCanvas.planeDistance = 30f;
			}
			if (info.normalizedTime >= 1)
			{
				break;
			}
			yield return null;
		}

		this.moveEndCount++;
	}

	public IEnumerator SetSkeletonAnimation(SkeletonGraphic skeleton, string animationName, bool isLoop, bool isClearTracks)
	{
		// The clip is set on track 1, then the loop waits until its mix time has reached its mix
		// duration before counting completion.
		if (isClearTracks)
		{
			skeleton.AnimationState.ClearTracks();
		}
		skeleton.AnimationState.SetAnimation(1, animationName, isLoop);
		while (true)
		{
			var trackEntry = skeleton.AnimationState.GetCurrent(1);
			if (trackEntry.mixDuration <= trackEntry.mixTime)
			{
				break;
			}
			yield return null;
		}
		this.moveEndCount++;
	}

	private IEnumerator StartFinishAnimation()
	{
		// Waits one frame plus the start clip's duration, then swaps track 1 to the looping clip.
		float duration = confettiAnimation.AnimationState.Data.SkeletonData.FindAnimation("ui_finish_confetti_start").Duration;
		confettiAnimation.AnimationState.ClearTracks();
		confettiAnimation.AnimationState.SetAnimation(1, "ui_finish_confetti_start", false);
		yield return null;
		yield return new WaitForSeconds(duration);
		// 紙吹雪をまく演出が終わったらループアニメーション開始
		confettiAnimation.AnimationState.ClearTrack(1);
		confettiAnimation.AnimationState.SetAnimation(1, "ui_finish_confetti_roop", true);
	}

	GameObject GetUiCharacterPrefab(int id)
	{
		return this.loader.GetUiCharacter<GameObject>(id);
	}

	public void OnClickTouchScreen()
	{
		const bool CHECK_FOLLOWER = true;

		// Does nothing until both lists exist and the candidate result is known. If candidates
		// exist, it restores the panel from its near-zero scale and disables followerFill;
		// otherwise it goes to NextScene.
		if (mFriendListManagerInstance != null && mFriendListManagerInstanceFollower != null)
		{
			if (mFriendListManagerInstance.isExistMultiMember != null)
			{
				if (mFriendListManagerInstance.isExistMultiMember == CHECK_FOLLOWER)
				{
					followerFill.gameObject.SetActive(false);
					// フォロー候補がいる場合はフォロー候補Panelを表示する
					followerFill.raycastTarget = false;
					recommendSearch.transform.SetLocalScale(1f, 1f);

				}
				else
				{
					StartCoroutine(NextScene());
				}
			}
		}
	}

    /// <summary>
    /// Activates the candidate panel but scales it to 0.001 so it stays invisible until
    /// OnClickTouchScreen restores it. It then builds the unsorted follower list and the
    /// recommendation list.
    /// </summary>
    private void ConnectFollow () {

		// 候補一覧を開く
        this.recommendSearch.SetActive(true);

		// フォロー候補Panel非表示
		this.recommendSearch.transform.SetLocalScale(0.001f, 0.001f);

		// フォロー数表示を初期化
        this.followerMaxNumText.text = "";
        this.followerNumTitleText.text = "フォロー数:";

        // フォロー中一覧を作成
		this.mFriendListManagerInstanceFollower = Utility.CreateGameObject(this.mFriendListManager.gameObject, this.dummyFollowerTransform).GetComponent<FriendListManager>();
		{
			FRIEND_MANAGER_PARAM param = new FRIEND_MANAGER_PARAM();
			// ソート指定
			param.sortMode = FriendListManager.SortMode.FOLLOW_SORT_MODE_NONE;

			// フォロー中のメンバーのリストを作成
			this.mFriendListManagerInstanceFollower.setUpFollower(ref param);
		}

		// 自分へレスポンスされた非フォロー中のメンバー一覧を取得する
		ArenaResultData arenaResultData = ArenaResultData.GetInstance();

		// ビューに表示するデータセットを作成
		List<string> markupRIDs = new List<string>();

		// 非フォロー中のメンバーのリストを作成
		for (int index = arenaResultData.notFollowMembers.Count - 1; index >= 0; index--)
		{
			// メンバーの情報を取得
			ArenaFinishResponse.NotFollorMemberData member = arenaResultData.notFollowMembers[index];

			// ユーザーRID取得
			string userRID = member.profile.rid;

			if (userRID != UserData.GetPlayerData().rid)
            {
                markupRIDs.Add(userRID);
            }
		}

		// 大型リストサイズ
		Vector2 sizeDelta = this.recommendScrollViewSize.GetComponent<RectTransform>().sizeDelta;

		// 大型リストオブジェクト作成
        this.mFriendListManagerInstance = Utility.CreateGameObject(this.mFriendListManager.gameObject, this.recommendScrollViewSize.transform).GetComponent<FriendListManager>();

		// フォロー解除確認・エラーダイアログを準備する
		this.FollowCancellDialogInstance = Utility.CreateGameObject(this.FollowCancellDialogData.gameObject, this.FollowerDialogTransform).GetComponent<FollowCancellDialog>();
		// Both dialogs are cloned and hidden here, so the list can show them on demand.
		this.FollowCancellDialogInstance.gameObject.SetActive(false);

		this.FollowErrorDialogInstance = Utility.CreateGameObject(this.FollowErrorDialogData.gameObject, this.FollowerDialogTransform).GetComponent<FollowErrorDialog>();
		this.FollowErrorDialogInstance.gameObject.SetActive(false);

		{
			FRIEND_MANAGER_PARAM param = new FRIEND_MANAGER_PARAM();
			// 表示サイズ
			param.sizeDelta = sizeDelta;

			// ソート指定
			param.sortMode = FriendListManager.SortMode.FOLLOW_SORT_MODE_FOLLOW_TIME;

			// フォローを外す確認
			param.FollowCancellDialogInstance = this.FollowCancellDialogInstance;
			param.FollowErrorDialogInstance = this.FollowErrorDialogInstance;

			// 表示のみ初期化
			this.mFriendListManagerInstance.Init(this);

			// マルチメンバー一覧の作成依頼（ページ作成生成含んでる）
			this.mFriendListManagerInstance.setArrow(this.arrows[0], this.arrows[1]);
			this.mFriendListManagerInstance.setUpMultiMember(ref param, markupRIDs);
		}
    }

	/// <summary>
	/// Each frame: refreshes the follow counts, starts AnimationCharacter once everything is ready,
	/// and routes taps to skipAction.
	/// </summary>
	void Update () {

		// フォロー数表示を更新
		if (this.mFriendListManagerInstanceFollower != null)
		{
			this.followerMaxNumText.text = "" + UserData.GetPlayerData().maxFollow;
			this.followerNumText.text = "" + UserData.GetPlayerData().numFollow;
		}

		// フォロー候補リストのコンポーネントが作成されているなら
		if (this.mFriendListManagerInstance != null)
		{
			// マルチメンバーリストの取得が終わったらキャラクターアニメーションを開始する
			if (this.mFriendListManagerInstance.isExistMultiMember != null
				&& this.startAnimation == false
				&& this.endLoadAssets)
			{
				StartCoroutine(this.AnimationCharacter());
				this.startAnimation = true;
			}
		}

		// スキップ
		if ( Input.touchCount > 0 )
		{
			if (Input.GetTouch(0).phase == TouchPhase.Ended && skipAction != null) {
                skipAction();
            }
		}
		else
		{
			if ( Input.GetMouseButtonUp(0) && skipAction != null ) {
                skipAction();
            }
		}



	}

	public void OnClickCloseButton()
	{
		StartCoroutine(NextScene());
	}

	/// <summary>
	/// Reloads the unit list. On success it stores the list and changes to the Arena scene; on
	/// failure it records a generic exception if none is pending. HandlingException runs in both
	/// cases.
	/// </summary>
	IEnumerator NextScene()
	{
		// ユニットリストを更新する
		UnitListConnection con = new UnitListConnection();
		con.Connect(true);
		while (!con.isDone)
		{
			yield return null;
		}
		if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
		{
			UnitListResponse result = con.GetResponse();

			// ユーザーデータにユニットリストを設定
			UserData.GetPlayerData().SetUnitResponse(result);

			ChangeScene("Arena");
		}
		else
		{
			if (BaseSystem.GetException() == null)
			{
				BaseSystem.SetException(new Exception());
			}
		}

		HandlingException();
	}

    public override void Dispose()
    {
		base.Dispose();

		// After the base dispose, a Photon client past PeerCreated has its local custom properties
		// cleared and is disconnected.
		if (PhotonNetwork.connectionStateDetailed != ClientState.PeerCreated)
		{
			PhotonNetwork.player.CustomProperties.Clear();
			PhotonNetwork.Disconnect();
		}
    }
	}
}
