/*
 * Runs the reward phase of the race result screen as one coroutine started by Init. It builds a
 * treasure box per reward and an animated character and info window per team member. It then
 * brings the characters in, fills their experience gauges and opens the boxes one by one with
 * auto-scroll. After a screen touch it moves the characters out and asks the scene to advance.
 * Taps, clicks and OnEscape all invoke skipAction, which ShowReward swaps at each stage.
 * Coroutines it starts signal completion by incrementing arrivedCount, which it polls and resets
 * between stages.
 */
using Base.Ui;
using Common;
using Farm;
using Game.Core.Data;
using Game.Sound;
using Race.Result;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>報酬画面</summary>
public class RaceResultShowReward : MonoBehaviour, IEscapeHandler
{
    /// <summary>結果画面シーン</summary>
    [SerializeField] private RaceResultScene raceResultScene;

    /// <summary>キャラ生成位置</summary>
    [SerializeField] private Transform createRoot;

    /// <summary>キャラ退場位置</summary>
    [SerializeField] private Transform exitRoot;

    /// <summary>立ち絵</summary>
    [SerializeField] private Transform[] charaStands;

    /// <summary>キャラクター情報ウィンドウ</summary>
    [SerializeField] private Transform[] infoWindowRoots;

    /// <summary>キャラクター用キャンバス</summary>
    [SerializeField] private Canvas CharacterCanvas;

    /// <summary>スクロールバー用キャンパス</summary>
    [SerializeField] private Canvas scrollCanvas;

    /// <summary>キャラクター情報ウィンドウ</summary>
    [SerializeField] private CharacterInfoWindow charaInfoWindow;

    /// <summary>宝箱の数を表示するテキスト</summary>
    [SerializeField] private Text treasureCount;

    /// <summary>
    /// Scroll content whose anchored x AutoScroll moves and OnChangeScrollRect reads to decide
    /// which arrows to show.
    /// </summary>
    [SerializeField] private RectTransform scrollContent;

    /// <summary>スクロールビュー</summary>
    [SerializeField] private ScrollRect scrollRect;

    /// <summary>報酬宝プレハブ</summary>
    [SerializeField] private RewardTreasure rewardTreasure;

    /// <summary>スクロールビューのコンテンツ位置</summary>
    [SerializeField] private HorizontalLayoutGroup contentLayout;

    /// <summary>左スクロール矢印</summary>
    [SerializeField] private Image scrollArrowLeft;

    /// <summary>右スクロール矢印</summary>
    [SerializeField] private Image scrollArrowRight;

    /// <summary>受け取る報酬がない場合のオブジェクト</summary>
    [SerializeField] private GameObject noneTextObject;

    /// <summary>報酬画面のジャンプアニメーション</summary>
    [SerializeField] private RuntimeAnimatorController controller;

    /// <summary>溢れたアイテムの表示テキスト</summary>
    [SerializeField] private Text overText;

    /// <summary>
    /// charaList, charaInfoWindowList and shadowList are filled in the same order, so index i
    /// refers to the same team member in each; treasureList holds one entry per reward box.
    /// </summary>
    private List<CharacterInfoWindow> charaInfoWindowList = new List<CharacterInfoWindow>();
    private List<SkeletonGraphic> charaList = new List<SkeletonGraphic>();
    private List<RewardTreasure> treasureList = new List<RewardTreasure>();
    private List<GameObject> desciptionBalloons = new List<GameObject>();
    private List<GameObject> shadowList = new List<GameObject>();

    /// <summary>
    /// Shared completion counter: each entrance, jump, descent or exit coroutine adds one, and
    /// ShowReward waits until it reaches charaList.Count before resetting it to 0.
    /// </summary>
    private int arrivedCount;
    /// <summary>
    /// autoScrollStartX is the content x before any scrolling; autoScrollLimitX is the leftmost
    /// allowed x and is only computed after the gauge stage.
    /// </summary>
    private float autoScrollStartX;
    private float autoScrollLimitX;
    /// <summary>
    /// Set by the treasure-stage skip and never cleared; once true it ends AutoScroll and the
    /// opening loop.
    /// </summary>
    private bool skipTreasureOpen;
    /// <summary>
    /// Read only by the two waiting loops before the gauges fill.
    /// </summary>
    private bool isSkip;

