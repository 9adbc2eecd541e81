/*
 * Message box for version updates that shows an extra offView object while open and hides it on
 * close, always using SE_POPUP01 for its sound.
 */
using UnityEngine;

/// <summary>
/// バージョンアップダイアログ
/// </summary>
public class VersionUpDialog : MessageBox
{
    // Storeに飛ばないの不具合対応
    [SerializeField]
    private GameObject offView;

    /// <summary>
    /// 閉じるボタン
    /// </summary>
    public override void OnClickClose()
    {
        // Repeats Final's steps inline, so offView is hidden after the background scene is
        // reactivated and before onClose runs.
        StartCoroutine(this.CloseRoutine(() =>
        {
            // 閉じる音を鳴らす
            PlayOpenSound();

            gameObject.SetActive(false);

            // 背景のSceneがアクティブならアクティブ化
            if (isBgSceneActive)
            {
                bgScene.OnActivate();
            }

            offView.SetActive(false);

            if (onClose != null) onClose(0);
        }));
    }

    protected override void PlayOpenSound()
    {
        Game.Sound.SoundPlayer.PlaySe(SoundConstants.SE_POPUP01, false);
    }

    /// <summary>
    /// 開く
    /// </summary>
    public override void Open (System.Action<int> onClose = null)
    {
        this.Init();

        this.offView.SetActive(true);

        this.onClose = onClose;
    }
}
