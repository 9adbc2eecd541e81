/*
 * Runs the gacha result screen. It reads the draw response stored in UserData's gacha data and
 * reveals each result slot through its own Animator, using a state machine that steps once per
 * frame. After the last slot it handles soul conversion and plus counts, then refreshes the gacha
 * list and its execution buttons for another draw. Init sets Load, and Update waits for the frame
 * animation before Load lays out the slots. gachaData.emissionsCount is the shared cursor of the
 * slot being revealed: Update and MoveResultSkip advance it, and Load reads it again. New
 * characters hand control out through onPickup, Fire1 taps or OnClickSkip jump ahead, and draw
 * requests run as coroutines that store the response and call onNext.
 */
using Base.Ui;
using Base.Util;
using Gacha;
using Game.Core.Data;
using Game.Core.Net;
using Spine;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Game.Sound;
using Game.Util;


namespace GachaResult
{
    /// <summary>
    /// Implements IEscapeHandler so an escape press is forwarded to the skip button through
    /// OnEscape.
    /// </summary>
    public class GachaResultController : MonoBehaviour, IEscapeHandler
    {
        /// <summary>
        /// Steps that Update switches on. Ready, PickUp and Skip do nothing there. Load waits for
        /// the frame animation. Appear, Open, Wait and Result walk the slots, and Convert, Soul and
        /// Plus run after the last slot. OneItem is a value Load sets and then replaces with
        /// Appear, and End stops Update after SetGachaList.
        /// </summary>
        public enum State
        {
            Ready,
            Appear,
            Open,
            PickUp,
            Wait,
            Result,
            Convert,
            Soul,
            Plus,
            Skip,
            OneItem,
            Load,
            End
        }

        private const int SE_DECIDE = 1;
        private const int SE_CAUTION = 3;
        private const int SE_GACHABOX_OPEN = 84;

        /// <summary>
        /// Parallel to emissionAnimators and indexed by result slot: emissionAnimators[i] animates
        /// emissionIcons[i]. Init indexes the animators by the icon count, so that array must be at
        /// least as long.
        /// </summary>
        [SerializeField]
        private EmissionsIcon[] emissionIcons;
        [SerializeField]
        private Animator[] emissionAnimators;
        [SerializeField]
        private GameObject gachaTopButton;
        [SerializeField]
        private GameObject gachaWindow;
        [SerializeField]
        private SoulConversion soulChange;
        [SerializeField]
        private GachaExecutionConfirmation gachaExecutionConfirmation;
        [SerializeField]
        private ItemShortage itemShortage;
        [SerializeField]
        private DiamondShortage diamondShortage;
        [SerializeField]
        private GameObject endPeriod;
        [SerializeField]
        private ExecutionButton leftExecutionButton;
        [SerializeField]
        private ExecutionButton rightExecutionButton;
        [SerializeField]
        private Text remainingNumberText;
        [SerializeField]
        private GameObject remainingNumberWindow;
        [SerializeField]
        private Transform target;
        [SerializeField]
        private GameObject touchScreen;
        [SerializeField]
        private GameObject frame;
        [SerializeField]
        private Button ButtonSkip;
        [SerializeField]
        private Text OverFlowText;
        [SerializeField]
        private Button skipButton;

        private int openHash;
        private int openafterWait;
        private int openbefore;
        private Vector3 leftLocalPosition;
        private Vector3 rightLocalPosition;
        /// <summary>
        /// Supplied by Init. onNext runs after a successful draw, onPickup when a new character is
        /// reached, and onGachaTop when the expired-gacha message box is answered with button 0.
        /// </summary>
        private Action onNext;
        private Action onPickup;
        private Action onGachaTop;
        /// <summary>
        /// Set once a tap skip or pickup has taken effect, so MoveResultSkip and the Soul state
        /// ignore further taps. SetEnd clears it, and so does each slot that Open or Wait starts.
        /// </summary>
        private bool isSkip;
        private SkeletonGraphic[] skeletonGraphics;
        /// <summary>
        /// Per-slot soul objects handed to soulChange, sized to the icon count in Awake. The entry
        /// is null wherever that result was not converted.
        /// </summary>
        private GameObject[] souls;
        private ExecutionButtonInfo[] executionButtonInfos;
        /// <summary>
        /// Remaining draw count from the gacha list, kept as text. Init resets it to "0", and the
        /// values "0" and "-1" hide the remaining-count window.
        /// </summary>
        private string limitNum;
        /// <summary>
        /// Time.time when an item or converted result began opening. Open advances 0.5 s after it,
        /// and inActiveEgg hides the egg 0.2 s after it.
        /// </summary>
        private float startTime;

        private State state = State.Ready;

        /// <summary>
        /// Button asset loader created by StartLoadBundles and kept here so OnDisable can dispose
        /// it.
        /// </summary>
        private AssetLoader loader;

