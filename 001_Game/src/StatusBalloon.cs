/*
 * Shows one status balloon over a racer and rotates through the effects in statusInfoList.
 * AddStatus registers an effect either with a caller condition that keeps it listed while true, or
 * without one as a timed entry that lasts STATUS_BALLOON_TIME_ONCE seconds and jumps ahead in the
 * rotation. Update advances the shown entry every STATUS_BALLOON_TIME seconds, draws its sprites
 * and drops entries whose condition has turned false. For the local player, a note animation hides
 * the balloon for NOTE_ICON_TIME seconds. Setup creates the list, so it must come first.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public class StatusBalloon : MonoBehaviour {

    /// <summary>
    /// Each kind's numeric value indexes balloonSprites and textSprites, so both arrays need one
    /// sprite for each of the 15 kinds, in this order.
    /// </summary>
    public enum BalloonKind
    {
        STAMINA_UP,         //スタミナ(上昇)
        BOOST_UP,           //ブースト(上昇)
        SKILL_UP,           //スキル発動率(上昇)
        SPEED_UP,           //スピード(上昇)
        STAMINA_DOWN,       //スタミナ(減少)
        BOOST_DOWN,         //ブースト(減少)
        SKILL_DOWN,         //スキル発動率(減少)
        SPEED_DOWN,         //スピード(減少)
        LOCK_CHARA_CHANGE,  //キャラチェンジ不可
        LOCK_LANE_CHANGE,   //レーンチェンジ不可
        LOCK_BOOST,         //ブースト不可
        LOCK_SKILL,         //スキル不可
        LOCK_ITEM,          //アイテム不可
        FORCED_CHARA_CHANGE,//キャラ強制チェンジ
        STOP_STAMINA,       //スタミナ減少停止
        
	};



    [SerializeField]
    private GameObject                                  balloonRoot;

    [SerializeField]
    private UnityEngine.UI.Image                                    balloonImage;
    [SerializeField]
    private UnityEngine.UI.Image                                    textImage;
    [SerializeField]
    private Sprite[]                                    balloonSprites  = new Sprite[15];
    [SerializeField]
    private Sprite[]                                    textSprites     = new Sprite[15];

    [SerializeField]
    private Animator    noteAnimator;
    [SerializeField]
    private GameObject  noteObject;
    
    private RaceController                              controller;
    private Player                                      player;
    private float                                       viewTime;
    private float                                       viewTimeOnce;
    private float                                       noteTime;
    private List<StatusInfo>                            statusInfoList;
    private bool                                        isPlayNoteAnimation;
    private float                                       playAnimTime;

    /// <summary>
    /// One listed effect. isActive and activeTime mark whether it is being shown and since when.
    /// IsExists decides whether it stays in the list. existsTime is the start time of a timed
    /// entry. forcedNextIcon marks timed entries, which cut ahead in the rotation.
    /// </summary>
    public class StatusInfo{
        public bool isActive;
        public float activeTime;
        public BalloonKind balloonKind;
        public Func<bool> IsExists;
        public float existsTime;
        public bool forcedNextIcon;

        public StatusInfo(){}

        public StatusInfo(BalloonKind kind, Func<bool> isExists, bool forcedNextIcon){
            balloonKind = kind;
            IsExists = isExists;
            this.isActive = false;
            this.forcedNextIcon = forcedNextIcon;
        }

    }
    
    public void Setup(Player player)
    {
        statusInfoList = new List<StatusInfo>();
        statusInfoList.Clear();
        balloonImage.sprite           = null;
        textImage.sprite              = null;
        this.balloonRoot.SetActive(false);
        this.noteAnimator.gameObject.SetActive(true);
        this.noteAnimator.gameObject.SetActive(false);
        this.controller = RaceScene.GetGameController();
        this.viewTime = SettingMaster.Get<float>("STATUS_BALLOON_TIME");
        this.viewTimeOnce = SettingMaster.Get<float>("STATUS_BALLOON_TIME_ONCE");
        this.noteTime = SettingMaster.Get<float>("NOTE_ICON_TIME");
        this.player = player;
    }

    void Update()
    {
        if (this.controller == null)
        {   return;
        }
        if (this.controller.isStarted == false)
        {   return;
        }
        // Ends the note animation after noteTime seconds. The balloon stays hidden while the
        // animation plays.
        if(isPlayNoteAnimation && Time.time - this.playAnimTime >= this.noteTime)
        {   
            this.noteAnimator.Play("None");
            this.noteAnimator.gameObject.SetActive(false);
            isPlayNoteAnimation = false;
        }
        this.noteAnimator.gameObject.SetActive(isPlayNoteAnimation == true);

        this.balloonRoot.SetActive(this.statusInfoList.Count > 0 && !isPlayNoteAnimation);

        // Finds the first active entry and handles only that one, because of the break. If no
        // entry is active, reaching the last entry activates entry 0.
        for (int i = 0; i < this.statusInfoList.Count; ++i)
        {
            if(this.statusInfoList[i].isActive)
            {
                // When the view time is up, the next entry takes over, or entry 0 does when this
                // is the last one. A timed entry also has existsTime zeroed, so its IsExists
                // compares the full game time with viewTimeOnce and normally turns false, which
                // removes it below.
                if (Time.time - this.statusInfoList[i].activeTime > this.viewTime)
                {
                    if (this.statusInfoList.Count > i + 1){
                        this.statusInfoList[i].isActive = false;
                        this.statusInfoList[i+1].isActive = true;
                        this.statusInfoList[i+1].activeTime = Time.time;
                    }
                    else{
                        this.statusInfoList[i].isActive = false;
                        this.statusInfoList[0].isActive = true;
                        this.statusInfoList[0].activeTime = Time.time;
                    }

                    if(this.statusInfoList[i].forcedNextIcon){
                        this.statusInfoList[i].existsTime = 0f;
                    }
                }
                else if(this.statusInfoList[i].forcedNextIcon){
                    if (this.statusInfoList.Count > i + 1){
                        this.statusInfoList[i].isActive = false;
                        this.statusInfoList[i+1].isActive = true;
                        this.statusInfoList[i+1].activeTime = Time.time;
                        this.statusInfoList[i].existsTime = 0f;
                    }
                    else if(isPlayNoteAnimation){
                        this.statusInfoList[i].existsTime = 0f;
                    }
                }else if(!isPlayNoteAnimation && this.statusInfoList.Count > i + 1){
                    for(int j = i+1; j < this.statusInfoList.Count; ++j){
                        if(this.statusInfoList[j].forcedNextIcon){
                            this.statusInfoList[i].isActive = false;
                            this.statusInfoList[j].isActive = true;
                            this.statusInfoList[j].activeTime = Time.time;
                        }
                    }
                }
                break;
            }
            else if(this.statusInfoList.Count == i + 1)
            {
                this.statusInfoList[0].isActive = true;
                this.statusInfoList[0].activeTime = Time.time;
            }
        }

        // Draws each active entry whose condition still holds, so when several are active the last
        // one in the list wins. FORCED_CHARA_CHANGE has no text sprite, so the text image is
        // hidden.
        foreach (var v in this.statusInfoList)
        {
            if (v.IsExists() && v.isActive)
            {
                this.balloonImage.sprite           = this.balloonSprites[(int)v.balloonKind];
                this.balloonImage.SetNativeSize();

                if (v.balloonKind == BalloonKind.FORCED_CHARA_CHANGE)
                {
                    this.textImage.enabled = false;
                }
                else
                {
                    this.textImage.enabled = true;
                    this.textImage.sprite = this.textSprites[(int)v.balloonKind];
                    this.textImage.SetNativeSize();
                }
            }
        }
        // Removal happens after drawing, so an entry can still be drawn on its last frame. If an
        // active entry is removed, the next scan reactivates entry 0.
        this.statusInfoList.RemoveAll(v => !v.IsExists());
    }

    public void AddStatus(BalloonKind kind, Func<bool> isExists = null)
    {
        // Each kind has only one entry. Adding a kind again updates the existing entry instead of
        // adding a second one.
        var status = this.statusInfoList.Find(s => s.balloonKind == kind);
        if (status == null)
        {   
            if (isExists != null)
            {   this.statusInfoList.Add(new StatusInfo(kind, isExists, false));
            }
            else
            {
                var info = new StatusInfo();
                info.balloonKind = kind;
                info.existsTime = Time.time;
                // The lambda reads info.existsTime on every call, so later resets of existsTime
                // extend or end the entry. With viewTimeOnce at 3 and the entry added at 10 s, it
                // stays listed until 13 s.
                info.IsExists = () => { return Time.time - info.existsTime < this.viewTimeOnce; };
                info.forcedNextIcon = true;

                this.statusInfoList.Add(info);
            }
        }
        else
        {
            // A new condition replaces the old one. A timed re-add restarts the lifetime and the
            // view timer, but an entry that already has a caller condition keeps that condition,
            // so existsTime does not affect it.
            if (isExists != null)
            {   status.IsExists = isExists;
            }
            else
            {
                status.existsTime = Time.time;
                status.activeTime = Time.time;
            }
        } 
    }

    public void PlayNoteAnimation()
    {
        // Runs only for the local player and does not restart while already playing. The start
        // time it records is what Update uses to stop the animation.
        if(!this.player.IsMine() || this.isPlayNoteAnimation == true){
            return;
        }
        this.noteAnimator.gameObject.SetActive(true);
        this.noteAnimator.Play("Condition");
        this.isPlayNoteAnimation = true;
        this.playAnimTime = Time.time;
        Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_RESULT_NEW_RECORD, false);
    }
}
