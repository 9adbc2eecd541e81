/*
 * Shows one character in the farm's character menu: icon, name, level-up cost and four action
 * buttons. Each button's enabled, badge and max state is worked out from the character's data,
 * server time and the player's coins. Setup stores the selection, and Refresh derives
 * characterData from it; RefreshCoin, InitButtons and the level-up checks all read that value, so
 * Setup must run before them. Most buttons hide the menu window and open the detail window in a
 * given mode. Level up instead checks locally, calls the server in a coroutine and updates player
 * data, then chains the level-up dialog, the exp animation, an optional rank-up dialog and a farm
 * scene refresh. Removing the NEW mark follows the same request-and-poll pattern.
 */
using System.Collections;
using System;
using UnityEngine;
using UnityEngine.UI;
using Base.Ui;
using Base.Util;
using Game.Sound;
using Game.Core.Data;
using Game.Core.Net;

namespace Farm
{
    /// <summary>
    /// キャラクターメニューのコンテンツ.
    /// </summary>
    public class CharacterMenuContent : MonoBehaviour
    {
        /// <summary>
        /// ファームシーン.
        /// </summary>
        [SerializeField]
        private FarmScene farmScene = null;

        /// <summary>
        /// キャラクターパネル.
        /// </summary>
        [SerializeField]
        private CharacterListPanel characterListPanel = null;

        /// <summary>
        /// 詳細ウィンドウ.
        /// </summary>
        [SerializeField]
        private DetailWindow detailWindow = null;

        /// <summary>
        /// キャラクターメニューウィンドウ.
        /// </summary>
        [SerializeField]
        private CharacterMenuWindow characterMenuWindow = null;

        /// <summary>
        /// キャラクターアイコン.
        /// </summary>
        [SerializeField]
        private ListCharacter character = null;

        /// <summary>
        /// 名前テキスト.
        /// </summary>
        [SerializeField]
        private Text nameText = null;

        /// <summary>
        /// トレーニングボタン.
        /// </summary>
        [SerializeField]
        private DetailModeButton trainingButton = null;

        /// <summary>
        /// レベルアップボタン.
        /// </summary>
        [SerializeField]
        private DetailModeButton levelUpButton = null;

        /// <summary>
        /// スキルアップボタン.
        /// </summary>
        [SerializeField]
        private DetailModeButton skillUpButton = null;

        /// <summary>
        /// 進化ボタン.
        /// </summary>
        [SerializeField]
        private DetailModeButton evolutionButton = null;

        /// <summary>
        /// コストテキスト.
        /// </summary>
        [SerializeField]
        private Text levelUpCostText = null;

        /// <summary>
        /// ダイアログマネージャー.
        /// </summary>
        [SerializeField]
        private DialogManager dialogManager = null;

        /// <summary>
        /// ボタンのアニメーター.
        /// </summary>
        [SerializeField]
        private Animator button = null;

        /// <summary>
        /// ボタン押下時のアニメーションクリップ名.
        /// </summary>
        private static readonly string ANIMATION_CLIP_PRESSED = "ButtonPressed";

        /// <summary>
        /// 選択されたキャラの情報.
        /// </summary>
        private FarmScene.SelectCharacterInfo selectData = null;

        /// <summary>
        /// ボタン押下時のアニメーション時間.
        /// </summary>
        private float pressedTime = 0.0f;

        /// <summary>
        /// 現在選択しているキャラの情報.
        /// </summary>
        private CharacterData characterData;

        /// <summary>
        /// 初期化処理.
        /// </summary>
        private void Start()
        {
            // アニメーションの再生時間を取得
            pressedTime = AnimationUtil.GetAnimationLength(button.runtimeAnimatorController, ANIMATION_CLIP_PRESSED);
        }

        /// <summary>
        /// 更新処理.
        /// </summary>
        private void Update()
        {
        }

        /// <summary>
        /// セットアップ.
        /// </summary>
        /// <param name="selectData">セットアップ時の情報.</param>
        public void Setup(FarmScene.SelectCharacterInfo selectData)
        {
            // 同じキャラの場合は処理しない
            if (this.selectData != null && selectData.GetCharacterData().id == this.selectData.GetCharacterData().id)
            {
                // Returning here leaves the panel as it is when a character with the same id is
                // passed again, for example when the window re-lays its slots. Dispose clears
                // selectData, so the first Setup after closing always refreshes.
                return;
            }

            this.selectData = selectData;

            // Refresh reads the stored selectData, so it must be assigned first.
            Refresh();
        }

