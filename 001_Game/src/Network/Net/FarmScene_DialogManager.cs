/*
 * Owns every popup on the farm screen; they sit under a root object that must be active for any of
 * them to show. Each OpenX call activates that root and then passes the data to the matching
 * dialog's own Setup or Open. Close hides the root and every popup together. The rank-up path runs
 * in two stages: the effect first, then the dialog from the effect's finish callback. The IsOpen
 * and IsActive queries read the scene's active state rather than stored flags.
 */
using UnityEngine;

namespace Farm
{
    public class DialogManager : MonoBehaviour
    {
        [SerializeField]
        CharacterDetailDialog characterDetailDialog;
        [SerializeField]
        TrainingConfirmDialog trainingConfirmDialog;
        [SerializeField]
        TrainingFinishDialog trainingFinishDialog;
        [SerializeField]
        TrainingReturnDialog trainingReturnDialog;
        [SerializeField]
        TrainingStartDialog trainingStartDialog;
        
        [SerializeField]
        RankUpDialog rankUpDialog;
        [SerializeField]
        RankUpEffect rankUpEffect;
        [SerializeField]
        ErrorMessage errorMessage;
        [SerializeField]
        LevelUpDialog levelUpDialog;
        [SerializeField]
        ConfirmDialog confirmDialog;

        void Start()
        {
        }

        void Update()
        {
        }

        /// <summary>
        /// Only the shared root is activated here; showing the popup is left to the call that
        /// follows.
        /// </summary>
        void Open()
        {
            gameObject.SetActive(true);
        }

        /// <summary>
        /// ダイアログを開く
        /// </summary>
        public void OpenCharacterDetailDialog(CharacterData data)
        {
            Open();
            characterDetailDialog.Open(data);
        }

        public void OpenTrainingConfirmDialog(CharacterData data, TrainingCourseMaster course)
        {
            Open();
            trainingConfirmDialog.Setup(data, course);
        }
        public void OpenTrainingStartDialog(CharacterData data)
        {
            Open();
            trainingStartDialog.Setup(data);
        }

        public void OpenTrainingReturnDialog(string imagePath, TrainingCourseMaster master, CharacterData data, int campaignParam = 0)
        {
            Open();
            trainingReturnDialog.Setup(imagePath, master, data, campaignParam);
        }

        /// <summary>
        /// Returns the dialog so the caller keeps a handle on it after setup.
        /// </summary>
        public TrainingFinishDialog OpenTrainingFinishDialog(string imagePath, int prevExp, CharacterData data, TrainingCourseMaster master, Game.Core.Net.TrainingEndResponse.TrainingResult result, int campaignParam = 0)
        {
            Open();
            trainingFinishDialog.Setup(imagePath, prevExp, data, master, result, campaignParam);
            return trainingFinishDialog;
        }

        /// <summary>
        /// トレーニングダイアログ一括表示対応
        /// </summary>
        public void CloseTrainingFinishDialog()
        {
            // Skips the close handler when the dialog is not showing, so calling this with nothing
            // open has no effect.
            if (trainingFinishDialog.gameObject.activeInHierarchy)
            {
                trainingFinishDialog.OnClickClose();
            }
        }

        public void OpenRankupDialog(Game.Core.Net.CharacterRankUpResponse response, System.Action closeAction = null)
        {
            Open();
            // The effect starts first. When it reports finish, it is hidden, and only then is the
            // rank-up dialog filled and shown; closeAction is handed to that second stage.
            rankUpEffect.Play(() =>
            {
                rankUpEffect.gameObject.SetActive(false);
                rankUpDialog.Setup(response, closeAction);
            });
        }

        public void OpenErrorMessage(ErrorMessage.Title title, int messageFlag, System.Action<int> onClose = null)
        {
            Open();
            errorMessage.Open(title, messageFlag, onClose);
        }

        public void OpenLevelUpDialog(CharacterData data, System.Action<int> onClose = null)
        {
            Open();
            levelUpDialog.Open(data, onClose);
        }

        /// <summary>
        /// レベルアップダイアログ表示中か
        /// </summary>
        public bool IsOpenLevelUpDialog()
        {
            // activeInHierarchy is false whenever the shared root is inactive, even if the
            // dialog's own object is still active.
            return levelUpDialog.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// ランクアップ表示中か
        /// </summary>
        public bool IsOpenRankUpDialog()
        {
            // Counts either stage of the rank-up sequence, so it is true from the start of the
            // effect until the dialog is hidden.
            return rankUpDialog.gameObject.activeInHierarchy || rankUpEffect.gameObject.activeInHierarchy;
        }
        public void OpenConfirmDialog(ConfirmDialog.Message message, ConfirmDialog.Title title, System.Action<int> onClose = null)
        {
            Open();
            confirmDialog.Open(message, title, onClose);
        }

        /// <summary>
        /// ダイアログを閉じる
        /// </summary>
        public void Close()
        {
            // The root is hidden and then each popup is deactivated, so the next open starts with
            // no leftover popup visible.
            gameObject.SetActive(false);
            SetInactiveAll();
        }

        /// <summary>
        /// 全てのポップアップを非表示にする
        /// </summary>
        void SetInactiveAll()
        {
            characterDetailDialog.gameObject.SetActive(false);
            trainingConfirmDialog.gameObject.SetActive(false); 
            trainingFinishDialog.gameObject.SetActive(false);
            trainingReturnDialog.gameObject.SetActive(false);
            trainingStartDialog.gameObject.SetActive(false);
            
            rankUpDialog.gameObject.SetActive(false);
            rankUpEffect.gameObject.SetActive(false);
            errorMessage.gameObject.SetActive(false);
            levelUpDialog.gameObject.SetActive(false);
            confirmDialog.gameObject.SetActive(false);
        }

        /// <summary>
        /// ポップアップ表示中か
        /// </summary>
        public bool IsActive()
        {
            // activeSelf checks only the root's own flag. The per-dialog isActiveAndEnabled checks
            // below also require the component itself to be enabled.
            if (!gameObject.activeSelf)
            {
                return false;
            }
            if (characterDetailDialog.isActiveAndEnabled)
            {
                return true;
            }
            if (trainingConfirmDialog.isActiveAndEnabled)
            {
                return true;
            }
            if (trainingFinishDialog.isActiveAndEnabled)
            {
                return true;
            }
            if (trainingReturnDialog.isActiveAndEnabled)
            {
                return true;
            }
            if (trainingStartDialog.isActiveAndEnabled)
            {
                return true;
            }
            if (rankUpDialog.isActiveAndEnabled)
            {
                return true;
            }
            if (rankUpEffect.isActiveAndEnabled)
            {
                return true;
            }
            if (errorMessage.isActiveAndEnabled)
            {
                return true;
            }
            if (levelUpDialog.isActiveAndEnabled)
            {
                return true;
            }
            if (confirmDialog.isActiveAndEnabled)
            {
                return true;
            }
            // No dialog is showing, so the root alone does not count as active.
            return false;
        }
    }
}