    /// <summary>
    /// Starts as a no-op so taps before ShowReward assigns a stage action do nothing.
    /// </summary>
    private Action skipAction = delegate ()
    {
        // 何もしない
    };

    /// <summary>自動スクロールの速さ</summary>
    private const float autoScrollSpeed = 600f;

    /// <summary>宝箱画面とは違いスクロール機能をつける宝箱の数</summary>
    private const int needScrollTreasureCount = 6;

    /// <summary>初期化</summary>
    public void Init()
    {
        // Each call starts another ShowReward coroutine, and all of them would share arrivedCount
        // and the lists.
        StartCoroutine(ShowReward());
    }

    /// <summary>
    /// 獲得したレースポイントを表示する
    /// 主な流れ
    /// ①獲得した宝箱やキャラクター・キャラクターリストを生成
    /// ②キャラクターが登場
    /// ③経験値ゲージ演出
    /// ④宝箱の開封演出
    /// </summary>
    /// <returns></returns>
    private IEnumerator ShowReward()
    {
        //RaceResultDataを取得
        RaceResultData resultData = RaceResultData.GetData();

        // 追加された宝箱の数を取得
        int getTreasureCount = resultData.treasureCount;

        // キャラクターが登場した数
        arrivedCount = 0;

        // 最初は必ず受け取れる宝箱を数表示させる
        treasureCount.text = getTreasureCount.ToString();

        // 最初のフェードの間はスクロールビューは反応しないようにする
        scrollRect.horizontal = false;

        // スクロールビューの初期位置を取得
        autoScrollStartX = scrollContent.localPosition.x;

        // アンドロイドのブーストアイテムの影響で、矢印表示がおかしくなるバグが起こるため、最初に非表示にする
        scrollArrowLeft.enabled = false;

        // 宝箱が6以下なら矢印を表示しない
        if (getTreasureCount <= needScrollTreasureCount)
        {
            // 6以下の場合もアンドロイドのブーストアイテムが原因で矢印表示がおかしくなることがあるため、左も非表示にする
            scrollArrowLeft.enabled = false;
            // With more than six boxes the right arrow keeps its inspector state and the left one
            // stays hidden until the seventh box scrolls in.
            scrollArrowRight.enabled = false;
        }

        // 受け取る報酬の数が0の場合はそれ用のテキストを表示する
        if (getTreasureCount == 0)
        {
            // With no rewards the opening loop does no work, and this text stands in for the
            // boxes.
            noneTextObject.SetActive(true);
        }

        // Each RewardTreasure.Init returns its description balloon, which is kept so
        // DeleteTreasureItemName can hide all the others.
        desciptionBalloons.Clear();

        // 獲得したトレジャー用のオブジェクトを生成
        for (int i = 0; i < getTreasureCount; i++)
        {
            // プレハブを生成
            GameObject box = Utility.CreateGameObject(this.rewardTreasure.gameObject, scrollContent);

            // コンポーネントを取得
            RewardTreasure rewardTreasure = box.GetComponent<RewardTreasure>();

            // 各情報を設定
            desciptionBalloons.Add(rewardTreasure.Init(resultData.itemNames[resultData.treasures[i].itemId.ToString()], resultData.treasures[i].itemId, scrollCanvas.transform, resultData.treasures[i].itemNum, this));

            // リストに追加
            treasureList.Add(rewardTreasure);
        }

        // プレイヤーのレースに参加した数のキャラクターを生成
        for (int i = 0; i < raceResultScene.myData.characterIds.Length; i++)
        {
            //ロード中だとBGMを止めるAnimatorが反応してしまうため、キャラクター生成中は非表示とする
            createRoot.gameObject.SetActive(false);

            //Lobbyに登場するキャラクターのHomeCharacterを生成
            GameObject chara = Utility.CreateGameObject(AssetData.GetUiCharacter<GameObject>(raceResultScene.myData.characterIds[i]), createRoot);

            // The character prefab comes from AssetData by character id and is parented under
            // createRoot, which is inactive while it is built.
            chara.AddComponent<DetailCharacter>();
            SkeletonGraphic skeleton = chara.GetComponentInChildren<SkeletonGraphic>();
            Image shadow = chara.GetComponentInChildren<Image>();

            // Skeleton and shadow are shrunk to one hundredth on x and y.
            Utility.SetLocalScale(skeleton.transform, 0.01f, 0.01f, float.NaN);
            Utility.SetLocalScale(shadow.transform, 0.01f, 0.01f, float.NaN);
            // The Animator and its controller must exist before ResultCharacter.Init below,
            // because Init reads the controller's clips to attach jump events.
            Animator animator = skeleton.gameObject.AddComponent<Animator>();
            shadowList.Add(shadow.gameObject);
            animator.applyRootMotion = true;
            animator.runtimeAnimatorController = controller;
            ResultCharacter rc = skeleton.gameObject.AddComponent<ResultCharacter>();
            // ランキング画面のResultCharacterクラスはRaceResultShowRank型なので、とりあえずnull
            rc.Init(null, this);

            // Index i in charaList follows characterIds order, which the info windows and stands
            // below also use.
            charaList.Add(skeleton);
        }

        // プレイヤーのレースに参加した数のキャラクターの情報ウィンドウを生成
        for (int i = 0; i < charaList.Count; i++)
        {
            // infoWindowRoots needs at least as many entries as there are characters.
            GameObject w = Utility.CreateGameObject(charaInfoWindow.gameObject, infoWindowRoots[i].transform);
            charaInfoWindowList.Add(w.GetComponent<CharacterInfoWindow>());
        }

        // 各キャラクターの経験値・レベルの情報を取得
        PlayerData playerData = UserData.GetPlayerData();
        for (int i = 0; i < charaInfoWindowList.Count; i++)
        {
            CharacterData characterData = raceResultScene.oldCharacterList[i];
            // Total experience so far: with expPerLevel 100, level 3 and exp 40, nowExp is 100 × 2
            // + 40 = 240; the gauge maximum passed below is levelMax × expPerLevel.
            int nowExp = characterData.master.expPerLevel * (characterData.level - 1) + characterData.exp;
            bool isLevelMax = characterData.level == characterData.master.levelMax;
            bool canEvo = characterData.master.evolutionLevel > 0;
            // The leader flag compares this index with the leader index of the selected team;
            // selectTeamId is 1-based, hence the minus one.
            bool isTraining = characterData.trainingCourseId > 0;

            // 各キャラクターのレベル情報を更新
            charaInfoWindowList[i].SetInfo(
                    characterData.name,
                    characterData.master.rarity,
                    i == playerData.team[playerData.selectTeamId - 1].leaderIndex,
                    characterData.level,
                    characterData.master.levelMax,
                    raceResultScene.PrevCharaData[i].exp,
                    characterData.master.expPerLevel,
                    nowExp,
                    characterData.master.levelMax * characterData.master.expPerLevel,
                    isTraining,
                    canEvo,
                    isLevelMax,
                    characterData.trainingEndTime
                );
        }

        // Waits one frame with createRoot still inactive before showing the characters.
        yield return null;

        //createRootを表示状態にする
        createRoot.gameObject.SetActive(true);

        // キャラクターをスキップ前提で登場
        for (int i = 0; i < charaList.Count; i++)
        {
            SkeletonGraphic skeleton = charaList[i];

            // Each character dashes at 1200 units per second towards its stand; MoveRight sets the
            // stay animation and then adds one to arrivedCount.
            StartCoroutine(raceResultScene.SetSkeletonAnimation(skeleton, "dash", true, true));
            StartCoroutine(MoveRight(skeleton, 1200f, charaStands[i].position, () =>
            {
                arrivedCount++;
            }));
        }

        // スキップの設定
        skipAction = delegate ()
        {
            // A skip during the entrance only raises Time.timeScale, which MoveRight's deltaTime
            // follows, so characters arrive sooner; the scale returns to 1 after the jumps.
            Time.timeScale = Game.Constants.RESULT_SKIP_SPEED;
        };

        // 全てのキャラクターが登場し終わっているか
        while (arrivedCount < charaList.Count)
        {
            yield return null;
        }

        // 登場キャラクターの数をリセット
        arrivedCount = 0;

        // ジャンプアニメーションでキャラクターが続けて登場
        for (int i = 0; i < charaList.Count; i++)
        {
            Animator skeletonAnimator = charaList[i].GetComponent<Animator>();
            // Root motion is off while the jump clips play and is switched back on before the exit
            // dash.
            skeletonAnimator.applyRootMotion = false;
            // num is 1-based, so character i plays RewardJump(i+1); only the first three have a
            // clip, and any further character just counts as arrived.
            StartCoroutine(JumpCharacter(charaList[i].GetComponentInChildren<SkeletonGraphic>(), i + 1));
        }

        // 全てのキャラクターのジャンプが終わるまで待機
        while (arrivedCount < charaList.Count)
        {
            yield return null;
        }

        // 登場キャラクターの数をリセット
        arrivedCount = 0;

        //経験値ゲージ演出のスキップ設定
        skipAction = delegate ()
        {
            isSkip = true;
        };

        // Reset whether or not the entrance was skipped.
        Time.timeScale = 1.0f;

        //キャラクター登場後0.5秒くらいは経験値ゲージ演出のスキップを有効にしない
        float startTime = Time.time;
        // Waits 0.5 s; a tap in that time sets isSkip and ends the wait early, and the flag is
        // cleared right after so it does not carry into the next wait.
        while (Time.time - startTime < 0.5f && !isSkip)
        {
            yield return null;
        }

        isSkip = false;
        skipAction = delegate ()
        {
            isSkip = true;
        };

        // Captured by the skip action below: once any window's CallSkip returns true, later calls
        // pass false so the sound is not requested again.
        bool playSe = true;

        //スキップ設定
        skipAction = delegate ()
        {
            for (int i = 0; i < charaInfoWindowList.Count; i++)
            {
                //現在のキャラクター情報
                CharacterData characterData = raceResultScene.oldCharacterList[i];
                //レース前のキャラクター情報
                CharacterData prevCharacterData = raceResultScene.PrevCharaData[i];

                //レース前の状態でMaxLvならスキップする
                bool isExpMax = prevCharacterData.exp >= (characterData.master.levelMax - characterData.level) * characterData.master.expPerLevel;

                // isExpMax uses the pre-race exp against the remaining levels: levelMax 10, level
                // 8 and expPerLevel 100 give 200, so a previous exp of 250 is treated as maxed and
                // skipped, like windows that gained nothing.
                if (!isExpMax && characterData.exp > prevCharacterData.exp)
                {
                    //Skipが正常に終了したらSEを止める
                    //Skip終了条件　最後の画面のスキップもしくは表示
                    bool isSkipEnd = charaInfoWindowList[i].CallSkip(characterData.exp - prevCharacterData.exp, playSe);
                    // CallSkip receives the gained amount (current exp minus pre-race exp).
                    if (isSkipEnd)
                    {
                        playSe = false;
                    }
                }

                // Set inside the loop, so with no windows the skip action leaves isSkip false.
                isSkip = true;
            }
        };

        //1秒スキップを受け付けない
        startTime = Time.time;
        // Waits up to 1 s; a tap here already runs CallSkip on the windows before the gauge
        // coroutines start.
        while (Time.time - startTime < 1.0f && !isSkip)
        {
            yield return null;
        }

        // The gauge loop below does not read isSkip; skipping during it goes through CallSkip in
        // skipAction.
        isSkip = false;

        //経験値ゲージを増加
        for (int i = 0; i < charaInfoWindowList.Count; i++)
        {
            //現在のキャラクター情報
            CharacterData character = raceResultScene.oldCharacterList[i];
            //レース前のキャラクター情報
            CharacterData prevCharacter = raceResultScene.PrevCharaData[i];

            //レース前の状態でMaxLvならスキップする
            bool isExpMax = prevCharacter.exp >= (character.master.levelMax - character.level) * character.master.expPerLevel;

            if (!isExpMax && character.exp > prevCharacter.exp)
            {
                //レベルもシームレスに上がるように経験値ゲージはコルーチンで
                yield return charaInfoWindowList[i].CallGainExpGauge(character.exp - prevCharacter.exp);
            }
        }

        skipAction = delegate ()
        {
            // From here on a tap opens all remaining boxes at once.
            skipTreasureOpen = true;
        };

        // Computed after the boxes have been laid out: a content width of 2000 at x 0 gives a
        // limit of -2000.
        autoScrollLimitX = -scrollContent.sizeDelta.x - scrollContent.localPosition.x;

        if (resultData.overItems.Count > 0)
        {
            // Shown when some reward items overflowed.
            overText.gameObject.SetActive(true);
        }

        // 宝箱の開封
        //宝箱は
        //描画開始位置を調整→演出開始
        //左右の矢印表示を出すかどうか判定
        //演出を終了させたか？
        for (int i = 0; i < treasureList.Count; i++)
        {
            //矢印演出が終われば、次の宝箱を演出
            if (i > needScrollTreasureCount - 1)
            {
                // From the seventh box (i = 6) onwards, the content scrolls left by one box before
                // each opening.
                scrollArrowLeft.enabled = true;

                //演出が終わるまで待つ
                yield return AutoScroll();
            }

            // A skip during the scroll stops before this box is opened.
            if (skipTreasureOpen)
            {
                break;
            }

            //宝箱が開く音を再生
            SoundPlayer.PlaySe(SoundConstants.SE_RESULT_TREASULE_OPEN, false);
            // Plays the box's open animation; the loop then waits 0.533 s unless skipped.
            treasureList[i].Open();

            //宝箱が開ききるまで待つ
            startTime = Time.time;
            while (Time.time - startTime < 0.533f && !skipTreasureOpen)
            {
                yield return null;
            }

            //宝箱が開ききるまでに、スキップしていなければアイテムを表示する
            treasureList[i].ShowItem();

            //表示し終わった宝箱をカウントから消す処理
            getTreasureCount = getTreasureCount - 1;
            // Counts down per opened box, so after a skip it holds the number of boxes never
            // opened.
            treasureCount.text = getTreasureCount.ToString();

            //一瞬待たずに連続して開く
            if (skipTreasureOpen)
            {
                // A box skipped mid-opening still shows its item and is counted before the loop
                // stops.
                break;
            }
        }

        skipAction = delegate ()
        {
            //何もしない
        };

        //スキップしていた場合
        if (skipTreasureOpen)
        {
            // スキップボタンを押したときに、残りの宝箱開封音をまとめて再生する
            if (getTreasureCount > 0)
            {
                // With 10 boxes and a skip while the third opens, the count is 7, so seven open
                // sounds play at the configured interval.
                StartCoroutine(PlaySkippedTreasureOpenSe(getTreasureCount));
            }

            for (int i = 0; i < treasureList.Count; i++)
            {
                //開封演出を終了させ、アイテムを表示
                treasureList[i].DeleteBoxImage();
                // Runs for every box, including those already opened, so every box image is
                // removed and every item shown.
                treasureList[i].ShowItem();
                treasureCount.text = 0.ToString();
            }

            if (treasureList.Count > needScrollTreasureCount)
            {
                Vector2 vec = scrollContent.anchoredPosition;
                vec.x = autoScrollLimitX;
                // Snaps the content to the leftmost position, as if auto-scroll had reached the
                // last box.
                scrollContent.anchoredPosition = vec;

                scrollArrowLeft.enabled = true;
                scrollArrowRight.enabled = false;
            }
        }

        //左右矢印
        if (treasureList.Count > needScrollTreasureCount)
        {
            // Manual horizontal scrolling is only enabled when there are more than six boxes.
            scrollRect.horizontal = true;
        }

        //説明文を表示する
        for (int i = 0; i < treasureList.Count; i++)
        {
            // Item descriptions become available only after the opening stage has finished or been
            // skipped.
            treasureList[i].GetItem().PermitDescription();
        }

        // Waits until the scene reports that a touch to continue has been accepted.
        while (!raceResultScene.AcceptTouchScreen())
        {
            yield return null;
        }

        //キャラクターをスキップ前提で下降
        for (int i = 0; i < charaList.Count; i++)
        {
            // Reverses the jumps; like the entrance, only the first three characters have a clip.
            StartCoroutine(DownCharacter(charaList[i].GetComponentInChildren<SkeletonGraphic>(), i + 1));
        }

        // 全てのキャラクターの下降が終わるまで待機
        while (arrivedCount < charaList.Count)
        {
            yield return null;
        }

        // 退場キャラクターの数をリセット
        arrivedCount = 0;

        // 右方向へ退場
        for (int i = 0; i < charaList.Count; i++)
        {
            SkeletonGraphic skeleton = charaList[i];
            // Root motion is switched back on for the exit dash, matching the entrance.
            skeleton.GetComponent<Animator>().applyRootMotion = true;

            StartCoroutine(raceResultScene.SetSkeletonAnimation(skeleton, "dash", true, true));
            StartCoroutine(MoveRight(skeleton, 1200, exitRoot.transform.position, () =>
            {
                arrivedCount++;
            }));
        }

        // すべてのキャラクターの退場が終わるまで待機
        while (arrivedCount < charaList.Count)
        {
            // After the last character reaches exitRoot, the scene is told to move to its next
            // state.
            yield return null;
        }

        // 退場キャラクターの数をリセット
        arrivedCount = 0;

        //次の状態へ遷移する
        raceResultScene.GotoNextState(this.gameObject);
    }