        /// <summary>
        /// Caches the buttons' scene positions because the one-button layout moves the left button
        /// to x = 0 and the two-button layout restores them. The state hashes include the layer
        /// prefix because Update compares them with fullPathHash.
        /// </summary>
        void Awake()
        {
            leftLocalPosition = leftExecutionButton.transform.localPosition;
            rightLocalPosition = rightExecutionButton.transform.localPosition;
            openafterWait = Animator.StringToHash("Base Layer.openafter_wait");
            openbefore = Animator.StringToHash("Base Layer.open_before");
            skeletonGraphics = GetComponentsInChildren<SkeletonGraphic>(true);
            souls = new GameObject[emissionIcons.Length];
        }

        void OnEnable()
        {
            // Re-enabling resets to Ready unless control left through onPickup (PickUp) or a tap
            // skip (Skip); Load reads those two states to choose how the cursor slot is shown.
            if(state != State.PickUp && state!= State.Skip)
            {
                state = State.Ready;
            }
        }

        /// <summary>
        /// Clears the previous run's buttons, windows and slots, then sets Load so Update waits for
        /// the frame animation and calls Load. Update does nothing in Ready, so a reveal only
        /// starts after this call.
        /// </summary>
        public void Init(Action onNext, Action onPickup, Action onGachaTop)
        {
            limitNum = "0";
            executionButtonInfos = null;
            this.onNext = onNext;
            this.onPickup = onPickup;
            this.onGachaTop = onGachaTop;
            gachaTopButton.SetActive(false);
            soulChange.gameObject.SetActive(false);
            gachaWindow.SetActive(false);
            isSkip = false;
            touchScreen.SetActive(true);
            // Every slot starts hidden with its animator off; Load re-enables only the slots that
            // have results.
            for (int i = 0; i < emissionIcons.Length; ++i)
            {
                emissionAnimators[i].enabled = false;
                emissionIcons[i].gameObject.SetActive(false);
            }
            state = State.Load;
        }