        /// <summary>
        /// 終了処理.
        /// </summary>
        public void Dispose()
        {
            // 選択情報を消す
            selectData = null;
        }

        /// <summary>
        /// ゴールドの情報更新.
        /// </summary>
        public void RefreshCoin()
        {
            // 現在持っている金額を取得
            long havingMoney = UserData.GetPlayerData().coin;

            // レベルアップに必要な金額をセットアップ
            string levelUpCoin = string.Format("{0:#,0}", characterData.levelUpCoin);

            // 最大レベルの場合はレベルアップはできず、その場合のコストは非表示
            if (characterData.level >= characterData.master.levelMax)
            {
                // At or above levelMax the cost shows "-" whatever the coins. Otherwise the else
                // branch shows the cost with group separators ("{0:#,0}" turns 12345 into "12,345"
                // under an English-style culture), wrapped in a red rich-text color tag when the
                // player's coins are below it.
                levelUpCostText.text = string.Format("{0:#,0}", "-");
            }
            else
            {
                // 金額が足りない場合は文字を赤くする
                levelUpCostText.text = havingMoney < characterData.levelUpCoin ? string.Format("<color=\"red\">{0}</color>", levelUpCoin) : levelUpCoin;
            }
        }

        /// <summary>
        /// コインの所持が足りているか調べる.
        /// </summary>
        /// <returns>コインの所持が足りているか.</returns>
        public bool IsShortageCoin()
        {
            // True when the player holds fewer coins than this character's level-up cost. The menu
            // window polls this every frame for the centre slot to set the coin button focus.
            return UserData.GetPlayerData().coin < characterData.levelUpCoin;
        }

        /// <summary>
        /// 情報更新.
        /// </summary>
        public void Refresh()
        {
            // 情報格納
            characterData = selectData.GetCharacterData();

            // characterData must be set before this line, since the icon, name, coin text and
            // buttons below all read it.
            character.Setup(characterData);
            nameText.text = characterData.name;

            RefreshCoin();

            // Button states depend on both character data and server time, so they are recomputed
            // on every Refresh.
            InitButtons();
        }

        /// <summary>
        /// ボタン初期化.
        /// </summary>
        private void InitButtons()
        {
            // 現在時間取得
            DateTime nowTime = Game.Core.Net.ServerDateTime.Now;

            // トレーニングの設定
            //// トレーニング設定
            bool isTraining = characterData.trainingCourseId > 0;
            //// キャラクター経験値最大
            bool isExpMax = characterData.exp >= (characterData.master.levelMax - characterData.level) * characterData.master.expPerLevel;
            //// トレーニングが完了したか
            bool isTrainingFinished = isTraining && characterData.trainingEndTime <= nowTime;
            // Training stays enabled while a course is running or while exp can still grow; it is
            // disabled only when the character is idle with exp at the cap. The cap is the exp
            // needed for every remaining level: with levelMax 50, level 48 and expPerLevel 100,
            // exp of 200 or more counts as max.
            trainingButton.SetEnabled(isTraining || !isExpMax);
            // The badge marks a running course whose end time is at or before server now.
            trainingButton.SetBadge(isTrainingFinished);
            trainingButton.SetMax(isExpMax && !isTraining);

            // レベルアップの設定
            //// キャラクターレベルはマックスか調べる
            bool isMaxLevel = characterData.level >= characterData.master.levelMax;
            //// キャラクターレベルアップができるか調べる
            bool isLevelUp = CheckLevelUp(characterData) == 0;
            // Level up is disabled only at max level. The badge appears when CheckLevelUp reports
            // no error flags at all.
            levelUpButton.SetEnabled(!isMaxLevel);
            levelUpButton.SetBadge(!isMaxLevel && isLevelUp);
            levelUpButton.SetMax(isMaxLevel);

            // スキルアップの設定
            //// キャラクタースキルがマックスか調べる
            bool isMaxSkill = characterData.skillLevel >= characterData.skill.levelMax;
            //// キャラクタースキルレベルアップができるか調べる
            bool isSkillUp = SkillUpInfoPane.CheckSkillUp(characterData) == 0;
            // Skill up follows the same pattern against the skill's own levelMax, treating a zero
            // result from SkillUpInfoPane.CheckSkillUp as possible.
            skillUpButton.SetEnabled(!isMaxSkill);
            skillUpButton.SetBadge(!isMaxSkill && isSkillUp);
            skillUpButton.SetMax(isMaxSkill);

            // 進化ボタンの設定
            //// 進化状態か調べる
            bool isEvolution = characterData.master.evolutionLevel > 0;
            //// 進化Id確認
            bool isEvolutionId = characterData.master.evolutionId > 0;
            //// キャラクターが進化ができるか調べる
            bool isEvolve = DetailWindow.CheckEvolution(characterData) == 0;
            // Evolution is enabled only for a character that has an evolution target and is not
            // itself an evolved form (evolutionLevel 0); evolved forms show the max state instead.
            // The badge needs the target, a zero result from DetailWindow.CheckEvolution, and no
            // running training course.
            evolutionButton.SetEnabled(!isEvolution && isEvolutionId);
            evolutionButton.SetBadge(isEvolutionId && isEvolve && !isTraining);
            evolutionButton.SetMax(isEvolution);
        }

