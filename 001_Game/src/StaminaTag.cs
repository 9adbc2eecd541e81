/*
 * Labels a player's stamina gauge with a background sprite and a number sprite chosen by player
 * id, and with a rank sprite kept in step with the player's rank. Setup must run first, because
 * Update does nothing until a player is set.
 */
using UnityEngine;

public class StaminaTag : MonoBehaviour
{
    [SerializeField]
    private StaminaGauge       staminaGauge;
    [SerializeField]
    private UnityEngine.UI.Image             bgImage;
    [SerializeField]
    private UnityEngine.UI.Image             numImage;
    [SerializeField]
    private UnityEngine.UI.Image             rankImage;

    [SerializeField]
    private Sprite[]        bgSprites       = new Sprite[4];
    [SerializeField]
    private Sprite[]        numSprites      = new Sprite[4];
    [SerializeField]
    private Sprite[]        rankSprites     = new Sprite[4];
    [SerializeField]
    private Sprite[]        arenaBgSprites  = new Sprite[4];
    [SerializeField]
    private Sprite[]        arenaNumSprites = new Sprite[4];

    private Player          player;
    private int             rank;



    void Start()
    {
    }



    void Update ()
    {
        if (this.player == null)
        {   return;
        }
        UpdateRank();
    }



    public void Setup(Player player)
    {
		bool isMulti = UserData.GetRaceData().IsMulti();
		bool isFriendBattle = UserData.GetRaceData().IsFriendBattle();
        bool isFriendChickenBattle = UserData.GetRaceData().IsFriendChickenBattle();
        this.player = player;
        // Friend battles always use the standard sprites. Other races use the arena sets when
        // IsMulti is true. Every set is indexed by id-1, so ids run from 1 to 4.
        if (isFriendBattle || isFriendChickenBattle)
        {
            bgImage.sprite          = bgSprites[player.id - 1];
            numImage.sprite         = numSprites[player.id - 1];
        }
		else
		{
			bgImage.sprite          = isMulti ? arenaBgSprites[player.id - 1]  : bgSprites[player.id - 1];
			numImage.sprite         = isMulti ? arenaNumSprites[player.id - 1] : numSprites[player.id - 1];
		}
        staminaGauge.Setup(player.GetActiveRacer());
    }



    private void UpdateRank()
    {
        // Redraws only when the rank changes. Rank 0 keeps the previous sprite. Because this.rank
        // starts at 0, the first nonzero rank always draws.
        if (this.rank == this.player.rank)
        {   return;
        }
        if (this.player.rank == 0)
        {   return;
        }
        this.rank           = this.player.rank;
        this.rankImage.sprite   = this.rankSprites[this.rank - 1];
    }
}