    /// <summary>未開封の宝箱開封音を再生する</summary>
    /// <param name="count">未開封の宝箱の数</param>
    private IEnumerator PlaySkippedTreasureOpenSe(int count)
    {
        for (int i = 0; i < count; i++)
        {
            // 宝箱オープンのSE
            SoundPlayer.PlaySe(SoundConstants.SE_RESULT_TREASULE_OPEN, false);
            // The interval is read from SettingMaster on every iteration.
            yield return new WaitForSeconds(SettingMaster.Get<float>("SKIPPED_TREASURE_OPEN_INTERVAL"));
        }
    }

    /// <summary>
    /// タップでスキップ
    /// </summary>
    private void Update()
    {
        // タップ
        if (Input.touchCount > 0)
        {
            // Only the first touch is checked, and while any finger is down mouse release is
            // ignored.
            if (Input.GetTouch(0).phase == TouchPhase.Ended)
            {
                skipAction.Invoke();
            }
        }
        // マウスクリック
        else if (Input.GetMouseButtonUp(0))
        {
            skipAction.Invoke();
        }

        // 影の座標修正
        if (shadowList.Count == charaList.Count && shadowList.Count > 0)
        {
            // Shadows follow their characters each frame once every character has its shadow.
            for (int i = 0; i < shadowList.Count; i++)
            {
                shadowList[i].transform.position = charaList[i].transform.position;
            }
        }
    }