        /// <summary>
        /// バッジ表示を更新.
        /// </summary>
        private void UpdateBadge()
        {
            // キャラがいなければreturn
            if (characterData == null)
            {
                return;
            }

            // すでにバッジが表示されていたらreturn
            if (trainingButton.IsActiveBadge())
            {
                return;
            }

            // トレーニング中じゃなかったらreturn
            if (characterData.trainingCourseId == 0)
            {
                return;
            }

            if (characterData.trainingEndTime > ServerDateTime.Now)
            {
                return;
            }

            // Reached only when a character is loaded, the badge is off, a course is running and
            // its end time is at or before server now.
            trainingButton.SetBadge(true);
        }

        /// <summary>
        /// キャラクター入れ替えボタン処理.
        /// </summary>
        public void OnClickSwap()
        {
            // The farm scene receives the same selection object this slot holds.
            farmScene.SetSelectedCharacter(selectData);
        }

        /// <summary>
        /// キャラの詳細開いた時のボタン処理.
        /// </summary>
        public void OnClickCharaDetail()
        {
            // Runs as a coroutine so the press animation can finish before the detail window
            // opens.
            StartCoroutine(this.SetDatail());
        }

        /// <summary>
        /// ボタンのアニメーション後に詳細を開く.
        /// </summary>
        /// <returns>コルーチン.</returns>
        private IEnumerator SetDatail()
        {
            // 他のボタンなどが押下できないようにしておく
            using (new global::Base.Ui.UiLocker())
            {
                // サウンド再生
                SoundPlayer.PlaySe(SoundConstants.SE_BUTTON);

                // ボタン押下時のアニメーション
                button.Play(ANIMATION_CLIP_PRESSED, 0, 0.0f);
                // Waits for the clip length read in Start. The UiLocker lives until this using
                // block ends, so input stays blocked for the whole animation and is released just
                // before the window opens.
                yield return new WaitForSeconds(pressedTime);
            }

            OpenDetailWindow(FarmScene.Mode.DETAIL);
        }

        /// <summary>
        /// 詳細押下.
        /// </summary>
        public void OnClickDetail()
        {
            // Unlike OnClickCharaDetail, this opens the window at once, with no sound or press
            // animation.
            OpenDetailWindow(FarmScene.Mode.DETAIL);
        }

        /// <summary>
        /// 次に行う.
        /// </summary>
        private void GotoNext()
        {
            farmScene.Refresh();
        }

        /// <summary>
        /// スキル強化.
        /// </summary>
        public void OnClickSkillUp()
        {
            // チュートリアル確認
            Tutorial.HelpScreen.Instance.Open(Tutorial.HelpScreen.Timing.StrengthenSkills);
            // The help screen for this timing is opened before the detail window; evolution uses
            // the same pairing.
            OpenDetailWindow(FarmScene.Mode.SKILL);
        }

        /// <summary>
        /// トレーニング.
        /// </summary>
        public void OnClickTraining()
        {
            OpenDetailWindow(FarmScene.Mode.TRAINING);
        }

