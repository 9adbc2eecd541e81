/*
 * Moves one tag per racer along a progress bar by scaling each racer's local x position against
 * the goal x, and hides a racer's tag once that racer has finished. Setup binds the player list
 * and goal and decides whether tags are chosen by list order (single races) or by each player's
 * GetIndex(). Spin animations are stopped at setup and at time-up, and when the bar is re-enabled
 * they are reapplied from each player's isSpin flag unless time is up.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// レースの進捗バー
/// </summary>
namespace Race.Ui
{
    public class RaceBar : MonoBehaviour
    {

        /// <summary> レースバーの画像 </summary>
        [SerializeField] private Image barImage;
        /// <summary> タグの画像 </summary>
        [SerializeField] private RaceBarTag[] tagImage = new RaceBarTag[4];
        /// <summary> ゴールのx座標 </summary>
        private float goalX;
        /// <summary> プレイヤー </summary>
        private System.Collections.Generic.List<Player> players;

        private bool isTimeUp = false;
        private bool isSingle = false;

        public void setTimeUp(bool flag)
        {
            // Stops every tag's spin; while this flag is set, OnEnable does not restore spins.
            isTimeUp = flag;
            for (int i = 0; i < players.Count; i++)
            {
                PlaySpinAnimation(i, false);
            }
        }
        
        void Start()
        {
        }

        void Update()
        {
            if (players == null)
            {
                return;
            }

            // プレイヤーにあわせて，タグの位置をセット
            for (int i = 0; i < players.Count; i++)
            {
                bool isGoaled = players[i].isGoaled;
                int index = isSingle ? i : players[i].GetIndex();
                // A tag's active state is changed only when it differs from the wanted one, and
                // the tag is hidden once its player has goaled.
                if (tagImage[index].gameObject.activeSelf == isGoaled)
                {
                    tagImage[index].gameObject.SetActive(!isGoaled);
                }

                if (isGoaled)
                {
                    continue;
                }

                float posX = players[i].transform.localPosition.x;
                // Negative x is clamped to the start of the bar. For example, a bar width of 500,
                // goal x of 1000 and player x of 250 put the tag at 125.
                if (posX < 0)
                {
                    posX = 0;
                }

                tagImage[index].SetPosition(posX * barImage.rectTransform.sizeDelta.x / goalX);
            }
        }

        void OnEnable()
        {
            // Spin state is reapplied here because RaceBarTag drops spin changes made while it is
            // inactive in the hierarchy.
            if (players == null)
            {
                return;
            }

            if (isTimeUp)
            {
                return;
            }
            
            for (int i = 0; i < players.Count; i++)
            {
                PlaySpinAnimation(i, players[i].isSpin);
            }
        }

        /// <summary>
        /// UIの初期設定
        /// </summary>
        /// <returns>The setup.</returns>
        /// <param name="players">Players.</param>
        /// <param name="goalX">Goal x.</param>
        public void Setup(System.Collections.Generic.List<Player> players, float goalX)
        {
            this.players = players;
            this.goalX = goalX;

            isSingle = UserData.GetRaceData().IsSingle();
            if (isSingle)
            {
                for (int i = 0; i < tagImage.Length; i++)
                {
                    tagImage[i].gameObject.SetActive(i < players.Count);
                    if (i < players.Count)
                    {
                        // Single races activate tags by list position but set each one up at the
                        // player's id minus one.
                        tagImage[players[i].id - 1].Setup(players[i]);
                    }
                    PlaySpinAnimation(i, false);
                }
                return;
            }
            // Other races use at most four slots: unused slots are hidden, and tag i is set up
            // with player i.
            for (int i = 0; i < 4; i++)
            {
                tagImage[i].gameObject.SetActive(false);
                if (i > players.Count - 1) continue;
                tagImage[i].gameObject.SetActive(true);
                tagImage[i].Setup(players[i]);
                PlaySpinAnimation(i, false);
            }
        }

        /// <summary>
        /// タグの回転アニメーションをON/OFFにする.
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <param name="isPlay">回転させるかどうか</param>
        public void PlaySpinAnimation(int index, bool isPlay)
        {
            tagImage[index].SetSpinAnimationState(isPlay);
        }
    }
}