    /// <summary>スクロール演出</summary>
    private IEnumerator AutoScroll()
    {
        Vector2 pos = scrollContent.anchoredPosition;

        // The goal is one box width plus layout spacing further left: from x -400 with width 200
        // and spacing 20, goalX is -620. The width comes from the rewardTreasure prefab field.
        float goalX = pos.x - (rewardTreasure.GetBoxImageWidth() + contentLayout.spacing);

        while (true)
        {
            yield return null;

            // スキップされた場合は演出を終了
            if (skipTreasureOpen)
            {
                // A skip abandons the scroll mid-way; ShowReward's skip branch then snaps the
                // content to the limit.
                yield break;
            }

            // Moves 600 units per second of scaled time.
            pos.x -= autoScrollSpeed * Time.deltaTime;
            
            // 左に行き過ぎないようにしつつ右矢印を隠す
            if (pos.x <= autoScrollLimitX)
            {
                // Checked before goalX, so reaching the last position also hides the right arrow.
                pos.x = autoScrollLimitX;
                scrollContent.anchoredPosition = pos;
                scrollArrowRight.enabled = false;

                break;
            }

            if (pos.x <= goalX)
            {
                pos.x = goalX;
                scrollContent.anchoredPosition = pos;
                break;
            }

            scrollContent.anchoredPosition = pos;
        }

        // スクロールの反発をなくす
        scrollRect.elasticity = 0;

        // Elasticity stays 0 for 0.15 s after stopping and is then set to 0.1.
        yield return new WaitForSeconds(0.15f);

        // スクロールの反発をもとに戻す
        scrollRect.elasticity = 0.1f;
    }