        /// <summary>
        /// 進化.
        /// </summary>
        public void OnClickEvolution()
        {
            Tutorial.HelpScreen.Instance.Open(Tutorial.HelpScreen.Timing.Evolution);
            OpenDetailWindow(FarmScene.Mode.EVOLUTION);
        }

        /// <summary>
        /// 詳細を開く.
        /// </summary>
        /// <param name="mode">詳細モード.</param>
        private void OpenDetailWindow(FarmScene.Mode mode)
        {
            // Every detail route passes the current selection and a mode, and hides the whole menu
            // window rather than just this slot.
            detailWindow.Open(selectData, mode);
            characterMenuWindow.gameObject.SetActive(false);
        }

        /// <summary>
        /// レベルアップ.
        /// </summary>
        public void OnClickLevelUp()
        {
            // CheckLevelUp returns a set of bit flags, so any nonzero value goes to the error
            // dialog with all failing reasons combined.
            int error = CheckLevelUp(characterData);
            if (error > 0)
            {
                dialogManager.OpenErrorMessage(ErrorMessage.Title.LEVEL_UP, error);
            }
            else
            {
                LevelUp();
            }
        }

        /// <summary>
        /// レベルアップできるか調べる.
        /// </summary>
        /// <param name="characterData">キャラ情報.</param>
        /// <returns>レベルアップエラーコード.</returns>
        public static int CheckLevelUp(CharacterData characterData)
        {
            // Each failing condition ORs its own flag into the result, and 0 means level up is
            // allowed. For example, a character short of one level's exp that is also in training
            // returns ERROR_EXP | ERROR_TRAINING, even when coins suffice.
            int error = 0;
            CharacterMaster master = characterData.master;
            int levelUpCoin = characterData.levelUpCoin;   // レベルアップに必要なコイン
            long havingMoney = UserData.GetPlayerData().coin;

            // 経験値の確認
            if (characterData.exp < master.expPerLevel)
            {
                error |= ErrorMessage.ERROR_EXP;
            }

            // コインの所持確認
            if (havingMoney < levelUpCoin)
            {
                error |= ErrorMessage.ERROR_COIN;
            }

            // トレーニング確認
            if (characterData.trainingCourseId > 0)
            {
                error |= ErrorMessage.ERROR_TRAINING;
            }

            return error;
        }

        /// <summary>
        /// キャラクターレベルアップ.
        /// </summary>
        private void LevelUp()
        {
            // 通信してね
            StartCoroutine(ConnectLevelUp());
        }

        /// <summary>
        /// レベルアップ接続.
        /// </summary>
        /// <returns>コルーチン.</returns>
        private IEnumerator ConnectLevelUp()
        {
            // プレイヤーの経験値をとっておいて、経験値の差分を計算
            int lastExp = UserData.GetPlayerData().exp;

            // 接続
            CharacterLevelupConnection con = new CharacterLevelupConnection(characterData.id.ToString());
            // lastExp was captured before the request so that an exp gain can be detected after
            // the level-up dialog. The request is then polled once per frame until isDone.
            con.Connect();

            // 通信が終了するまで待つ
            while (!con.isDone)
            {
                yield return null;
            }

            // エラー処理
            if (!string.IsNullOrEmpty(con.error) || con.responseCode != HttpStatus.OK)
            {
                // 例外が入っていない場合は制御が返ってくるのでケアしておく
                if (BaseSystem.GetException() == null)
                {
                    // An empty exception is stored so HandlingException always has one to process.
                    // yield break then skips every player-data update.
                    BaseSystem.SetException(new System.Exception());
                }

                // 例外時処理
                BaseSystem.HandlingException();

                yield break;
            }

            // レスポンス時の処理
            // このエンドポイントはキャラのステータスと、ランクが返ってくる
            CharacterRankUpResponse response = con.GetResponse();
            // The returned character is written into player data first, and newData is read back
            // from there afterwards.
            UserData.GetPlayerData().SetCharacterResponse(response.character);
            CharacterData newData = PlayerData.GetCharacterData(characterData.id);

            // サウンド再生
            SoundPlayer.PlaySe(SoundConstants.JINGLE_CHARA_LVUP);

            // 完了したらダイアログを開く
            dialogManager.OpenLevelUpDialog(
                    characterData,
                    (int value) =>
                    {
                        // チーム外のキャラは新しい情報で選択し直す
                        if (selectData.teamData == null)
                        {
                            // This callback is what the level-up dialog is given. A character
                            // outside any team is reselected with the updated data, because the
                            // window looks up list neighbours from the character data; team
                            // members keep their selection object.
                            selectData = new FarmScene.SelectCharacterInfo(newData);
                        }

                        // RefreshNext re-sorts the list and updates this slot and its neighbours
                        // before the follow-up coroutine starts.
                        characterMenuWindow.RefreshNext();
                        StartCoroutine(OnCloseLevelUpDialog(response, lastExp));
                    }
            );

            // Track
            StartCoroutine(Analytics.TrackEvent(Analytics.FARM_LEVELUP, "1", 1));

            // Analytics and this scenario step run right after the dialog is opened, without
            // waiting for its callback.
            farmScene.FarmScenario.CompleteLevelup();
        }

