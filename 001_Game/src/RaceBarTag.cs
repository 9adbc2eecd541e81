/*
 * Displays one racer's marker on the progress bar. The marker has an own-player or enemy icon
 * chosen by the player's index, a status icon, and a spin animation that can be played or frozen.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class RaceBarTag : MonoBehaviour
{
    [SerializeField] private Animator animator;
    [SerializeField] private StatusIcon statusIcon;
    [SerializeField] private Image mineImage;
    [SerializeField] private Image enemyImage;
    [SerializeField] private List<Sprite> mineSprites = new List<Sprite>(7);
    [SerializeField] private List<Sprite> enemySprites = new List<Sprite>(4);

    void Start()
    {
    }

    void Update()
    {
    }

    /// <summary>
    /// タグのセットアップ
    /// </summary>
    /// <param name="player"></param>
    public void Setup(Player player)
    {
        SetSprite(player);
        statusIcon.Setup(player);
    }

    /// <summary>
    /// タグの位置をセット
    /// </summary>
    /// <param name="x"></param>
    public void SetPosition(float x)
    {
        // Only x is supplied; y is passed as NaN.
        Utility.SetAnchoredPosition((RectTransform)transform, x, float.NaN);
    }

    /// <summary>
    /// タグの回転アニメーションを設定する.
    /// </summary>
    /// <param name="isPlay">回転を再生するかどうか</param>
    public void SetSpinAnimationState(bool isPlay)
    {
        // Spin changes made while the tag is inactive in the hierarchy are dropped.
        if (!gameObject.activeInHierarchy) return;
        // Speed 0 freezes the clip. In both cases RightRotation restarts from time 0, so a stopped
        // tag rests on the clip's first frame.
        animator.speed = isPlay ? 1f : 0f;
        animator.Play("RightRotation", 0, 0f);
    }

    /// <summary>
    /// アイコン画像のセットアップ
    /// </summary>
    /// <param name="player">プレイヤー</param>
    public void SetSprite(Player player)
    {
        bool mine = player.IsMine();
        mineImage.gameObject.SetActive(mine);
        enemyImage.gameObject.SetActive(!mine);
        int index = player.GetIndex();

        // In arena races the index is remapped: own indices above 0 move up by 3 (1 becomes 4),
        // and enemy indices are halved (3 becomes 1).
        if (UserData.GetRaceData().IsArena())
        {
            if (mine)
            {
                if (index > 0) index += 3;
            }
            else
            {
                index /= 2;
            }
        }

        if (mine)
        {
            mineImage.sprite = mineSprites[index];
        }
        else
        {
            enemyImage.sprite = enemySprites[index];
        }
    }
}