    /// <summary>選択された説明文以外を非表示にする</summary>
    /// <param name="selectBalloon">表示する説明文かどうかの判定に使う変数</param>
    public void DeleteTreasureItemName(GameObject selectBalloon)
    {
        // The selected balloon is skipped, not activated; only the others are hidden.
        foreach (GameObject b in desciptionBalloons)
        {
            if (selectBalloon == b)
            {
                continue;
            }

            b.gameObject.SetActive(false);
        }
    }

    /// <summary>ユーザビリティの向上のため左右の矢印を制御する</summary>
    public void OnChangeScrollRect()
    {
        //左右矢印を初期化
        scrollArrowRight.enabled = false;
        // Both arrows are recalculated from the content position on every scroll change.
        scrollArrowLeft.enabled = false;

        if (treasureList.Count > needScrollTreasureCount)
        {
            Vector2 vec = scrollContent.anchoredPosition;

            if (vec.x < autoScrollStartX)
            {
                // Left arrow when the content is left of where it started, right arrow while it
                // has not yet reached autoScrollLimitX.
                scrollArrowLeft.enabled = true;
            }
            if (vec.x > autoScrollLimitX)
            {
                scrollArrowRight.enabled = true;
            }
        }
    }

    #region 登場・退場アニメーション関連

    /// <summary>キャラクターが画面奥から順番に登場とジャンプ</summary>
    /// <param name="skeleton"></param>
    /// <param name="num"></param>
    private IEnumerator JumpCharacter(SkeletonGraphic skeleton, int num)
    {
        //キャラを画面の奥から順に登壇させる為のジャンプ演出
        if (1 <= num && num <= 3)
        {
            // Plays RewardJump1 to RewardJump3 through the scene and waits for it; arrivedCount
            // rises for any num.
            yield return raceResultScene.MoveAnimation(skeleton.GetComponent<Animator>(), "RewardJump" + num);
        }

        arrivedCount++;

        yield return null;
    }

