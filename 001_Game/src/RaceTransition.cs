/*
 * Shows a race intro panel during a scene transition. InactiveEffect runs two CommonScene fades,
 * fills the panel from the current race data through Setup, shows it and records the time.
 * ActiveEffect keeps the panel up until WAIT_TIME seconds have passed since then, and FadeOut then
 * fades it away. Setup chooses one of three layouts: a single race, a friend battle of either
 * kind, or an arena match. The arena layout reads player slots and names from Photon player and
 * room custom properties.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Game.Core.Data;

public class RaceTransition : AbstractTransition
{
	/// <summary>
	/// Minimum seconds the panel stays visible, counted from the end of InactiveEffect.
	/// </summary>
	private static readonly float WAIT_TIME = 3f;

	[SerializeField]
	private GameObject singleRaceObjects;

	[SerializeField]
	private GameObject arenaRaceObjects;

	[SerializeField]
	private GameObject friendBattleRaceObjects;

	/// <summary>
	/// Active only for arena and friend battles.
	/// </summary>
	[SerializeField]
	private GameObject multiRaceTimer;

	[SerializeField]
	private CanvasGroup panel;

	[SerializeField]
	private Text areaText;

	[SerializeField]
	private Text stageText;

	[SerializeField]
	private Text singleLimitText;

	[SerializeField]
	private Text singleConditionText;

	// アリーナ挑戦前に表示するパネル

	[SerializeField]
	private Text arenaLimitText;

	[SerializeField]
	private Text arenaConditionText;

	[SerializeField]
	private Image arenaImage;

	[SerializeField]
	private Image arenaIconImage;

	[SerializeField]
	private Text arenaRank;

	[SerializeField]
	private Text arenaName;

	/// <summary>
	/// Slots are indexed by the rotated position arrayNum that Setup computes, not by player
	/// number.
	/// </summary>
	[SerializeField]
	private List<Arena.MatchingWaitCharacter> arenaPlayerInfos;

	[SerializeField]
	private List<Image> playerNumImages = new List<Image>(4);

	[SerializeField]
	private List<Sprite> playerNumSprites = new List<Sprite>(4);

	/// <summary>
	/// Index 0 is shown for an odd local player number and index 1 for an even one; partnerTags
	/// take the opposite pattern.
	/// </summary>
	[SerializeField]
	private GameObject[] youTags = new GameObject[2];

	[SerializeField]
	private GameObject[] partnerTags = new GameObject[2];


	// フレンド対戦で表示するパネル

	[SerializeField]
	private Text friendLimitText;

	[SerializeField]
	private Text friendConditionText;

	[SerializeField]
	private Image friendImage;

	[SerializeField]
	private Text friendName;

	[SerializeField]
	private List<Arena.MatchingWaitCharacter> friendPlayerInfos;

	[SerializeField]
	private List<Image> friendTags = new List<Image>(4);

	[SerializeField]
	private List<Image> friendPlayerNumImages = new List<Image>(4);

    [SerializeField]
    private Text receType;

    [SerializeField]
    private Text lvCrrect;

    [SerializeField]
    private string[] RaceType;

    [SerializeField]
    private string[] LvCorrect;

    /// <summary>
    /// Written at the end of InactiveEffect and read by ActiveEffect to shorten its wait.
    /// </summary>
    private float startTime;
	private void Start()
	{
	}

	private void Update()
	{
	}

	/// <summary>
	/// The friend flags are tested before the arena case, so a race flagged as both arena and
	/// friend battle gets the friend layout.
	/// </summary>
	private void Setup()
	{
		var raceData = UserData.GetRaceData();
		var isArena = raceData.IsArena();
		var isFriendBattle = raceData.IsFriendBattle();
		var isFriendChickenBattle = raceData.IsFriendChickenBattle();
		multiRaceTimer.SetActive(isArena || isFriendBattle || isFriendChickenBattle);

        if (!isArena && !isFriendBattle && !isFriendChickenBattle)
        {
            singleRaceObjects.SetActive(true);
            arenaRaceObjects.SetActive(false);
            friendBattleRaceObjects.SetActive(false);

            areaText.text = raceData.areaName;
            areaText.color = Utility.GetColor(raceData.color);

            stageText.text = raceData.stageName;

            singleLimitText.text = raceData.limitName;
            singleConditionText.text = raceData.conditionName;

        }
        else if (isFriendBattle || isFriendChickenBattle)
        {
            var player = UserData.GetPlayerData();

            singleRaceObjects.SetActive(false);
            arenaRaceObjects.SetActive(false);
            friendBattleRaceObjects.SetActive(true);

            friendImage.sprite = FriendRaceData.GetData().thumnail;

            friendLimitText.text = raceData.limitName;
            friendConditionText.text = raceData.conditionName;

            friendName.text = FriendRaceData.GetData().courseName;
            var friendColor = new Color();
            ColorUtility.TryParseHtmlString(FriendRaceData.GetData().col, out friendColor);
            friendName.color = friendColor;

            receType.text = FriendRaceData.GetData().ruleText;
            lvCrrect.text = FriendRaceData.GetData().lvCrrectText;
            var customPropaties = FriendRaceData.GetData().customPropaties;

            // count compacts the entries: players fill slots from 0 upward in player-number order.
            // For example, with keys "1" and "3" only, slot 0 gets player 1, slot 1 gets player 3,
            // and slots 2 and 3 stay hidden.
            var count = 0;
            for (int i = 0; i < friendPlayerInfos.Count; i++)
            {
                // Slot i is hidden here before it can be filled, because count never exceeds i.
                friendPlayerInfos[i].gameObject.SetActive(false);
                var playerNum = (i + 1).ToString();
                if (!customPropaties.ContainsKey(playerNum))
                {
                    continue;
                }
                var userData = customPropaties[playerNum];
                var playerInfo = friendPlayerInfos[count];
                playerInfo.gameObject.SetActive(true);
                playerInfo.SetPlayer((string)userData["name"], (int)userData["rank"], userData["trophy"].ToString());

                // The tag marks only the entry whose userID matches the local player's id.
                if (player.id == (string)userData["userID"])
                {
                    friendTags[count].enabled = true;
                }
                else
                {
                    friendTags[count].enabled = false;
                }
                count++;
            }

            // フレンド対戦ではいないプレイヤーを検出
            for (int i = friendPlayerInfos.Count - 1; i >= 0; i--)
            {
                // Walking from the end lets a blanked slot count as shown for the check on the
                // slot before it. A run of hidden slots that lies before a shown slot is therefore
                // blanked as a whole, with its number image and tag disabled.
                if ((i + 1) < friendPlayerInfos.Count && friendPlayerInfos[i + 1].gameObject.activeSelf && !friendPlayerInfos[i].gameObject.activeSelf)
                {
                    // プレイヤーアイコンと誰かしらのタグを無効化して、プレイヤーがいないように見せる
                    friendPlayerNumImages[i].enabled = false;
                    friendTags[i].enabled = false;
                    friendPlayerInfos[i].Delete();
                    friendPlayerInfos[i].gameObject.SetActive(true);
                }
            }
        }
        else
        {
            singleRaceObjects.SetActive(false);
            arenaRaceObjects.SetActive(true);
            friendBattleRaceObjects.SetActive(false);

            // Uses the arena whose rank string equals minMemberArenaRank. First throws when no
            // arena matches, and int.Parse throws on a non-numeric id.
            var arenaInfo = ArenaData.GetArenaData(int.Parse(
                ArenaData.GetInstance().arenaList.Where(a => a.Value.rank == ArenaData.GetInstance().minMemberArenaRank.ToString()).First().Value.id));

            // アリーナ対戦中で使うためステージ毎に登録しておく
            ArenaData.GetInstance().activeArenaInfoData = arenaInfo;

            // raceData.limitTimeはfloatで入っている
            var arenaLimitTime = raceData.limitTime;
            // Fields are whole minutes, the remaining seconds, and the fractional part times ten.
            // For example, 125 seconds gives "02:05:00".
            arenaLimitText.text = string.Format("制限時間    {0:00}:{1:00}:{2:00}", Mathf.Floor(arenaLimitTime / 60), (arenaLimitTime % 60), ((arenaLimitTime - (int)arenaLimitTime) * 10));

            // アリーナを取得する
            arenaRank.text = "アリーナ" + arenaInfo.rank;
            arenaName.text = arenaInfo.name;
            arenaImage.sprite = AssetData.GetArenaKeyVisual(arenaInfo.icon_path);

            arenaIconImage.sprite = AssetData.GetArenaSymbol(arenaInfo.icon_path);
            arenaIconImage.SetNativeSize();

            // The local player's number, read as 1 to 4, picks the slot rotation and the tag
            // colours.
            int playerNum = (int)PhotonNetwork.player.CustomProperties["playerNum"];
            // Rotates the slots so that players 3 and 4 see their own pair first. For example,
            // when playerNum is 3, player 3 (i=2) lands in slot 0 and player 1 (i=0) lands in slot
            // 2.
            int startIndex = playerNum >= 3 ? 2 : 0; // 赤組先頭=0、青組先頭=2
            for (int i = 0; i < arenaPlayerInfos.Count; i++)
            {
                if (i == 0)
                {
                    // 誰かしらのタグの色表示を反転
                    youTags[0].gameObject.SetActive(playerNum % 2 == 1);
                    youTags[1].gameObject.SetActive(playerNum % 2 == 0);
                    partnerTags[0].gameObject.SetActive(playerNum % 2 == 0);
                    partnerTags[1].gameObject.SetActive(playerNum % 2 == 1);
                }

                PhotonPlayer photonPlayer = null;
                // Looks for the Photon player whose playerNum equals i+1; photonPlayer stays null
                // if there is none.
                foreach (PhotonPlayer pp in PhotonNetwork.playerList)
                {
                    if ((int)pp.CustomProperties["playerNum"] == i + 1)
                    {
                        photonPlayer = pp;
                        break;
                    }
                }

                var arrayNum = (i + startIndex) % 4;
                // A slot is blank unless there is a matching Photon player and the room also holds
                // the key "userId_" plus the player number.
                if (photonPlayer == null || !PhotonNetwork.room.CustomProperties.ContainsKey("userId_" + (i + 1)))
                {
                    // プレイヤーがいない時はブランクをだす
                    arenaPlayerInfos[arrayNum].Delete();
                }
                else
                {
                    // プレイヤーのステータス表示

                    arenaPlayerInfos[arrayNum].SetBgDefault();
                    var playerInfo = photonPlayer.CustomProperties;
                    arenaPlayerInfos[arrayNum].SetPlayer((string)playerInfo["name"], (int)playerInfo["rank"], playerInfo["trophy"].ToString());

                    // After the rotation, players 1 and 2 are always red and players 3 and 4
                    // always blue. For example, when playerNum is 3, player 1 sits in slot 2 and
                    // is red, while player 3 sits in slot 0 and is blue.
                    var isRed = ((playerNum <= 2) && arrayNum <= 1)    // 先頭4人の試合で前半プレイヤー
                                || ((playerNum >= 3) && (arrayNum >= 2));  // 先頭4人の試合で後半プレイヤー
                    if (isRed)
                    {
                        arenaPlayerInfos[arrayNum].SetBgRed();
                    }
                    else
                    {
                        arenaPlayerInfos[arrayNum].SetBgBlue();
                    }

                    // Sprites are indexed by player number minus one, not by slot.
                    playerNumImages[arrayNum].sprite = playerNumSprites[i];

                    // The rental character takes the slot after this player's slot and the next
                    // player-number sprite. The i++ makes the loop skip player number i+2, so that
                    // player's slot is not rewritten as a blank.
                    if (MatchingLobby.IsRentalPartner(photonPlayer))
                    { // レンタル中の時はそのキャラを取得して表示
                        arenaPlayerInfos[arrayNum + 1].SetPlayer((string)playerInfo[MatchingLobby.PLAYER_KEY_RENTAL_NAME],
                            (int)playerInfo[MatchingLobby.PLAYER_KEY_RENTAL_RANK], playerInfo[MatchingLobby.PLAYER_KEY_RENTAL_TROPHY].ToString());
                        if (isRed)
                        {
                            arenaPlayerInfos[arrayNum + 1].SetBgRed();
                        }
                        else
                        {
                            arenaPlayerInfos[arrayNum + 1].SetBgBlue();
                        }

                        playerNumImages[arrayNum + 1].sprite = playerNumSprites[i + 1];
                        i++;
                    }
                }
            }
        }

        if (string.IsNullOrEmpty(raceData.color))
        {
            areaText.text = string.Format("<color=\"{0}\">{1}</color>", raceData.color, areaText.text);
        }
    }

    public override IEnumerator InactiveEffect()
    {
        yield return StartCoroutine(CommonScene.Fade(Color.black, 0.0f, 1.0f, 0.1f));
        yield return StartCoroutine(CommonScene.Fade(Color.black, 1.0f, 0.0f, 0.0f));

        // Setup runs after the fades and before the panel is activated, so the panel never appears
        // with content from an earlier race.
        Setup();

        panel.alpha = 1;
        panel.gameObject.SetActive(true);

        this.startTime = Time.timeSinceLevelLoad;
    }

	public override IEnumerator ActiveEffect()
	{
		panel.gameObject.SetActive(true);

		// Waits only for the rest of WAIT_TIME. For example, if ActiveEffect starts 1.2 s after
		// startTime, it waits 1.8 s.
		yield return new WaitForSeconds(WAIT_TIME - (Time.timeSinceLevelLoad - this.startTime));
        yield return StartCoroutine(FadeOut());

        panel.gameObject.SetActive(false);
	}

	/// <summary>
	/// Lerps alpha from 1 to 0 over one second of level time, so alpha is 0.75 after 0.25 s. The
	/// loop ends once the elapsed fraction passes 1.
	/// </summary>
	public IEnumerator FadeOut()
	{
		float time = 1.0f;
		float t0 = Time.timeSinceLevelLoad;
		{
			float dt = 0f;
			while (dt <= 1f)
			{
				panel.alpha = Mathf.Lerp(1, 0, dt);
				yield return null;
				dt = (Time.timeSinceLevelLoad - t0) / time;
			}
		}
		// Sets alpha to exactly 0, because the last frame inside the loop can stop short of 0.
		panel.alpha = 0f;
	}

	public override void Reset()
	{
        if (panel != null)
			panel.gameObject.SetActive(false);
	}
}
