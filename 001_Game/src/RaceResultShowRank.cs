/*
 * Runs the rank-reveal stage of the race result screen as one coroutine, started by Init. ShowRank
 * spawns a character for each non-null player result and runs them in. The top three then jump
 * onto their rank spots, the finish times are filled in, a drum roll plays, and each character
 * reacts. Last, the local player's clear or failed effect plays, the screen waits for a touch, and
 * the player's character exits. Entry and jump phases sync through the shared arrivedCount counter
 * and WaitAllPlayer. Taps and the escape key call skipAction, whose behaviour ShowRank replaces at
 * each phase.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Base.Ui;
using Farm;
using Game;
using Game.Core.Data;
using Game.Sound;
using Race.Result;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
#pragma warning disable 0618

public class RaceResultShowRank : MonoBehaviour, IEscapeHandler
{
    [SerializeField]
    private RaceResultScene raceResultScene;
    [SerializeField]
    private Transform characterCreateRootMyPlayer;
    [SerializeField]
    private Transform characterCreateRootsTop3;
    [SerializeField]
    private Transform characterCreateRootsLast;
    [SerializeField]
    RuntimeAnimatorController controller;
    [SerializeField]
    private Canvas CharacterCanvasMyPlayer;
    [SerializeField]
    private Canvas CharacterCanvasTop3;
    [SerializeField]
    private Canvas uiCanvas;
    [SerializeField]
    private Canvas spotLightCanvas;
    [SerializeField]
    private TimeInfo[] timeInfos;
    [SerializeField]
    private Image[] nameBgs;
    [SerializeField]
    private Text[] nameTexts;
    [SerializeField]
    private GameObject youIcon;
    [SerializeField]
    private GameObject spotLight;
    [SerializeField]
    private Image bgDark;
    [SerializeField]
    private SkeletonGraphic finishAnimation;
    [SerializeField]
    private Animator stampAnimator;
    [SerializeField]
    private Text clearContentText;
    [SerializeField]
    private Text clearContentTextFriend;
    [SerializeField]
    private GameObject clearTerms;
    [SerializeField]
    private GameObject clearTermsFriend;
    [SerializeField]
    private GameObject chikenIcons;
    [SerializeField]
    private Image[] chikenImage;
    [SerializeField]
    private Image[] hetareImage;
    [SerializeField]
    private Sprite timeInfoChikenIcon;
    [SerializeField]
    private Image[] timeInfoImages;
    [SerializeField]
    private SkeletonGraphic judgeSkeleton;

    /// <summary>
    /// Skeletons of the spawned characters, in result order; the index lines up with shadowList and
    /// with the null-filtered result array in ShowRank.
    /// </summary>
    private List<SkeletonGraphic> charaAnimatorList = new List<SkeletonGraphic>();
    private SkeletonGraphic myAnimation;
    /// <summary>
    /// Rank of the local player's result; it indexes the chicken and hetare icon arrays as myRank -
    /// 1, so it must be at least 1 when used.
    /// </summary>
    private int myRank;
    /// <summary>
    /// Stays 0 when no entry is marked as mine; in a friend race 0 selects the hetare icon and the
    /// failed effect.
    /// </summary>
    private float myGoalTime;
    private int playerCount;
    /// <summary>
    /// Raised by RunCharacter and JumpCharacter as each character finishes; WaitAllPlayer waits for
    /// it to reach the player count and resets it to 0.
    /// </summary>
    private int arrivedCount;
    private Image youIconImage;
    private Image spotLightImage;
    /// <summary>
    /// Shadow objects detached from their characters' motion; Update copies each character's
    /// position onto the shadow at the same index every frame.
    /// </summary>
    private List<GameObject> shadowList = new List<GameObject>();
    /// <summary>
    /// Starts as a no-op so Update and OnEscape can call it before ShowRank assigns a
    /// phase-specific action.
    /// </summary>
    private System.Action skipAction = () => {};
    private const float timeInfoShowDelay = 0.5f;
    private const float drumRollDelay = 1.8f;

    public void Init()
    {
        StartCoroutine(ShowRank());
    }

    private IEnumerator ShowRank()
    {
        RaceResultData resultData = RaceResultData.GetData();
        finishAnimation.gameObject.SetActive(false);
        gameObject.SetActive(true);
        stampAnimator.gameObject.SetActive(false);
        // The judge idles on track 1 until the drum roll ends and it switches to "clap" on the
        // same track.
        judgeSkeleton.AnimationState.SetAnimation(1, "stay", true);
        for (int i = 0; i < nameBgs.Length; i++) nameBgs[i].gameObject.SetActive(false);

        var resultDatas = resultData.playersResults;

        if (FriendRaceData.GetData().playFriendRace)
        {
            // In chicken mode the time boxes use the chicken sprite, and both icon sets start
            // hidden until each player's result is known; timeInfoImages must be at least as long
            // as chikenImage.
            if (FriendRaceData.GetData().IsChiken())
            {
                chikenIcons.gameObject.SetActive(true);
                for (int i = 0; i < chikenImage.Length; i++)
                {
                    chikenImage[i].gameObject.SetActive(false);
                    this.timeInfoImages[i].sprite = this.timeInfoChikenIcon;
                }
                for (int i = 0; i < hetareImage.Length; i++)
                {
                    hetareImage[i].gameObject.SetActive(false);
                }
            }

            // A friend race takes its player count from the friend race data instead of the result
            // array length, so the loops below may read fewer entries than the array holds.
            this.playerCount = FriendRaceData.GetData().playerCount;
            this.clearContentTextFriend.text = UserData.GetRaceData().conditionName;
            clearTermsFriend.gameObject.SetActive(true);
            clearTerms.gameObject.SetActive(false);
        }
        else
        {
            this.playerCount = resultDatas.Length;
            this.clearContentText.text = resultData.clearContent;
            clearTermsFriend.gameObject.SetActive(false);
            clearTerms.gameObject.SetActive(true);
        }

        this.arrivedCount = 0;
        charaAnimatorList.Clear();

        myGoalTime = 0;

        for (int i = 0; i < playerCount; i++)
        {
            if (resultDatas[i] == null)
                continue;

            // Top-three results go under a separate root, with the local player's own root split
            // off, and all others under the last-place root; each root's canvas distance is set
            // through SetCharacterCanvasZ.
            Transform parent = resultDatas[i].rank <= 3 ?
                resultDatas[i].isMine ? this.characterCreateRootMyPlayer : this.characterCreateRootsTop3 : this.characterCreateRootsLast;
            var player = Utility.CreateGameObject(AssetData.GetUiCharacter<GameObject>(resultDatas[i].characterIds[0]), parent);
            player.AddComponent<DetailCharacter>();

            // The Animator is added to the skeleton's object so the controller can play the
            // EntryRank, JumpRank and ExitRank motions on it.
            Animator animator = player.GetComponentInChildren<SkeletonGraphic>().gameObject.AddComponent<Animator>();
            var shadow = player.GetComponentInChildren<Image>();

            // Both the animator object and the shadow are scaled to 0.01, so the you icon and
            // spotlight created under the animator are reset to scale 1 on their own transforms.
            Utility.SetLocalScale(animator.transform, 0.01f, 0.01f);
            Utility.SetLocalScale(shadow.transform, 0.01f, 0.01f);

            shadowList.Add(shadow.gameObject);

            animator.runtimeAnimatorController = this.controller;
            ResultCharacter addScript = player.GetComponentInChildren<SkeletonGraphic>().gameObject.AddComponent<ResultCharacter>();
            addScript.Init(this, null);

            if (resultDatas[i].isMine)
            {
                this.myAnimation = player.GetComponentInChildren<SkeletonGraphic>();
                myRank = resultDatas[i].rank;
                myGoalTime = resultDatas[i].goalTime;
                this.youIconImage = Utility.CreateGameObject(youIcon, animator.transform).GetComponent<Image>();
                this.spotLightImage = Utility.CreateGameObject(spotLight, animator.transform).GetComponent<Image>();
                Utility.SetLocalScale(youIconImage.transform, 1f, 1f);
                Utility.SetLocalScale(spotLightImage.transform, 1f, 1f);
            }

            var anim = player.GetComponentInChildren<SkeletonGraphic>();
            this.charaAnimatorList.Add(anim);
        }

        // During entry and jump, a skip raises Time.timeScale so the motions play faster; it is
        // reset to 1 once they end.
        this.skipAction = () => { Time.timeScale = Constants.RESULT_SKIP_SPEED; };

        // Drops the null entries the creation loop skipped, so that index i here refers to the
        // character stored at position i of charaAnimatorList.
        resultDatas = resultDatas.Where(r => r != null).ToArray();

        // 全プレイヤー入場演出
        for (int i = 0; i < charaAnimatorList.Count; i++)
        {
            // Each character passes its rank to pick the EntryRank motion clip; each finish adds
            // to arrivedCount.
            StartCoroutine(RunCharacter(charaAnimatorList[i], resultDatas[i].rank));
        }

        yield return WaitAllPlayer();

        // 上位ランカーがジャンプ
        for (int i = 0; i < charaAnimatorList.Count; i++)
        {
            // Every character starts JumpCharacter, even those below the top three, because each
            // must add to arrivedCount for WaitAllPlayer to end.
            StartCoroutine(JumpCharacter(charaAnimatorList[i], resultDatas[i].rank));
        }

        // 演出終了待ち
        yield return WaitAllPlayer();
        yield return new WaitForSeconds(timeInfoShowDelay);
        // The skip becomes a no-op while times are filled in, so a tap cannot change the time
        // scale in this phase.
        this.skipAction = () => {};
        Time.timeScale = 1;

        PlayersResult[] resultOrderByRank = resultDatas;

        if (FriendRaceData.GetData().playFriendRace)
        {
            if (playerCount > 1)
            {
                // Copies non-null results to the same indices, and sorts by rank only when at
                // least two are present; otherwise the unsorted array is kept.
                var playersResult = new PlayersResult[resultDatas.Length];
                var count = 0;
                for( int i = 0; i < resultDatas.Length; i++)
                {
                    if (resultDatas.Length <= i || resultDatas[i] == null)
                        continue;

                    count++;
                    playersResult[i] = resultDatas[i];
                }
                if (count > 1)
                {
                    resultOrderByRank = playersResult.OrderBy(r => r.rank).ToArray();
                }
            }

            // Time boxes and name plates are filled densely from slot 0: entries with rank 0 or
            // less are skipped without using a slot. For example, with ranks 1, 0 and 2, slots 0
            // and 1 get the players ranked 1 and 2.
            var index = 0;

            for (int i = 0; i < resultOrderByRank.Length; i++)
            {
                if (resultDatas.Length <= i || resultDatas[i] == null || resultOrderByRank[i].rank <= 0)
                    continue;

                // Chicken mode shows the remaining time at goal instead of the goal time.
                if (FriendRaceData.GetData().IsChiken())
                    this.timeInfos[index].Init(resultOrderByRank[i].playerId, raceResultScene.ConvertTime(resultOrderByRank[i].goalRemainTime));
                else
                    this.timeInfos[index].Init(resultOrderByRank[i].playerId, raceResultScene.ConvertTime(resultOrderByRank[i].goalTime));

                this.nameBgs[index].gameObject.SetActive(true);
                this.nameTexts[index].text = resultOrderByRank[i].playerName;
                index++;
            }
        }
        else
        {
            resultOrderByRank = resultDatas.OrderBy(r => r.rank).ToArray();
            for (int i = 0; i < resultOrderByRank.Length; i++)
            {
                // Outside a friend race the time boxes are filled in rank order with one box per
                // result, so timeInfos needs at least as many entries as there are non-null
                // results.
                this.timeInfos[i].Init(resultOrderByRank[i].playerId, raceResultScene.ConvertTime(resultOrderByRank[i].goalTime));
            }
        }

        // The you icon and spotlight are moved out of the character onto their own canvases, so
        // they no longer follow its scale or motion.
        youIconImage.transform.SetParent (uiCanvas.transform);
        spotLightImage.transform.SetParent (spotLightCanvas.transform);
        Utility.SetLocalPosition(youIconImage.transform, float.NaN, float.NaN, 0f);
        youIconImage.enabled = true;

        /*** ここからクリア演出 ***/
        if (myRank == 4)
        {
            // For rank 4, which has no podium spot, the you icon is placed at a fixed position.
            var newPos = youIconImage.transform.localPosition;
            newPos.x = -868f;
            newPos.y = -34f;
            youIconImage.transform.localPosition =  newPos;
        }
        AudioSource drumSe = SoundPlayer.PlaySe(SoundConstants.SE_RESULT_DRUM);

        var startTime = Time.time;
        // A skip sets startTime to 0, so the elapsed value becomes Time.time itself, which ends
        // the drum roll once the game has run longer than drumRollDelay.
        this.skipAction = () => { startTime = 0f; };
        while (Time.time - startTime < drumRollDelay)
        {
            yield return null;
        }
        drumSe.Stop();
        judgeSkeleton.AnimationState.SetAnimation(1, "clap", true);

        for (int i = 0; i < charaAnimatorList.Count; i++)
        {
            if (resultDatas.Length <= i || resultDatas[i] == null)
                continue;

            // Only other players react here; the local player's reaction comes from ClearEffect or
            // FailedEffect below.
            if (!resultDatas[i].isMine)
            {
                if (FriendRaceData.GetData().IsChiken())
                {
                    // In chicken mode, a goal time of 0 shows the hetare icon at rank - 1, any
                    // other rank above 1 shows the chicken icon, and rank 1 alone plays "win". For
                    // example, a rank 3 with a time shows chikenImage[2] and plays fatigue.
                    if (resultDatas[i].goalTime == 0)
                    {
                        hetareImage[resultDatas[i].rank - 1].gameObject.SetActive(true);
                        var routine = raceResultScene.SetSkeletonAnimation(charaAnimatorList[i], "fatigue", true);
                        StartCoroutine(routine);
                    }
                    else if (resultDatas[i].rank > 1)
                    {
                        chikenImage[resultDatas[i].rank - 1].gameObject.SetActive(true);
                        var routine = raceResultScene.SetSkeletonAnimation(charaAnimatorList[i], "fatigue", true);
                        StartCoroutine(routine);
                    }
                    else
                    {
                        var routine = raceResultScene.SetSkeletonAnimation(charaAnimatorList[i], "win", true, true);
                        StartCoroutine(routine);
                    }
                }
                else
                {
                    // Outside chicken mode, rank 4 or a goal time of 0 plays fatigue, and every
                    // other rank plays win.
                    IEnumerator routine = resultDatas[i].rank == 4 || resultDatas[i].goalTime == 0 ?
                        raceResultScene.SetSkeletonAnimation(charaAnimatorList[i], "fatigue", true) :
                        raceResultScene.SetSkeletonAnimation(charaAnimatorList[i], "win", true, true);
                    StartCoroutine(routine);
                }
            }
        }

        // In a friend race, only rank 1 with a nonzero time counts as a clear; outside a friend
        // race, resultData.clearFlag alone decides.
        if (FriendRaceData.GetData().playFriendRace)
        {
            if (myGoalTime == 0)
            {
                hetareImage[myRank - 1].gameObject.SetActive(true);
                yield return FailedEffect(myAnimation);
            }
            else if (myRank == 1)
            {
                yield return ClearEffect(myAnimation);
            }
            else
            {
                chikenImage[myRank - 1].gameObject.SetActive(true);
                yield return FailedEffect(myAnimation);
            }
        }
        else if (resultData.clearFlag)
        {
            yield return ClearEffect(myAnimation);
        }
        else
        {
            yield return FailedEffect(myAnimation);
        }

        // Both effects return after one frame while their animations keep running, so the touch
        // wait starts right away.
        while (!raceResultScene.AcceptTouchScreen())
        {
            yield return null;
        }

        youIconImage.enabled = false;
        yield return ExitCharacter(myAnimation, myRank);

        // A friend race moves on to the follow list state; otherwise the scene picks the next
        // state with this object passed in.
        if (FriendRaceData.GetData().playFriendRace)
        {
            raceResultScene.setNextState(null, RaceResultScene.ResultState.SHOW_FOLLOW_LIST);
        }
        else
        {
            raceResultScene.GotoNextState(this.gameObject);
        }
    }
    
    private void Update()
    {
        // A touch ending counts as a tap; the mouse button release is checked only when no touch
        // is active.
        if (Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Ended)
            {
                this.skipAction();
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            this.skipAction();
        }

        // Shadows are only synced when every character has its shadow, so a partly filled list is
        // never indexed out of range.
        if (shadowList.Count == charaAnimatorList.Count && shadowList.Count > 0)
        {
            for (int i = 0; i < shadowList.Count; i++)
            {
                shadowList[i].transform.position = charaAnimatorList[i].transform.position;
            }
        }
    }

    /// <summary>
    /// Starts the stamp, confetti and win animation as separate coroutines and yields a single
    /// frame, so the caller does not wait for them to end.
    /// </summary>
    private IEnumerator ClearEffect(SkeletonGraphic skeleton)
    {
        SoundPlayer.PlaySe(SoundConstants.SE_RESULT_SUCCESS);
        SoundPlayer.PlaySe(SoundConstants.SE_RESULT_CHEER01);
        stampAnimator.gameObject.SetActive(true);
        stampAnimator.Play("Clear");
        this.finishAnimation.gameObject.SetActive(true);
        StartCoroutine(this.StartFinishAnimation());
        var rout = raceResultScene.SetSkeletonAnimation(skeleton, "win", true, true);
        StartCoroutine(rout);
        yield return null;
    }

    /// <summary>
    /// Shows the spotlight on the local player and darkens the background; like ClearEffect, it
    /// yields one frame and leaves the animations running.
    /// </summary>
    private IEnumerator FailedEffect(SkeletonGraphic skeleton)
    {
        SoundPlayer.PlaySe(SoundConstants.SE_RESULT_FAILED);
        SoundPlayer.PlaySe(SoundConstants.SE_RESULT_CHEER02);
        stampAnimator.gameObject.SetActive(true);
        stampAnimator.Play("Stamp_Failed");
        spotLightImage.enabled = true;
        bgDark.enabled = true;
        var skeletonRout = raceResultScene.SetSkeletonAnimation(skeleton, "fatigue", true);
        StartCoroutine(skeletonRout);
        yield return null;
    }

    IEnumerator RunCharacter(SkeletonGraphic skeleton, int rank)
    {
        // The dash clip is set first, then the EntryRank motion for this rank runs, and the
        // character returns to "stay" before it counts as arrived.
        yield return raceResultScene.SetSkeletonAnimation(skeleton, "dash", true, true);

        yield return raceResultScene.MoveAnimation(skeleton.GetComponent<Animator>(), "EntryRank" + rank);
        yield return raceResultScene.SetSkeletonAnimation(skeleton, "stay", true);
        this.arrivedCount++;
    }

    IEnumerator JumpCharacter(SkeletonGraphic skeleton, int rank)
    {
        // Only ranks 1 to 3 have JumpRank motions; others count as arrived at once.
        if (1 <= rank && rank <= 3)
        {
            yield return raceResultScene.MoveAnimation(skeleton.GetComponent<Animator>(), "JumpRank" + rank);
            yield return StartCoroutine(raceResultScene.SetSkeletonAnimation(skeleton, "stay", true));
        }
        this.arrivedCount++;

        yield return null;
    }

    IEnumerator ExitCharacter(SkeletonGraphic skeleton, int rank)
    {
        // Rank 4 is not on a podium spot, so it skips JumpDownRank and dashes straight out.
        if (rank != 4)
        {
            yield return raceResultScene.SetSkeletonAnimation(skeleton, "stay", true, true);
            yield return raceResultScene.MoveAnimation(skeleton.GetComponent<Animator>(), "JumpDownRank" + rank);
        }

        yield return raceResultScene.SetSkeletonAnimation(skeleton, "dash", true, true);
        yield return raceResultScene.MoveAnimation(skeleton.GetComponent<Animator>(), "ExitRank" + rank);
    }

    /// <summary>
    /// Counts the expected arrivals: indices under playerCount whose entry is non-null, or that lie
    /// past the array end. For example, with playerCount 4 and one null entry, it waits for 3
    /// arrivals.
    /// </summary>
    IEnumerator WaitAllPlayer()
    {
        var resultData = RaceResultData.GetData();
        var resultDatas = resultData.playersResults;
        var pCount = 0;
        for (int i = 0; i < this.playerCount; i++)
        {
            if (resultDatas.Length <= i || resultDatas[i] != null)
            {
                pCount++;
            }
        }
        while (this.arrivedCount < pCount)
        {
            yield return null;
        }
        // Reset so the next wait counts from 0 again.
        this.arrivedCount = 0;
    }

    private IEnumerator StartFinishAnimation()
    {
        // The length of the start clip sets how long to wait before switching to the looping clip
        // on the same track.
        var duration = finishAnimation
            .AnimationState
            .Data
            .SkeletonData
            .FindAnimation("ui_finish_confetti_start")
            .Duration;
        finishAnimation.AnimationState.ClearTracks();
        finishAnimation.AnimationState.SetAnimation(1, "ui_finish_confetti_start", false);
        // The skeleton is kept off screen for the first frame after the start clip is set, then
        // put back.
        yield return StartCoroutine(this.HideOneFrame(this.finishAnimation.transform));
        yield return new WaitForSeconds(duration);
        finishAnimation.AnimationState.ClearTrack(1);
        finishAnimation.AnimationState.SetAnimation(1, "ui_finish_confetti_roop", true);
    }

    private IEnumerator HideOneFrame(Transform trans)
    {
        // Moves 2000 units up for exactly one frame, then back down by the same amount, so the net
        // position does not change.
        trans.Translate(Vector3.up * 2000);
        yield return null;
        trans.Translate(Vector3.down * 2000);
    }

    public void SetCharacterCanvasZ(float z, bool isMyPlayerOnly)
    {
        // The top-three canvas is only changed when not limited to the local player; the local
        // player's canvas always gets the new distance.
        if (!isMyPlayerOnly)
            this.CharacterCanvasTop3.planeDistance = z;
        this.CharacterCanvasMyPlayer.planeDistance = z;
    }

    public bool OnEscape()
    {
        // When the result scene is not active and in front, it returns false and leaves the skip
        // action uncalled.
        if (!raceResultScene.IsActiveAndFront())
            return false;
        this.skipAction();
        return true;
    }
}