    /// <summary>キャラクターが元の位置に降りるジャンプ</summary>
    /// <param name="skeleton"></param>
    /// <param name="num"></param>
    private IEnumerator DownCharacter(SkeletonGraphic skeleton, int num)
    {
        //キャラを元の位置に降ろす為のジャンプ演出
        if (1 <= num && num <= 3)
        {
            // Uses the RewardJumpDown1 to 3 clips; out-of-range numbers count as done immediately.
            yield return raceResultScene.MoveAnimation(skeleton.GetComponent<Animator>(), "RewardJumpDown" + num);
        }

        arrivedCount++;

        yield return null;
    }

    /// <summary>
    /// 右に Objectを動かす
    /// </summary>
    /// <param name="skeleton"></param>
    /// <param name="speed"></param>
    /// <param name="to"></param>
    /// <returns></returns>
    public IEnumerator MoveRight(SkeletonGraphic skeleton, float speed, Vector3 to, Action action = null)
    {
        // This local hides Component.transform, so the skeleton is moved, not this object.
        Transform transform = skeleton.transform;

        // Moves the skeleton along its own x axis by speed × deltaTime each frame until its world
        // x passes to.x, then snaps x exactly onto to.x.
        while (transform.position.x <= to.x)
        {
            float deltaTime = Time.deltaTime;

            transform.Translate(speed * deltaTime, 0, 0);

            yield return null;
        }

        Vector3 nowPos = skeleton.transform.position;
        nowPos.x = to.x;
        transform.position = nowPos;

        // The callback runs only after the stay animation coroutine has finished.
        yield return raceResultScene.SetSkeletonAnimation(skeleton, "stay", true, false);

        if (action != null)
        {
            action();
        }
    }

