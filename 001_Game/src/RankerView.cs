/*
 * Places up to four Ranker cards in horizontal slots ordered by each player's rank. Start records
 * each card's initial x as the slot for rank index+1. Init and OnEnable read those slots, so they
 * rely on Start having run. Init and SetWeight bind the player list and choose cards by list
 * position in single races, or by player id (id N maps to card N-1) otherwise. In the second case,
 * only ids present as userId_N in the Photon room properties get a visible card. Update slides a
 * card whenever its player's rank changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class RankerView : MonoBehaviour
{
    [SerializeField]
    private Ranker[]    rankers     = new Ranker[4];

    private float[]     positions   = new float[4];
    private List<Player> players;

    private bool        isTimeUp    = false;
    private bool        isSingle;



    /// <summary>
    /// Stops the spin on cards 0 to Count-1. While isTimeUp is set, OnEnable does not restart
    /// spins.
    /// </summary>
    public void setTimeUp(bool flag){
        isTimeUp = flag;
        for (int i = 0; i < players.Count; i++)
        {
            PlaySpinAnimation(i,false);
        }
    }

    void Start ()
    {
        for (var i = 0; i < this.positions.Length; ++i)
        {
            this.positions[i] = this.rankers[i].transform.localPosition.x;
        }
    }



    void Update()
    {
        if (this.players == null)
        {   return;
        }
        for (var i = 0; i < this.players.Count; ++i)
        {
            var rank    = this.players[i].rank;
            // The card is chosen by list position in single races and by id-1 otherwise. Rank 0
            // means unranked and is skipped.
            var index   = this.isSingle ? i : this.players[i].id - 1;
            if (rank == 0)
            {   continue;
            }
            // A rank change that arrives mid-slide waits until isMove clears. The first frame
            // after that starts a new slide toward the newest rank.
            if (this.rankers[index].rank != rank && this.rankers[index].isMove == false)
            {   this.rankers[index].MovePosition(this.positions[rank - 1]);
                // The rank is stored at once, so each change starts only one slide.
                this.rankers[index].rank = rank;
            }
        }
    }



    void OnEnable()
    {
        if (this.players == null)
        {   return;
        }
        for (var i = 0; i < this.players.Count; ++i)
        {
            var index   = this.isSingle ? i : this.players[i].id - 1;
            var rank    = this.players[i].rank;
            // On re-enable, cards snap to their slots without sliding, and each player's spin
            // state is restored unless time is up.
            if (rank > 0)
            {   Utility.SetLocalPositionX(this.rankers[index].transform, this.positions[rank - 1]);
            }
            if(!isTimeUp)
            {
                PlaySpinAnimation(i, this.players[i].isSpin);
            }
        }
    }


    /// <summary>
    /// Binds players like Init does but only refreshes the weight icons. Card contents and
    /// positions are left alone.
    /// </summary>
    public void SetWeight(List<Player> players)
    {
        this.isTimeUp = false;
        this.players = players;
        this.isSingle = UserData.GetRaceData().IsSingle();
        if (this.isSingle)
        {
            for (var i = 0; i < players.Count; ++i)
            {
                this.rankers[i].gameObject.SetActive(true);
                this.rankers[i].SetWeight(players[i].GetActiveRacer().info.weightType);
            }
            for (var i = players.Count; i < this.rankers.Length; ++i)
            {   this.rankers[i].gameObject.SetActive(false);
            }
        }
        else
        {
            // Ids 1 to 4 are checked in turn. Each card is hidden first and shown only when
            // userId_i is in the room properties. Find is then expected to return a Player with
            // that id.
            for (var i = 1; i <= 4; ++i)
            {
                var roomProperties = PhotonNetwork.room.CustomProperties;
                this.rankers[i-1].gameObject.SetActive(false);
                if (roomProperties.ContainsKey("userId_" + i))
                {
                    this.rankers[i-1].gameObject.SetActive(true);
                    var player = players.Find(p => p.id == i);
                    this.rankers[i-1].SetWeight(player.GetActiveRacer().info.weightType);
                }
            }
        }
    }

    public void Init(List<Player> players)
    {
        this.isTimeUp = false;
        this.players    = players;
        this.isSingle   = UserData.GetRaceData().IsSingle();
        if (isSingle)
        {
            for (var i = 0; i < players.Count; ++i)
            {
                this.rankers[i].gameObject.SetActive(true);
                this.rankers[i].Init(players[i].GetActiveRacer());
                // Placed directly into the slot for the player's current rank. The rank must be at
                // least 1 here because rank-1 indexes positions.
                Utility.SetLocalPositionX(this.rankers[i].transform, this.positions[players[i].rank - 1]);
            }
            for (var i = players.Count; i < this.rankers.Length; ++i)
            {   this.rankers[i].gameObject.SetActive(false);
            }
        }
        else
        {
            for (var i = 1; i <= 4; ++i)
            {
                var roomProperties = PhotonNetwork.room.CustomProperties;
                this.rankers[i-1].gameObject.SetActive(false);
                if (roomProperties.ContainsKey("userId_" + i))
                {
                    this.rankers[i-1].gameObject.SetActive(true);
                    var player = players.Find(p => p.id == i);
                    this.rankers[i-1].Init(player.GetActiveRacer());
                    Utility.SetLocalPositionX(this.rankers[i-1].transform, this.positions[player.rank - 1]);
                }   
            }
        }
    }

    public void ChangedRacer(Player player)
    {
        // The card is chosen by id-1 in every race mode.
        this.rankers[player.id - 1].Init(player.GetActiveRacer());
        // Init stops a running slide, so the rank is cleared for Update to slide the card again.
        this.rankers[player.id - 1].rank = 0;
    }



    public void PlaySpinAnimation(int index, bool isPlay)
    {
        this.rankers[index].SetSpinAnimationState(isPlay);
    }

    public int GetRankerRank(int playerId)
    {
        // Returns the rank the card shows. This can lag the player's rank while an earlier slide
        // is still running.
        return rankers[playerId - 1].rank;
    }
}
