/*
 * Drives one racer card in the ranking strip. Init fills in the frame colour, character icon,
 * level, weight and player number. Update shows how far this racer is from the local player, with
 * arrows set by comparing ranks. RankerView writes the public rank and calls MovePosition to slide
 * the card, and it reads isMove so it does not restart a slide. Until Init stores the controller,
 * Update does nothing.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Race;


public class Ranker : MonoBehaviour
{
    [SerializeField]
    private Image[]             levelImages             = new Image[2];
    [SerializeField]
    private Image               characterImage          ;
    [SerializeField]
    private Image               weightImage;
    [SerializeField]
    private Image               playerNumImage;


    
    [SerializeField]
    private StatusIcon statusIcon;
    [SerializeField]
    private Image               frameImage;

    [SerializeField]
    private GameObject          distanceObjects;
    [SerializeField]
    private Text                distanceText;
    [SerializeField]
    private GameObject          distanceLeftArrow;
    [SerializeField]
    private GameObject          distanceRightArrow;

    [SerializeField]
    private Sprite[]            levelNumberSprites      = new Sprite[10];
    [SerializeField]
    private Sprite[] weightSprites = new Sprite[4];
    [SerializeField]
    private Sprite[] playerNumSprites = new Sprite[4];
    [SerializeField]
    private Sprite[] playerNumSpritesArena = new Sprite[4];

    [NonSerialized]
    public int                  rank;
    [NonSerialized]
    public bool                 isMove;


    private GameController      controller;
    private Character           character;
    private bool                isMine;









    void Start()
    {
    }



    void Update()
    {
        if (this.controller == null)
        {   return;
        }
        if (this.character.player.isGoaled && isMine == false)
        {
            // Once this other racer has finished, a dash is shown after a full-width space and the
            // live distance stops updating.
            distanceText.text = "　" + "-";
        }
        if (controller.isStarted && controller.isGoaled == false && isMine == false && !this.character.player.isGoaled)
        {
            // Both x positions are scaled by DISTANCE_CONV. The gap is truncated to an int and,
            // from 100 upward, floored to hundreds: 257 becomes 200, while 99 stays 99.
            float playerPos     = character.player.transform.localPosition.x * SettingMaster.Get<float>("DISTANCE_CONV");
            float myPlayerPos   = controller.GetMyPlayer().transform.localPosition.x * SettingMaster.Get<float>("DISTANCE_CONV");

            int distance        = (int)Mathf.Abs(myPlayerPos - playerPos);
            if (distance >= 100)
            {
                distance = (int)(distance / 100f);
                distance *= 100;
            }
            distanceText.text = distance.ToString();

            // This card's rank is compared with the local player's card rank. Equal ranks show
            // neither arrow.
            int myPlayerRankerViewRank = controller.GetMyPlayerRankerViewRank();
            distanceLeftArrow.SetActive(this.rank < myPlayerRankerViewRank);
            distanceRightArrow.SetActive(this.rank > myPlayerRankerViewRank );
        }
    }



    public void Init(Character racer)
    {
        // Stops any slide still in progress so a re-initialised card does not keep moving toward
        // an old target. isMove is cleared below for the same reason.
        StopAllCoroutines();
        SetPlayerColor(racer.player);
        SetCharacter(racer.info.characterId);
        SetLevel(racer.info.level);
        SetWeight(racer.info.weightType);
        SetPlayerNum(racer.player.GetIndex());
        SetSpinAnimationState(false);
        statusIcon.Setup(racer.player);
        this.isMove = false;

        this.isMine = racer.player.IsMine();
        this.controller = RaceScene.GetGameController();
        this.character = racer;
        // The local player's own card hides the distance UI.
        this.distanceObjects.SetActive(this.isMine == false);
        this.distanceText.text = "0";
        this.distanceLeftArrow.SetActive(false);
        this.distanceRightArrow.SetActive(false);
    }



    private void SetPlayerColor(Player player)
    {
        // Only the local player's card shows the frame, but every card gets its colour from
        // PLAYER_COLOR by player index.
        frameImage.enabled = player.IsMine();
        frameImage.color    = Game.Constants.PLAYER_COLOR[player.GetIndex()];
    }



    private void SetCharacter(int id)
    {
        characterImage.sprite = Game.Core.Data.AssetData.GetCharacterIcon(id);
    }



    private void SetLevel(int level)
    {
        // Levels above 99 are clamped to 99. The tens digit is hidden below 10, so 7 shows "7" and
        // 42 shows "4","2".
        if (level > 99)
        {   level = 99;
        }
        levelImages[0].gameObject.SetActive(level > 9);
        levelImages[0].sprite   = levelNumberSprites[(level % 100) / 10];
        levelImages[1].sprite   = levelNumberSprites[(level % 10) / 1];
    }



    public void SetWeight(int weight)
    {
        // Weight is 1-based: values 1 to weightSprites.Length map to index weight-1. Out-of-range
        // values leave the current sprite as it is.
        if (weight < 1 || weight > this.weightSprites.Length)
        {   return;
        }

        int index = weight - 1;
        if (this.weightImage.sprite == this.weightSprites[index])
        {   return;
        }
        this.weightImage.sprite = this.weightSprites[index];
    }



    public void SetPlayerNum(int index)
    {
        // Arena races use their own number sprites. In both sets the index is the player's index
        // and must fall inside the array.
        bool isMulti = UserData.GetRaceData().IsArena();
        Sprite[] sprites = isMulti ? this.playerNumSpritesArena : this.playerNumSprites;

        this.playerNumImage.sprite = sprites[index];
    }



    public void MovePosition(float x)
    {
        StopAllCoroutines();
        StartCoroutine(StarMove(x));
    }



    /// <summary>
    /// Slides x linearly from the current position to the target over 0.5 seconds of level time.
    /// Because t is worked out after each yield, the last frame of the loop can stop short of the
    /// target, so the final line snaps x to targetX exactly.
    /// </summary>
    private IEnumerator StarMove(float targetX)
    {
        this.isMove = true;

        var startTime   = Time.timeSinceLevelLoad;
        var startX      = this.transform.localPosition.x;
        var t           = 0f;
        var time        = 0.5f;   //アニメーション時間
        while (t <= 1.0f)
        {   
            Utility.SetLocalPositionX(this.transform, Mathf.Lerp(startX, targetX, t));
            yield return null;
            t = (Time.timeSinceLevelLoad - startTime)/time;
        }
        Utility.SetLocalPositionX(this.transform, targetX);
        this.isMove = false;
    }


    public void SetSpinAnimationState(bool isPlay)
    {
        // Inactive cards are skipped. RankerView's OnEnable reapplies the spin state when the
        // strip is shown again, unless time is up.
        if (this.gameObject.activeInHierarchy == false)
        {   return;
        }
        
        var animator    = this.frameImage.GetComponent<Animator>();
        // A speed of 0 holds the rotation on its first frame. Play rewinds to time 0 in both
        // cases.
        animator.speed  = isPlay ? 1f : 0f;
        animator.Play("RightRotation", 0, 0);
    }
}