        /// <summary>
        /// レベルアップダイアログが閉じられた時の処理.
        /// </summary>
        /// <param name="response">レスポンス.</param>
        /// <param name="lastExp">直前の経験値.</param>
        /// <returns>コルーチン.</returns>
        private IEnumerator OnCloseLevelUpDialog(CharacterRankUpResponse response, int lastExp)
        {
            using (new global::Base.Ui.UiLocker())
            {
                // Player exp is compared with the value from before the request. The exp animation
                // is awaited inside the UiLocker, so input stays blocked until it ends.
                int currentExp = UserData.GetPlayerData().exp;

                if (currentExp > lastExp)
                {
                    // サウンド再生
                    SoundPlayer.PlaySe(SoundConstants.SE_FARM_EX01);
                    yield return StartCoroutine(CommonMenuScene.PlayExpAcquisitionAnimation());
                }

                // ランクアップしていたら、ランクアップダイアログを開く
                if (response.rankup != null)
                {
                    // new_rank arrives as a string. It is parsed to an int for the rank-up event,
                    // while the raw string goes to the cohort variable.
                    int currentRank = int.Parse(response.rankup.new_rank);

                    // RankUpイベント
                    Analytics.RankUpTrackEvent(currentRank);
                    Analytics.SetTapjoyCohortVariable(Analytics.PLAYER_RANK, response.rankup.new_rank);

                    dialogManager.OpenRankupDialog(
                        response,
                        ()=>
                        {
                            // With a rank-up, the farm refresh waits for the rank-up dialog's
                            // callback; without one it runs at once below.
                            GotoNext();
                        }
                    );

                }
                else
                {
                    GotoNext();
                }
            }
        }

        /// <summary>
        /// NEW取る統括.
        /// </summary>
        public void RemoveNew()
        {
            // NEWでなければ通信しない
            if (!characterData.isNew)
            {
                // A character that is not NEW needs no request, but the scenario is still told the
                // step is complete, so both paths report completion.
                farmScene.FarmScenario.CompleteRemoveNew();
                return;
            }

            StartCoroutine(ConnectRemoveNew());
        }

        /// <summary>
        /// NEW取る通信.
        /// </summary>
        /// <returns>コルーチン.</returns>
        private IEnumerator ConnectRemoveNew()
        {
            CharacterRemoveNewConnection con = new CharacterRemoveNewConnection(characterData.id.ToString());
            con.Connect();

            // 通信が終了するまで待つ
            while (!con.isDone)
            {
                yield return null;
            }

            if (string.IsNullOrEmpty(con.error) && con.responseCode == HttpStatus.OK)
            {
                // On success the NEW flag is cleared in local data only. Then the icon, the list
                // panel and the scenario are updated.
                characterData.isNew = false;
                character.Setup(characterData);
                character.SetTeaming(false);
                characterListPanel.Refresh();
                farmScene.FarmScenario.CompleteRemoveNew();
            }
            else
            {
                // 例外が入っていない場合は制御が返ってくるのでケアしておく
                if (BaseSystem.GetException() == null)
                {
                    // An empty exception is stored on failure so there is one to process.
                    // Exception handling then runs after both outcomes.
                    BaseSystem.SetException(new System.Exception());
                }
            }

            // エラー処理
            BaseSystem.HandlingException();

            yield break;
        }
    }
}