    /// <summary>キャラクター用キャンバスの距離をセット</summary>
    /// <param name="z">キャラクターウィンドウのZ座標</param>
    public void SetCharacterCanvasZ(float z)
    {
        // Called from ResultCharacter's jump animation event: 340 for upward jumps, 370 for
        // downward ones.
        CharacterCanvas.planeDistance = z;
    }
    #endregion

    /// <summary>スキップする</summary>
    /// <returns>bool 処理が実行されたかどうかを返す</returns>
    public bool OnEscape()
    {
        // Reports the escape as not handled while the scene is inactive or not in front.
        if (!raceResultScene.IsActiveAndFront())
        {
            return false;
        }

        skipAction();
        return true;
    }
}

/// <summary>アニメーションがフレーム単位で読み込めない場合の対策用スクリプト</summary>
public class ResultCharacter : MonoBehaviour
{
    /// <summary>
    /// In the shown use only showReward is set; showRank is null.
    /// </summary>
    private RaceResultShowRank showRank;
    private RaceResultShowReward showReward;
    private Animator animator;

    /// <summary>初期化</summary>
    /// <param name="showRank"> 結果報酬ランキング画面</param>
    /// <param name="showReward">結果報酬画面</param>
    public void Init(RaceResultShowRank showRank, RaceResultShowReward showReward)
    {
        this.showRank = showRank;
        this.showReward = showReward;

        animator = GetComponent<Animator>();
        // All characters are given the same controller, and clips that already have any event are
        // skipped, so each jump clip gets the event only once.
        AnimationClip[] clips = animator.runtimeAnimatorController.animationClips;

        // 追加したアニメーション情報を取得
        for (int i = 0; i < clips.Length; i++)
        {
            string name = clips[i].name;

            // ジャンプアニメーションの場合のみ以下のコードを実行
            if (name.Contains("Jump") && clips[i].events.Length == 0)
            {
                AnimationEvent jumpEvent = new AnimationEvent();
                // The event calls SetCharacterSurface on this component, 0.16 s into the clip,
                // with 0 for clips whose name contains "Down" and 1 for the others.
                jumpEvent.functionName = "SetCharacterSurface";
                // ジャンプの種類で分岐(降りる方が0,登る方が1)
                jumpEvent.intParameter = name.Contains("Down") ? 0 : 1;
                // 現状はフレーム数は012(3)で固定
                jumpEvent.time = 0.16f;
                clips[i].AddEvent(jumpEvent);
            }
        }
    }

    /// <summary>キャラクターのwindowを前後に入れ替えるイベントメソッド</summary>
    /// <param name="isFront"></param>
    public void SetCharacterSurface(int isFront)
    {
        // Each screen that is set receives the call: 1 for upward jumps gives distance 340,
        // anything else gives 370.
        if (showRank != null)
        {
            // 後方に立っているキャラは奥から登場する
            if (isFront == 1)
            {
                showRank.SetCharacterCanvasZ(340, false);
            }
            // 前方に立っているキャラは手前から登場する
            else
            {
                showRank.SetCharacterCanvasZ(370, true);
            }
        }

        if (showReward != null)
        {
            // 後方に立っているキャラは奥から登場する
            if (isFront == 1)
            {
                showReward.SetCharacterCanvasZ(340);
            }
            // 前方に立っているキャラは手前から登場する
            else
            {
                showReward.SetCharacterCanvasZ(370);
            }
        }
    }
}
