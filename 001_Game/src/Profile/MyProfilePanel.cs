/*
 * Shows the local player's profile and team and lets them change their name and comment. Setup
 * fills the team slots and texts from player data, installs a per-character validator on both
 * input fields and hides those fields. The edit buttons reveal a field prefilled with the current
 * text. Ending the edit hides the field, checks the input, and either opens an error box or starts
 * a coroutine that sends the value to the server. Each button handler returns early while the
 * collection panel's effect is open.
 */
using Game.Core.Net;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Profile
{
    /// <summary>
    /// マイプロフィールページ
    /// </summary>
    public class MyProfilePanel : MonoBehaviour
    {
        /// <summary>
        /// Names longer than this are cut to this length before sending, not rejected.
        /// </summary>
        private static readonly int NAME_MAX = 10;          //名前の最大文字数
        /// <summary>
        /// Comments longer than this are rejected with ERROR2, not cut.
        /// </summary>
        private static readonly int COMMENT_MAX = 40;       //コメントの最大文字数

        [SerializeField]
        private Text playerName;         //プレイヤー名
        [SerializeField]
        private Text playerId;            //プレイヤーID
        [SerializeField]
        private Text playerRank;          //プレイヤーランク
        [SerializeField]
        private Text trophy;              //プレイヤートロフィー(ハカセ)
        [SerializeField]
        private Text comment;             //一言

        [SerializeField]
        private InputField nameInput;    //名前を変更するためのインプットフィールド
        [SerializeField]
        private InputField commentInput; //コメントを変更するためのインプットフィールド


        [SerializeField]
        private ErrorDialog messageBox; //ID,一言をコピーしたときに出す

        [SerializeField]
        private List<ProfileCharacter> characters; //設定中のチームのキャラクター

        [SerializeField]
        private CollectionPanel collectionPanel; //コレクションパネル

        // Use this for initialization
        void Start()
        {
            trophy.text = string.Empty;
        }

        // Update is called once per frame
        void Update()
        {
        }

        /// <summary>
        /// セットアップ
        /// </summary>
        public void Setup()
        {
            // Must run before the edit buttons are used, because it installs the validators and
            // hides both input fields.
            SetupTeam();
            UpdateValues();

            //コールバックの追加
            nameInput.onValidateInput = ValidateInput;
            commentInput.onValidateInput = ValidateInput;

            //変更用インプットフィールドは非表示
            nameInput.gameObject.SetActive(false);
            commentInput.gameObject.SetActive(false);
        }

        /// <summary>
        /// プレイヤーの情報テキスト更新
        /// </summary>
        private void UpdateValues()
        {
            // The texts come from UserData's player data, and this method is also the refresh step
            // after a successful name or comment request.
            PlayerData data = UserData.GetPlayerData();
            playerName.text = data.name;
            playerId.text = data.rid;
            playerRank.text = data.rank.ToString();
            //一言（未設定の場合はデフォメッセージを設定）
            if (data.message == null || data.message == string.Empty)
            {
                comment.text = ProfileScene.getDefaultComment();
            }
            else
            {
                comment.text = data.message;
            }
        }

        /// <summary>
        /// チームのセットアップ
        /// </summary>
        private void SetupTeam()
        {
            var selectedTeam = PlayerData.GetSelectTeamData();
            var id = selectedTeam.id;
            // The team is looked up again by the selected team's id. Slot i shows
            // team.characterList[i] and is marked as leader when i equals leaderIndex, so the list
            // needs at least characters.Count entries.
            var team = PlayerData.GetTeamData(id);
            for (int i = 0; i < characters.Count; ++i)
            {
                characters[i].Setup(team.characterList[i], team.leaderIndex == i);
            }
        }

        /// <summary>
        /// 名前を編集するためのメソッド
        /// </summary>
        public void OnClickChange()
        {
            //演出中は抜ける
            if (collectionPanel.IsOpenEffect())
            {
                return;
            }
            // The field is prefilled with the displayed name, then shown and focused so typing can
            // start at once.
            nameInput.text = playerName.text;
            nameInput.gameObject.SetActive(true);
            nameInput.ActivateInputField();
            nameInput.Select();
        }

        /// <summary>
        /// 入力した名前を設定する通信をするメソッド
        /// </summary>
        public void OnEndEditName()
        {
            // The field is hidden before validation, so it closes whether or not the name is
            // accepted.
            nameInput.gameObject.SetActive(false);
            if (CheckInputName())
            {
                //名前を設定する通信
                StartCoroutine(SetPlayerNameRoutine());
            }
            else
            {
                messageBox.Open(ErrorDialog.Type.ERROR1);
            }
        }

        /// <summary>
        /// 規定の名前でないかチェックするメソッド
        /// </summary>
        /// <returns></returns>
        private bool CheckInputName()
        {
            if (string.IsNullOrEmpty(nameInput.text))
            {
                return false;
            }
            if (nameInput.text.Length > NAME_MAX)
            {
                // For example, a 12-character name keeps its first 10 characters, and this
                // shortened text is what SetPlayerNameRoutine sends.
                nameInput.text = nameInput.text.Substring(0, NAME_MAX);
            }
            return true;
        }
        public char ValidateInput(string text, int charIndex, char addedChar)
        {
            // Runs for every typed character in both fields; InputField inserts whatever char this
            // returns in place of addedChar.
            return Base.Util.StringUtil.ChekckControlAndSurrogate(addedChar);
        }

        /// <summary>
        /// 入力した名前を設定するためのコルーチン
        /// </summary>
        /// <returns></returns>
        private IEnumerator SetPlayerNameRoutine()
        {
            // The common scene transition is cleared, and one frame passes before the request
            // starts.
            CommonScene.SetNullTransition();
            CommonScene.GetInstance().ResetTransition();
            yield return null;

            var con = new MemberNicknameConnection(nameInput.text);
            con.Connect(true);
            while (!con.isDone)
                yield return null;

            if (string.IsNullOrEmpty(con.error))
            {
                UpdateValues();
            }
            else if (BaseSystem.GetException() == null)
            {
                var data = con.GetResponse();
                // NG-word and emoji rejections both show ERROR3. Any other failure becomes a
                // BaseSystem exception, unless one was already pending.
                if (data.message == "include ng word")
                    messageBox.Open(ErrorDialog.Type.ERROR3);
                else if (data.message == "include emoji")
                    messageBox.Open(ErrorDialog.Type.ERROR3);
                else
                    BaseSystem.SetException(new System.Exception(con.error));

            }
            // ハンドリング処理
            BaseSystem.HandlingException();
            // HandlingException has already run on every path, including success, by the time the
            // routine ends.
            yield break;
        }

        /// <summary>
        /// クリップボードにIDをコピーするメソッド
        /// </summary>
        public void OnClickCopy()
        {
            if (collectionPanel.IsOpenEffect())
            {
                return;
            }
            // Copies the displayed id text and confirms with the COPY message box.
            ClipboardPlugin.Copy(playerId.text);
            messageBox.Open(ErrorDialog.Type.COPY);
        }

        /// <summary>
        /// コメント更新するためのメソッド
        /// </summary>
        public void OnClickEdit()
        {
            if (collectionPanel.IsOpenEffect())
            {
                return;
            }
            // Prefilled with the displayed comment, which is the default comment when none was
            // set.
            commentInput.text = comment.text;
            commentInput.gameObject.SetActive(true);
            commentInput.ActivateInputField();
            commentInput.Select();
        }

        /// <summary>
        /// 入力したコメントを送信するメソッド
        /// </summary>
        public void OnEndEditComment()
        {
            commentInput.gameObject.SetActive(false);
            if (CheckInputComment())
            {
                //一言を設定する通信
                StartCoroutine(SetCommentRoutine());

            }
            else
            {
                // Empty or over-length comments open ERROR2, and nothing is sent.
                messageBox.Open(ErrorDialog.Type.ERROR2);
            }
        }

        /// <summary>
        /// 規定のコメントでないかチェックする
        /// </summary>
        /// <returns></returns>
        private bool CheckInputComment()
        {
            if (string.IsNullOrEmpty(commentInput.text))
            {
                return false;
            }
            // For example, a 41-character comment fails here.
            if (commentInput.text.Length > COMMENT_MAX)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 入力したコメントを送るコルーチン
        /// </summary>
        /// <returns></returns>
        private IEnumerator SetCommentRoutine()
        {
            CommonScene.SetNullTransition();
            CommonScene.GetInstance().ResetTransition();
            yield return null;

            var con = new MemberMessageConnection(commentInput.text);
            con.Connect(true);
            while (!con.isDone)
                yield return null;

            if (string.IsNullOrEmpty(con.error))
            {
                UpdateValues();
            }
            else if (BaseSystem.GetException() == null)
            {
                // Same handling as the name routine: ERROR3 for NG words or emoji, otherwise a
                // BaseSystem exception, then HandlingException on every path.
                var data = con.GetResponse();
                if (data.message == "include ng word")
                    messageBox.Open(ErrorDialog.Type.ERROR3);
                else if (data.message == "include emoji")
                    messageBox.Open(ErrorDialog.Type.ERROR3);
                else
                    BaseSystem.SetException(new System.Exception(con.error));

            }
            // ハンドリング処理
            BaseSystem.HandlingException();
            yield break;
        }
    }
}
