/*
 * Drives one player slot on the matching-wait screen: it creates the player's Spine avatar under
 * characterCreateRoot, fills the PlayerInfo panel, and toggles the wait view, the ready and auto
 * marks, the background sprite and a stamp image. Stamps are gated by enableStamp. SetStampSprite
 * builds viewStampAct and runs it at once only while stamps are enabled. Otherwise SetPlayer or
 * IEnumSetPlayer runs the pending action as soon as a player is set. SetDisnableStamp runs from
 * OnEnable and SetActiveTimer; it drops any pending stamp and takes a one-time snapshot of the
 * stamp's scale and alpha, which OnDisable writes back. IEnumSetPlayer is the coroutine path: it
 * destroys the previous avatar, waits several frames, and records the new avatar in a caller-owned
 * dictionary keyed by player number.
 */
namespace Arena
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Game.Sound;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// プレイヤー待ち画面用のキャラクターのWaitシーン
    /// </summary>
    public class MatchingWaitCharacter : MonoBehaviour
    {
        /// <summary>
        /// Parent transform for every avatar instantiated by SetPlayer and IEnumSetPlayer.
        /// </summary>
        [SerializeField]
        private Transform characterCreateRoot = null;

        [SerializeField]
        private List<GameObject> characterPrefabs = null;

        /// <summary>
        /// Dereferenced without a null check in Setup, SetPlayer, IEnumSetPlayer and Delete, so it
        /// has to be assigned.
        /// </summary>
        [SerializeField]
        private PlayerInfo playerInfo = null;

        /// <summary>
        /// Optional: Setup only calls connectTimer.Setup when this is assigned.
        /// </summary>
        [SerializeField]
        private ConnectTimer connectTimer = null;

        /// <summary>
        /// Waiting for others to show up!というPrefab
        /// </summary>
        [SerializeField]
        private GameObject waitViewRoot = null;

        /// <summary>
        /// Optional; only Delete touches it, and Delete only hides it.
        /// </summary>
        [SerializeField]
        private GameObject rank = null;

        [SerializeField]
        private GameObject playerNum = null;

        /// <summary>
        /// Target of SetBgDefault, SetBgRed and SetBgBlue, which swap in one of the three sprites
        /// below.
        /// </summary>
        [SerializeField]
        private Image bgImage = null;

        [SerializeField]
        private Sprite deaultBgSprite = null;

        [SerializeField]
        private Sprite redBgSprite = null;

        [SerializeField]
        private Sprite blueBgSprite = null;

        /// <summary>
        /// Optional, like autoMark: the setters return early when it is unassigned.
        /// </summary>
        [SerializeField]
        private GameObject readyMark = null;

        [SerializeField]
        private GameObject autoMark = null;

        /// <summary>
        /// スタンプを表示する為のIMAGE
        /// </summary>
        [SerializeField]
        private Image stampImage = null;

        /// <summary>
        /// スタンプを表示する前に呼び出すアクション
        /// </summary>
        private Action viewStampAct = null;

        /// <summary>
        /// スタンプを送れるかの制御
        /// </summary>
        private bool enableStamp = false;

        // 現在表示されているスタンプのID(-1で表示していない)
        [NonSerialized]
        public int nowStampId;

        /// <summary>
        /// Snapshot of the stamp image's local scale, taken on the first SetDisnableStamp that
        /// finds stampImage assigned; OnDisable writes it back.
        /// </summary>
        private Vector3 stampScale;

        /// <summary>
        /// Alpha from the same snapshot; OnDisable restores it and keeps the image's current RGB.
        /// </summary>
        private float stampAlpha;

        /// <summary>
        /// Ensures the snapshot is taken once, so later SetDisnableStamp calls cannot overwrite it
        /// with an animated scale or alpha. It also gates the restore in OnDisable.
        /// </summary>
        private bool isStampSet = false;

        /// <summary>
        /// このキャラクターで表示しているプレイヤーのオブジェクト
        /// </summary>
        private GameObject playerObj = null;

        /// <summary>
        /// このキャラクターで表示しているプレイヤーのオブジェクト
        /// </summary>
        public GameObject PlayerObj
        {
            // Only IEnumSetPlayer assigns playerObj, and only after its waits finish. SetPlayer
            // returns its avatar to the caller and never stores it here.
            get { return this.playerObj; }
        }

        /// <summary>
        /// プレイヤー情報をセットアップ
        /// </summary>
        /// <param name="isMine">自分の情報を見立てられたらtrue</param>
        /// <param name="isLockStamp">Readyスタンプを表示せずに維持し続けるならtrue</param>
        public void Setup(bool isMine = false, bool isLockStamp = false)
        {
            // Puts "-" into the name, rank and trophy texts.
            this.playerInfo.Setup();

            if (this.connectTimer != null) this.connectTimer.Setup();
            // The wait view stays hidden until SetActiveTimer shows it.
            if (this.waitViewRoot != null) this.waitViewRoot.SetActive(false);

            // With isLockStamp the method returns before the marks are cleared, so the ready and
            // auto marks keep whatever state they had.
            if (isLockStamp)
            {
                return;
            }

            this.SetActiveReadyMark(false);
            this.SetActiveAutoMark(false);
        }

        /// <summary>
        /// Timer.PrefabのSetActiveを行う
        /// UGUIコンポーネントじゃないと、親コンポーネントが、RectTransFormではないsetactiveが呼べないので
        /// 専用メソッドで対応
        /// </summary>
        public void SetActiveTimer()
        {
            // Unlike the other callers, this dereferences waitViewRoot without a null check. It
            // also disables stamps, so any stamp set after this call is queued until the next
            // SetPlayer.
            this.waitViewRoot.SetActive(true);
            this.SetDisnableStamp();
        }

        /// <summary>
        /// プレイヤーアバター生成
        /// </summary>
        public GameObject SetPlayer(string playerName, int rank, string trophyCount, GameObject charaObj = null, bool isTrophyRed = false, bool isReverse = false)
        {
            GameObject go = null;

            // With no charaObj, no avatar is created and null is returned, but the player info,
            // the wait view and the stamp gate are still updated below.
            if (charaObj != null)
            {
                go = Utility.CreateGameObject(charaObj, this.characterCreateRoot);

                // Synchronous path: it expects the prefab to already contain a SkeletonGraphic
                // with a usable AnimationState, whereas IEnumSetPlayer polls for both.
                Spine.Unity.SkeletonGraphic skeleton = go.transform.GetComponentInChildren<Spine.Unity.SkeletonGraphic>();

                skeleton.AnimationState.SetAnimation(0, "stay", true); // 最初から寝ていると体が透けている(スロットのBG背景が描写される。体を書き直すとどのみち透ける)のでとりあえずstay_blinkなしに差し替え

                if (isReverse)
                {
                    // Mirrors the avatar by passing -1 to Utility.SetLocalScaleX.
                    Utility.SetLocalScaleX(go.transform, -1);
                }
            }

            this.playerInfo.SetPlayer(playerName, rank, trophyCount, isTrophyRed);

            // Unity's bool conversion also treats a destroyed object as missing.
            if (this.waitViewRoot)
            {
                this.waitViewRoot.SetActive(false);
            }

            // Opens the stamp gate and replays the stamp queued by SetStampSprite while the gate
            // was closed. It is cleared after one run so it is not shown twice.
            this.enableStamp = true;
            if (this.viewStampAct != null)
            {
                this.viewStampAct();
                this.viewStampAct = null;
            }

            return go;
        }

        /// <summary>
        /// このプレイヤー情報を消す
        /// </summary>
        public void Delete()
        {
            // Only hides the rank and player-number objects and resets the text. The avatar, the
            // marks and the stamp are left untouched.
            if (this.rank != null)
            {
                this.rank.SetActive(false);
            }

            if (this.playerNum != null)
            {
                this.playerNum.SetActive(false);
            }

            this.playerInfo.Setup();
        }

        /// <summary>
        /// プレイヤーアバター生成(非同期版)
        /// </summary>
        public IEnumerator IEnumSetPlayer(string playerName, int rank, string trophyCount, Dictionary<int, GameObject> createdCharacters, int playerNum, GameObject charaObj = null, bool isTrophyRed = false, bool isReverse = false)
        {
            GameObject go = null;

            // すでに存在している場合は削除
            if (this.playerObj != null)
            {
                // Destroy takes effect at the end of the frame, which is why the creation below
                // first yields two frames.
                Destroy(this.playerObj);
                this.playerObj = null;
            }

            if (charaObj != null)
            {
                // 最初のフレームでチャンスを作ってもらいオブジェクトが破棄された状態を担保する
                yield return null;
                yield return null;

                // ここからクリエイトの許可
                while (true)
                {
                    // Retries instantiation every frame until Utility.CreateGameObject returns an
                    // object.
                    go = Utility.CreateGameObject(charaObj, this.characterCreateRoot);

                    if (go != null)
                    {
                        // 元々あるそこにしかいないキャラはオーバーライド
                        if (createdCharacters.ContainsKey(playerNum))
                        {
                            // Overwrites this player number's entry; the object previously stored
                            // there is not destroyed here.
                            createdCharacters[playerNum] = go;
                        }
                        else
                        {
                            createdCharacters.Add(playerNum, go);
                        }
                        break;
                    }

                    yield return null;
                }

                Spine.Unity.SkeletonGraphic skeleton;

                // Polls each frame until a SkeletonGraphic exists somewhere under the new avatar.
                while (true)
                {
                    skeleton = go.transform.GetComponentInChildren<Spine.Unity.SkeletonGraphic>();

                    if (skeleton != null)
                    {
                        break;
                    }
                    yield return null;
                }

                // アニメーションの設定は1F待つ
                yield return null;

                // SetAnimation below needs a non-null AnimationState, so this polls each frame
                // until the skeleton has built one.
                while (true)
                {
                    if (skeleton.AnimationState != null)
                    {
                        break;
                    }
                    yield return null;
                }

                skeleton.AnimationState.SetAnimation(0, "stay", true); // 最初から寝ていると体が透けている(スロットのBG背景が描写される。体を書き直すとどのみち透ける)のでとりあえずstay_blinkなしに差し替え

                yield return null; // Setupを待つ

                if (isReverse)
                {
                    Utility.SetLocalScaleX(go.transform, -1);
                }
            }

            // Reached with go still null when charaObj is null, so the texts are set even without
            // an avatar.
            this.playerInfo.SetPlayer(playerName, rank, trophyCount, isTrophyRed);

            if (this.waitViewRoot)
            {
                this.waitViewRoot.SetActive(false);
            }

            // Same stamp replay as in SetPlayer, but here it runs only after all the frame waits.
            this.enableStamp = true;

            if (this.viewStampAct != null)
            {
                this.viewStampAct();
                this.viewStampAct = null;
            }

            // Stored only at the very end; while the coroutine is waiting, PlayerObj reads null.
            // When charaObj is null it stays null, because the previous avatar was already
            // destroyed.
            this.playerObj = go;
        }

        /// <summary>
        /// スタンプのイメージを差し替える
        /// </summary>
        /// <param name="spriteId">スタンプのId</param>
        /// <param name="sprite">スタンプの画像</param>
        /// <param name="stampDeleteAct">スタンプ削除アクション</param>
        public void SetStampSprite(int spriteId, Sprite sprite, Action stampDeleteAct = null)
        {
            // スタンプ実行
            this.viewStampAct = () =>
                {
                    // Moves the stamp one position later among its siblings, which draws it over
                    // the sibling it passes. Repeated stamps keep moving it until it is last.
                    this.stampImage.transform.SetSiblingIndex(this.stampImage.transform.GetSiblingIndex() + 1);

                    // 表示するスタンプ
                    this.stampImage.enabled = true;
                    this.stampImage.sprite = sprite;

                    this.stampImage.GetComponent<Animator>().Play("None");
                    this.stampImage.GetComponent<Animator>().Play("Create");

                    // The stamp sound plays each time the stamp is actually shown, not when it is
                    // queued.
                    SoundPlayer.PlaySe(SoundConstants.SE_FARM_STAMP, false);
                };

            // 送れない状況ならスタンプを実行する処理を待つ
            if (this.enableStamp)
            {
                // When stamps are enabled the action runs now and is cleared. Otherwise it waits
                // for SetPlayer or IEnumSetPlayer. A newer call replaces the pending action, so
                // only the latest stamp appears, and SetDisnableStamp discards it.
                this.viewStampAct();
                this.viewStampAct = null;
            }
        }

        /// <summary>
        /// スタンプを全て削除
        /// </summary>
        public void DeleteStampSprite()
        {
            // Only hides the image. The stamp gate and any pending stamp action are left as they
            // are.
            this.nowStampId = -1;
            this.stampImage.enabled = false;
        }

        /// <summary>
        /// 背景をデフォルトのものにする
        /// </summary>
        public void SetBgDefault()
        {
            // Each background setter only swaps bgImage's sprite; bgImage is not null-checked.
            this.bgImage.sprite = this.deaultBgSprite;
        }

        /// <summary>
        /// 背景を赤のものにする
        /// </summary>
        public void SetBgRed()
        {
            this.bgImage.sprite = this.redBgSprite;
        }

        /// <summary>
        /// 背景を青のものにする
        /// </summary>
        public void SetBgBlue()
        {
            this.bgImage.sprite = this.blueBgSprite;
        }

        /// <summary>
        /// READYをオン、オフにします。
        /// </summary>
        /// <param name="b">表示したい時はtrue</param>
        public void SetActiveReadyMark(bool b)
        {
            if (this.readyMark == null)
            {
                return;
            }

            // Skips SetActive when the mark is already in the requested state.
            if (this.readyMark.activeSelf == b)
            {
                return;
            }

            this.readyMark.SetActive(b);
        }

        public void SetActiveAutoMark(bool b)
        {
            if (this.autoMark == null)
            {
                return;
            }

            // Unlike SetActiveReadyMark, this calls SetActive without first comparing to
            // activeSelf.
            this.autoMark.SetActive(b);
        }

        /// <summary>
        /// スタンプをできない状態に戻す
        /// </summary>
        public void SetDisnableStamp()
        {
            // stampImage is optional here; the gate flags below are reset even when it is missing.
            if (this.stampImage != null)
            {
                this.stampImage.enabled = false;
                this.stampImage.sprite = null;
                // The snapshot happens only once, normally on the first OnEnable, before any stamp
                // animation has run.
                if (!this.isStampSet)
                {
                    this.stampScale = this.stampImage.transform.localScale;
                    this.stampAlpha = this.stampImage.color.a;
                    this.isStampSet = true;
                }
            }

            // Closes the gate, marks no stamp shown (-1) and discards any queued stamp.
            this.enableStamp = false;
            this.nowStampId = -1;
            this.viewStampAct = null;
        }

        private void OnEnable()
        {
            // Every enable starts with stamps disabled; they stay disabled until a player is set.
            this.SetDisnableStamp();
        }

        private void OnDisable()
        {
            // isStampSet only becomes true when stampImage was assigned, so the dereference below
            // has an object to work on.
            if (this.isStampSet)
            {
                this.stampImage.transform.localScale = this.stampScale;
                this.stampImage.color = new Color(this.stampImage.color.r, this.stampImage.color.g, this.stampImage.color.b, this.stampAlpha);
            }
        }
    }
}