        /// <summary>
        /// Lays out every slot around the cursor gachaData.emissionsCount and picks the next state.
        /// It returns at once when no draw response is stored, and slots past results.Length are
        /// hidden.
        /// </summary>
        public void Load()
        {
            GachaData gachaData = UserData.GetGachaData();
            if (gachaData.gachaDrawResponse == null)
            {
                return;
            }

            GachaResultData[] results = gachaData.gachaDrawResponse.results;

            // Every slot has already been revealed, so all of them are shown opened and the flow
            // goes straight to SetEnd.
            if (gachaData.emissionsCount >= results.Length)
            {
                for (int i = 0; i < emissionIcons.Length; ++i)
                {
                    if (i < results.Length)
                    {
                        // A result counts as new when flg_convert is missing or "0"; any other
                        // value marks it as converted to a soul.
                        bool isNew = results[i].flg_convert == null || results[i].flg_convert == "0";
                        // Results of kind "1" are set up as items with item_id and data_num; every
                        // other kind is looked up as a character.
                        if (results[i].kind == "1")
                        {
                            emissionIcons[i].SetupItem(StringUtil.ToInt(results[i].item_id), StringUtil.ToInt(results[i].data_num));
                        }
                        else
                        {
                            string characterID = results[i].character_id;
                            // A character missing from the response's characters map gets no
                            // setup, but its slot is still shown.
                            if (gachaData.gachaDrawResponse.characters.ContainsKey(characterID))
                            {
                                var character = gachaData.gachaDrawResponse.characters[characterID];
                                int plus = 0;
                                int dupValue = 0;

                                // plus and duplicate_value default to 0 when absent, and plus is
                                // only parsed when it is not "0".
                                if (results[i].plus != null && results[i].plus != "0")
                                {
                                    plus = StringUtil.ToInt(results[i].plus);
                                }

                                if (results[i].duplicate_value != null)
                                {
                                    dupValue = StringUtil.ToInt(results[i].duplicate_value);
                                }

                                emissionIcons[i].SetupCharacter(new CharacterMaster(character), StringUtil.ToInt(characterID), isNew, plus, dupValue);
                                emissionIcons[i].SetNewPlusNum();
                            }
                        }
                        emissionIcons[i].gameObject.SetActive(true);
                        emissionAnimators[i].enabled = true;
                        emissionIcons[i].eggInactive();
                        emissionAnimators[i].Play("openafter_wait");
                    }
                    else
                    {
                        emissionIcons[i].gameObject.SetActive(false);
                    }
                }
                SetEnd();
            }
            else
            {
                // Partial reveal: slots before the cursor are shown opened, the cursor slot is
                // prepared, and later slots play open_before.
                for (int i = 0; i < emissionIcons.Length; ++i)
                {
                    if (i < results.Length)
                    {
                        bool isNew = results[i].flg_convert == null || results[i].flg_convert == "0";
                        bool viewPlus = false;
                        if (results[i].kind == "1")
                        {
                            emissionIcons[i].SetupItem(StringUtil.ToInt(results[i].item_id), StringUtil.ToInt(results[i].data_num));
                        }
                        else
                        {
                            string characterID = results[i].character_id;
                            if (gachaData.gachaDrawResponse.characters.ContainsKey(characterID))
                            {
                                var character = gachaData.gachaDrawResponse.characters[characterID];
                                int plus = 0;
                                int dupValue = 0;

                                if (results[i].plus != null && results[i].plus != "0")
                                {
                                    plus = StringUtil.ToInt(results[i].plus);
                                }

                                if (results[i].duplicate_value != null)
                                {
                                    dupValue = StringUtil.ToInt(results[i].duplicate_value);
                                }

                                emissionIcons[i].SetupCharacter(new CharacterMaster(character), StringUtil.ToInt(characterID), isNew, plus, dupValue);
                                viewPlus = true;
                            }
                        }
                        emissionIcons[i].gameObject.SetActive(true);
                        emissionAnimators[i].enabled = true;
                        // At the cursor, after a pickup or skip or with a single result, an item
                        // replays open_before and marks OneItem. A character in that case is shown
                        // opened, stays PickUp or otherwise becomes Skip. In every other case the
                        // cursor plays open_before for the normal Appear flow.
                        if (i == gachaData.emissionsCount)
                        {
                            if (state == State.PickUp || state == State.Skip || results.Length <= 1)
                            {
                                if (results[i].kind == "1")
                                {
                                    emissionAnimators[i].Play("open_before");
                                    state = State.OneItem;
                                }
                                else
                                {
                                    emissionAnimators[i].Play("openafter_wait");
                                    if (state == State.PickUp)
                                    {
                                        state = State.PickUp;
                                    }
                                    else
                                    {
                                        state = State.Skip;
                                    }
                                }
                            }
                            else
                            {
                                emissionAnimators[i].Play("open_before");
                            }
                        }
                        else if (i <= gachaData.emissionsCount)
                        {
                            emissionIcons[i].eggInactive();
                            emissionAnimators[i].Play("openafter_wait");
                            if (viewPlus)
                            {
                                emissionIcons[i].SetNewPlusNum();
                            }
                        }
                        else
                        {
                            emissionAnimators[i].Play("open_before");
                        }
                    }
                    else
                    {
                        emissionIcons[i].gameObject.SetActive(false);
                    }
                }

                // PickUp and Skip both continue in Wait with taps blocked until the cursor's
                // openafter_wait clip finishes. OneItem restarts the timer and enters Appear, and
                // anything else also enters Appear.
                if (state == State.PickUp)
                {
                    state = State.Wait;
                    isSkip = true;
                }
                else if (state == State.Skip)
                {
                    state = State.Wait;
                    isSkip = true;
                }
                else if (state == State.OneItem)
                {
                    startTime = Time.time;
                    state = State.Appear;
                    isSkip = false;
                }
                else
                {
                    state = State.Appear;
                }
            }
            // The skip button is always made visible but is interactive only while unrevealed
            // slots remain.
            if (emissionIcons.Length > 0 && gachaData.emissionsCount < results.Length)
            {
                ButtonSkip.gameObject.SetActive(true);
                ButtonSkip.interactable = true;
            }
            else
            {
                ButtonSkip.gameObject.SetActive(true);
                ButtonSkip.interactable = false;
            }
        }
        /// <summary>
        /// Hides the cursor slot's egg once 0.2 s have passed since startTime. Open and Wait call
        /// this every frame, so it takes effect on the first frame past that point.
        /// </summary>
        void inActiveEgg()
        {
            GachaData gachaData = UserData.GetGachaData();
            if (Time.time - startTime >= 0.2f)
            {
                emissionIcons[gachaData.emissionsCount].eggInactive();
            }
        }
        /// <summary>
        /// Each frame, runs the current state's step against the stored draw response; with no
        /// response stored it does nothing.
        /// </summary>
        void Update()
        {
            GachaData gachaData = UserData.GetGachaData();

            if (gachaData.gachaDrawResponse == null)
            {
                return;
            }

            GachaResultData[] results = gachaData.gachaDrawResponse.results;

            // Normalizes the cursor: a single result is pinned to slot 0, and a ten-result draw
            // whose cursor reached 10 is held at 9. Other lengths are only clamped by count below.
            if (state != State.Ready && state != State.Load)
            {
                if (results.Length == 1)
                {
                    gachaData.emissionsCount = 0;
                }
                else if (results.Length == 10)
                {
                    if (gachaData.emissionsCount == 10)
                    {
                        gachaData.emissionsCount = 9;
                    }
                }
            }

            // Clamps the animator index; for example, a cursor of 12 with 10 animators reads
            // animator 9.
            int count = gachaData.emissionsCount >= emissionAnimators.Length ? emissionAnimators.Length - 1 : gachaData.emissionsCount;

            Animator emissionAnimator = emissionAnimators[count];
            // Once the cursor passes the last result, the skip button is disabled on every frame.
            if(emissionIcons.Length > 0 && gachaData.emissionsCount >= results.Length)
            {
                ButtonSkip.interactable = false;
            }
            switch (state)
            {
                case State.Load:
                    // Waits until the frame animation's normalizedTime reaches 1 before laying out
                    // the slots.
                    Animator frameAnimator = frame.GetComponent<Animator>();
                    if (frameAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1)
                    {
                        return;
                    }
                    Load();
                    break;
                case State.Appear:
                    AnimatorStateInfo animatorAppear = emissionAnimator.GetCurrentAnimatorStateInfo(0);
                    // When the cursor's open_before clip has finished, items and converted results
                    // trigger beforeWait and start the timed Open. A new character instead
                    // disables skipping, hands off through onPickup and parks in PickUp.
                    if (animatorAppear.fullPathHash == openbefore && animatorAppear.normalizedTime >= 1)
                    {
                        SoundPlayer.PlaySe(SE_GACHABOX_OPEN, false);
                        if (results[gachaData.emissionsCount].kind == "1")
                        {
                            emissionAnimators[gachaData.emissionsCount].SetTrigger("beforeWait");
                            startTime = Time.time;
                            state = State.Open;
                        }
                        else if(results[gachaData.emissionsCount].flg_convert != null && results[gachaData.emissionsCount].flg_convert != "0")
                        {
                            emissionAnimators[gachaData.emissionsCount].SetTrigger("beforeWait");
                            startTime = Time.time;
                            state = State.Open;
                        }
                        else
                        { 
                            ButtonSkip.interactable = false;
                            onPickup();
                            state = State.PickUp;
                        }
                    }
                    break;
                //開封を開始してから次のアイテムに行くまで
                case State.Open:
                    // A tap handled by MoveResultSkip replaces this frame's timed advance.
                    if (!MoveResultSkip())
                    {
                        inActiveEgg();
                        // 0.5 s after opening, the cursor moves on. Past the last result SetEnd
                        // runs; otherwise the next slot is enabled and plays open_before for
                        // Appear.
                        if (Time.time - startTime >= 0.5f)
                        {
                            gachaData.emissionsCount++;

                            if (gachaData.emissionsCount >= results.Length)
                            {
                                SetEnd();
                            }
                            else
                            {
                                int count2 = gachaData.emissionsCount;
                                emissionAnimators[count2].enabled = true;
                                emissionIcons[count2].gameObject.SetActive(true);
                                emissionAnimators[count2].Play("open_before");
                                state = State.Appear;
                                isSkip = false;
                            }
                        }
                    }
                    break;
                //開封済みのアイテムを待機
                case State.Wait:
                    if (!MoveResultSkip())
                    {
                        inActiveEgg();
                        AnimatorStateInfo animatorWait = emissionAnimator.GetCurrentAnimatorStateInfo(0);
                        // Same advance as Open, but timed by the cursor's openafter_wait clip
                        // finishing instead of by startTime.
                        if (animatorWait.fullPathHash == openafterWait && animatorWait.normalizedTime >= 1)
                        {
                            gachaData.emissionsCount++;
                            if (gachaData.emissionsCount >= results.Length)
                            {
                                SetEnd();
                            }
                            else
                            {
                                int count2 = gachaData.emissionsCount;
                                emissionAnimators[count2].enabled = true;
                                emissionIcons[count2].gameObject.SetActive(true);
                                emissionAnimators[count2].Play("open_before");
                                state = State.Appear;
                                isSkip = false;
                            }
                        }
                    }
                    break;
                case State.Result:
                    // Entered from MoveResultSkip with the cursor on the last slot; when that clip
                    // ends, the cursor moves past the end and SetEnd runs.
                    AnimatorStateInfo animatorResult = emissionAnimator.GetCurrentAnimatorStateInfo(0);
                    if (animatorResult.fullPathHash == openafterWait && animatorResult.normalizedTime >= 1)
                    {
                        gachaData.emissionsCount++;
                        SetEnd();
                    }
                    break;
                //SoulConvert表示中
                case State.Soul:
                    // SetEnd clears isSkip, so this waits for exactly one tap. The tap ends every
                    // soul effect and counts slots whose viewPlusNum is true, choosing Plus when
                    // any exist and the gacha list otherwise.
                    if (!isSkip)
                    {
                        if (Input.GetButtonDown("Fire1"))
                        {
                            SoundPlayer.PlaySe(SE_DECIDE, false);
                            //魂の表示を全て切る
                            int count2 = 0;
                            for (int i = 0; i < results.Length; ++i)
                            {
                                if (results[i].flg_convert != null && results[i].flg_convert != "0")
                                {
                                    emissionIcons[i].EndSoul();
                                }
                                if (emissionIcons[i].viewPlusNum())
                                {
                                    count2++;
                                }
                            }
                            soulChange.gameObject.SetActive(false);
                            //Plus表示状態へ、Plusが無ければ終了状態
                            if (count2 == 0)
                            {
                                SetGachaList();
                                isSkip = true;
                            }
                            else
                            {
                                state = State.Plus;
                            }
                        }
                    }
                    break;
                case State.Convert:
                    // On tap, collects each converted slot's soul object by slot index and turns
                    // off that slot's animator. The count, objects and soul_convert value go to
                    // soulChange, whose first callback sends every soul toward target. For
                    // example, flg_convert values "0","2","0","1" give souls [null, soul1, null,
                    // soul3] and a count of 2.
                    if (Input.GetButtonDown("Fire1"))
                    {
                        //魂の数カウント&配列にセットしておく
                        int count2 = 0;
                        // Cleared first so objects from an earlier run don't remain in slots that
                        // are not converted now.
                        for(int i = 0; i < souls.Length; ++i)
                        {
                            souls[i] = null;
                        }
                        for (int i = 0; i < results.Length; ++i)
                        {
                            if (results[i].flg_convert != null && results[i].flg_convert != "0")
                            {
                                emissionAnimators[i].enabled = false;
                                emissionIcons[i].SetSoul(StringUtil.ToInt(results[i].flg_convert));
                                souls[i] = emissionIcons[i].GetSoul().gameObject;
                                count2++;
                            }
                        }
                        soulChange.Init(count2, souls, StringUtil.ToInt(gachaData.gachaDrawResponse.soul_convert), () => {
                            //魂の演出開始
                            for (int i = 0; i < results.Length; ++i)
                            {
                                if (results[i].flg_convert != null && results[i].flg_convert != "0")
                                {
                                    emissionIcons[i].StartSoul(target);
                                }
                            }
                        }, () => {
                        });
                        //Soul表示状態へ
                        state = State.Soul;
                        // The overflow text appears only when item_overflow has this key with a
                        // value other than "0"; the Plus state hides it again.
                        if (gachaData.gachaDrawResponse.item_overflow != null
                            && gachaData.gachaDrawResponse.item_overflow.ContainsKey("800501")
                            && gachaData.gachaDrawResponse.item_overflow["800501"] != "0")
                        {
                            OverFlowText.gameObject.SetActive(true);
                        }
                    }
                    break;
                case State.Plus:
                    // Any tap here leads on to the gacha list.
                    if (Input.GetButtonDown("Fire1"))
                    {
                        OverFlowText.gameObject.SetActive(false);
                        SoundPlayer.PlaySe(SE_DECIDE, false);
                        SetGachaList();
                    }
                break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Reinitializes every Spine graphic so its skeleton is rebuilt when the screen returns,
        /// and disposes the button asset loader. skeletonGraphics is fetched here if Awake has not
        /// filled it.
        /// </summary>
        void OnDisable()
        {
            if (skeletonGraphics == null)
            {
                skeletonGraphics = GetComponentsInChildren<SkeletonGraphic>(true);
            }

            for (int i = 0; i < skeletonGraphics.Length; i++)
            {
                skeletonGraphics[i].Initialize(true);
            }

            if (loader != null)
            {
                loader.Dispose();
                loader = null;
            }
        }

        /// <summary>
        /// Opens the confirmation dialog. On confirm, it hides the dialog and the list window and
        /// runs ConnectGachaDraw with the outer button info, passing any exception thrown by the
        /// coroutine to BaseSystem.HandlingException.
        /// </summary>
        void OnClickExecutionButton(ExecutionButtonInfo executionButtonInfo)
        {
            gachaExecutionConfirmation.Open(executionButtonInfo, (executionButtonInfo0) =>
            {
                gachaExecutionConfirmation.gameObject.SetActive(false);
                InactiveGachaWindow();
                CoroutineUtil.StartThrowingCoroutine(this, ConnectGachaDraw(executionButtonInfo), (e) =>
                {
                    BaseSystem.HandlingException(e);
                });
            }, null);
        }
        //実行ボタンでGacha実行するのでgacha_topには戻れない
        public void InactiveGachaWindow()
        {
            gachaTopButton.SetActive(false);
            gachaWindow.SetActive(false);
        }

        /// <summary>
        /// Any result with flg_convert other than null or "0" sends the screen to Convert, which
        /// waits for a tap; otherwise it goes straight to the gacha list. isSkip is cleared so the
        /// Soul state will accept its tap.
        /// </summary>
        void SetEnd()
        {
            bool isSoul = false;
            GachaData gachaData = UserData.GetGachaData();
            GachaResultData[] results = gachaData.gachaDrawResponse.results;
            for(int i = 0; i < results.Length; ++i)
            {
                if (results[i].flg_convert != null && results[i].flg_convert != "0")
                {
                    isSoul = true;
                    break;
                }
            }
            if (isSoul)
            {
                isSkip = false;
                state = State.Convert;
            }
            else
            {
                SetGachaList();
            }
            ButtonSkip.interactable = false;
        }

        /// <summary>
        /// pickupCharacterLoader is disposed without a null check, so it must be set whenever this
        /// runs. Setting End keeps Update from reaching this path a second time.
        /// </summary>
        void SetGachaList()
        {
            touchScreen.SetActive(false);
            GachaData gachaData = UserData.GetGachaData();
            gachaData.pickupCharacterLoader.Dispose();
            gachaData.pickupCharacterLoader = null;
            StartCoroutine(ConnectGachaList());
            state = State.End;
        }

        /// <summary>
        /// Handles one Fire1 tap while isSkip is clear. It opens every slot through the cursor,
        /// plus later items and converted results, and stops at the next new character. That
        /// character becomes the cursor, plays open_before and goes out through onPickup in state
        /// Skip. Returns true only when no new character remained, after moving the cursor to the
        /// last slot and entering Result. Example: ten results, cursor 2, slots 3–4 items and slot
        /// 5 new gives slots 0–4 opened, cursor 5 and a return of false.
        /// </summary>
        bool MoveResultSkip()
        {
            if (!isSkip)
            {
                if (Input.GetButtonDown("Fire1"))
                {
                    GachaData gachaData = UserData.GetGachaData();
                    GachaResultData[] results = gachaData.gachaDrawResponse.results;

                    SoundPlayer.PlaySe(SE_DECIDE, false);

                    int count = 0;
                    // The loop runs from slot 0 up to the next new character. When it breaks, count
                    // stays below results.Length, so the end check below fails and the pickup flow
                    // continues.
                    for (; count < results.Length; ++count)
                    {
                        // The cursor slot itself falls in this branch, so it is shown opened
                        // whatever its kind.
                        if (count <= gachaData.emissionsCount)
                        {
                            emissionIcons[count].gameObject.SetActive(true);
                            emissionAnimators[count].enabled = true;
                            emissionAnimators[count].Play("openafter_wait");
                            emissionIcons[count].eggInactive();
                        }
                        else if (results[count].kind == "1")
                        {
                            emissionIcons[count].gameObject.SetActive(true);
                            emissionAnimators[count].enabled = true;
                            emissionAnimators[count].Play("openafter_wait");
                            emissionIcons[count].eggInactive();
                        }
                        else if (results[count].flg_convert != null && results[count].flg_convert != "0")
                        {
                            emissionIcons[count].gameObject.SetActive(true);
                            emissionAnimators[count].enabled = true;
                            emissionAnimators[count].Play("openafter_wait");
                            emissionIcons[count].eggInactive();
                        }
                        else
                        {
                            gachaData.emissionsCount = count;
                            emissionAnimators[count].enabled = true;
                            emissionIcons[count].gameObject.SetActive(true);
                            emissionAnimators[count].Play("open_before");
                            onPickup();
                            state = State.Skip;
                            break;
                        }
                    }

                    isSkip = true;
                    if (count == results.Length || gachaData.emissionsCount >= results.Length)
                    {
                        gachaData.emissionsCount = results.Length - 1;
                        state = State.Result;
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Skip button handler. During Appear, Open or Wait it shows every slot as opened and calls
        /// SetEnd; in any other state it does nothing.
        /// </summary>
        public void OnClickSkip()
        {
            if (state == State.Appear || state == State.Open || state == State.Wait)
            {
                for (int c = 0; c < emissionIcons.Length; ++c)
                {
                    emissionIcons[c].eggInactive();
                    emissionAnimators[c].Play("openafter_wait");
                }
                SetEnd();
            }
        }

        /// <summary>
        /// Sends the draw for the chosen button and polls once per frame until it is done. On
        /// success it stores the response, reloads the character list, records analytics, refreshes
        /// owned items and then calls onNext. A failed item refresh records an exception only if
        /// none is already pending.
        /// </summary>
        IEnumerator ConnectGachaDraw(ExecutionButtonInfo executionButtonInfo)
        {
            GachaDrawConnection con = new GachaDrawConnection(executionButtonInfo.Id, executionButtonInfo.ButtonKind);
            con.Connect(true);

            while (!con.isDone)
            {
                yield return null;
            }

            if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
            {
                GachaData gachaData = UserData.GetGachaData();
                gachaData.gachaDrawResponse = con.GetResponse();

                yield return StartCoroutine(CharacterUtil.GetCharacterList());
                BaseSystem.ThrowException();

                string Cnt_ID = gachaData.id.ToString();
                Analytics.AdjustTrackEvent(Cnt_ID);
                yield return StartCoroutine(Analytics.TrackEvent(Analytics.GACHA, Cnt_ID, executionButtonInfo.Times));
                Analytics.TrackTapjoyEvent("ガチャ", executionButtonInfo.Name, executionButtonInfo.Times.ToString());

                MemberItemsConnection memberItemsConnection = new MemberItemsConnection();
                memberItemsConnection.Connect(true);
                while (!memberItemsConnection.isDone)
                {
                    yield return null;
                }

                if (string.IsNullOrEmpty(memberItemsConnection.error) && memberItemsConnection.responseCode == HttpStatus.OK)
                {
                    MemberItemsResponse memberItemsResponse = memberItemsConnection.GetResponse();
                    PlayerData playerData = UserData.GetPlayerData();
                    playerData.SetItemResponse(memberItemsResponse);
                }
                else if (BaseSystem.GetException() == null)
                {
                    BaseSystem.SetException(new Exception(memberItemsConnection.error));
                }
                BaseSystem.ThrowException();
                onNext();
            }
            else if (con.responseCode == HttpStatus.BAD_REQUEST)
            {
                // Shortfall shown in the dialogs; for example, 300 needed and 120 owned gives 180.
                long shortageCount = executionButtonInfo.ConsumptionNumber - executionButtonInfo.PossessionNumber;

                // Only these four messages open a dialog; any other bad-request message shows
                // nothing here before the final ThrowException.
                switch (con.GetResponse().message)
                {
                    case "shortage item":
                        SoundPlayer.PlaySe(SE_CAUTION, false);
                        itemShortage.Open(executionButtonInfo.ItemName, shortageCount);
                        break;
                    //ダイヤ不足
                    case "shortage diamond":
                        SoundPlayer.PlaySe(SE_CAUTION, false);
                        diamondShortage.Open("ぴよダイヤ", shortageCount, executionButtonInfo.PossessionItemID, executionButtonInfo.ConsumptionNumber);
                        CommonMenuScene.SetFocusDiamondButton(true);
                        break;
                    case "shortage coin":
                        SoundPlayer.PlaySe(SE_CAUTION, false);
                        itemShortage.Open(executionButtonInfo.ItemName, shortageCount);
                        break;
                    case "expired gacha":
                        SoundPlayer.PlaySe(SE_CAUTION, false);
                        endPeriod.SetActive(true);
                        // Answering the expired-period box with button 0 returns to the gacha top
                        // when a callback was given.
                        endPeriod.GetComponent<MessageBox>().Open((number) =>
                        {
                            if (number == 0 && onGachaTop != null)
                            {
                                onGachaTop();
                            }
                        });

                        break;
                }
            }
            BaseSystem.ThrowException();
        }

        /// <summary>
        /// Fetches the gacha list, updates owned items and rebuilds the execution buttons for the
        /// entry whose id matches gachaData.id. It then loads button sprites and shows the gacha
        /// top button. Only when a match was found does it lay out the buttons and show the list
        /// window. A failed request records a generic exception if none is pending.
        /// </summary>
        IEnumerator ConnectGachaList()
        {
            GachaListConnection con = new GachaListConnection();
            con.Connect(true);

            while (!con.isDone)
            {
                yield return null;
            }

            if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
            {
                GachaListResponse response = con.GetResponse();
                GachaData gachaData = UserData.GetGachaData();
                GachaListData[] gachaList = response.gacha_list;
                PlayerData playerData = UserData.GetPlayerData();
                playerData.SetMemberItemResponse(response.member_items);

                for (int i = 0; i < gachaList.Length; ++i)
                {
                    if (gachaData.id == StringUtil.ToInt(gachaList[i].id))
                    {
                        Dictionary<string, GachaButtonKindsData> buttonKinds = gachaList[i].button_kinds;
                        executionButtonInfos = new ExecutionButtonInfo[buttonKinds.Count];
                        int count = 0;
                        foreach (string key in buttonKinds.Keys)
                        {
                            //kind "3" のボタンは必要アイテムを持っていないときはスキップ
                            if (key == "3" && PlayerData.GetItemCount(StringUtil.ToInt(buttonKinds[key].need_item_id)) <= 0)
                            {
                                continue;
                            }
                            // Slots fill by count modulo 2: the first accepted kind goes to slot
                            // 0, the second to slot 1 and a third back to slot 0. At most two
                            // entries are filled, and an unfilled entry stays null.
                            executionButtonInfos[count] = new ExecutionButtonInfo();
                            executionButtonInfos[count].Id = StringUtil.ToInt(gachaList[i].id);
                            executionButtonInfos[count].Name = gachaList[i].name;
                            executionButtonInfos[count].ButtonKind = StringUtil.ToInt(buttonKinds[key].button_kind);
                            executionButtonInfos[count].ConsumptionNumber = StringUtil.ToInt(buttonKinds[key].need_item_num);
                            executionButtonInfos[count].PossessionItemID = StringUtil.ToInt(buttonKinds[key].need_item_id);
                            executionButtonInfos[count].Times = StringUtil.ToInt(buttonKinds[key].times);
                            executionButtonInfos[count].ItemIcon = AssetData.GetItemIcon(buttonKinds[key].need_item_id);
                            executionButtonInfos[count].ButtonPath = buttonKinds[key].button_path;

                            executionButtonInfos[count].BonusItemId = StringUtil.ToInt(buttonKinds[key].bonus_item_id);
                            executionButtonInfos[count].BonusItemNum = StringUtil.ToInt(buttonKinds[key].bonus_item_num);

                            // The owned count is taken from member_items by matching need_item_id;
                            // it keeps its default when no match is found.
                            for (int j = 0; j < response.member_items.Length; ++j)
                            {
                                if (response.member_items[j].item_id == buttonKinds[key].need_item_id)
                                {
                                    executionButtonInfos[count].PossessionNumber = StringUtil.ToLong(response.member_items[j].item_num);
                                    break;
                                }
                            }

                            if (response.items.ContainsKey(buttonKinds[key].need_item_id))
                            {
                                var item = response.items[buttonKinds[key].need_item_id];
                                executionButtonInfos[count].ItemName = item.name;
                            }

                            count = (count + 1) % 2;
                        }
                        limitNum = gachaList[i].limit_num;
                        break;
                    }
                }

                // Button sprites are assigned only after the bundle load, so they exist before the
                // buttons are set up below.
                yield return StartCoroutine(StartLoadBundles());
                yield return null;

                gachaTopButton.SetActive(true);

                if (executionButtonInfos != null)
                {
                    for (int i = 0; i < executionButtonInfos.Length; ++i)
                    {
                        if (executionButtonInfos[i] != null)
                        {
                            // Null entries get no click handler.
                            executionButtonInfos[i].OnCkickButton = OnClickExecutionButton;
                        }
                    }

                    // The layout follows the array length, which equals the number of button kinds
                    // rather than the number of filled slots. A single button is centered at x =
                    // 0, while two buttons restore the positions cached in Awake.
                    if (executionButtonInfos.Length == 0)
                    {
                        leftExecutionButton.gameObject.SetActive(false);
                        rightExecutionButton.gameObject.SetActive(false);
                    }
                    else if (executionButtonInfos.Length == 1)
                    {
                        Vector3 pos = leftExecutionButton.transform.localPosition;
                        pos.x = 0;
                        leftExecutionButton.transform.localPosition = pos;
                        leftExecutionButton.gameObject.SetActive(true);
                        leftExecutionButton.Set(executionButtonInfos[0]);
                        rightExecutionButton.gameObject.SetActive(false);
                    }
                    else
                    {
                        leftExecutionButton.transform.localPosition = leftLocalPosition;
                        leftExecutionButton.gameObject.SetActive(true);
                        leftExecutionButton.Set(executionButtonInfos[0]);
                        rightExecutionButton.transform.localPosition = rightLocalPosition;
                        rightExecutionButton.gameObject.SetActive(true);
                        rightExecutionButton.Set(executionButtonInfos[1]);
                    }

                    remainingNumberText.text = string.Concat("あと", limitNum, "回");
                    // A limit of "0" or "-1" hides the remaining-count window even though its text
                    // was set above.
                    if (limitNum == "0" || limitNum == "-1")
                    {
                        remainingNumberWindow.SetActive(false);
                    }
                    else
                    {
                        remainingNumberWindow.SetActive(true);
                    }
                    gachaWindow.SetActive(true);
                }
            }
            else if (BaseSystem.GetException() == null)
            {
                BaseSystem.SetException(new Exception());
            }
            BaseSystem.HandlingException();
        }

        /// <summary>
        /// Reflects activeInHierarchy, so an inactive parent also makes this false.
        /// </summary>
        public bool IsActiveGachaTop()
        {
            return gachaTopButton.activeInHierarchy;
        }

        /// <summary>
        /// Creates the loader that OnDisable later disposes and waits for the gacha button assets.
        /// It then resolves each non-null button's sprite from its ButtonPath.
        /// </summary>
        IEnumerator StartLoadBundles()
        {
            loader = new AssetLoader();
            loader.AddGachaButtonRequest();
            yield return StartCoroutine(loader.Load());

            if (executionButtonInfos != null)
            {
                for (int i = 0; i < executionButtonInfos.Length; ++i)
                {
                    if (executionButtonInfos[i] != null)
                    {
                        executionButtonInfos[i].ButtonSprite = AssetData.GetGachaButton(executionButtonInfos[i].ButtonPath);
                    }
                }
            }
        }

        /// <summary>
        /// Escape maps to clicking skipButton; the result is whatever ButtonUtil.Click reports,
        /// with true meaning the press was handled.
        /// </summary>
        public bool OnEscape()
        {
            if (ButtonUtil.Click(skipButton))
            {
                return true;
            }
            return false;
        }
    }
}
