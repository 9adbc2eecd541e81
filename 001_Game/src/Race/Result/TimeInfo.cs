/*
 * Shows a small player-number and time label beneath a result window. Awake deactivates it, so it
 * stays hidden until Init activates it and fills in the sprite for the 1-based player number and a
 * time string the caller has already formatted.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>結果画面の各プレイヤーの記録ウィンドウ下にある時間まで行けない場合に表示するクラス</summary>
namespace Race.Result
{
    /// <summary>
    /// 結果画面の各プレイヤーの記録ウィンドウ下にある時間まで行けない場合に表示するクラス
    /// </summary>
    public class TimeInfo : MonoBehaviour
    {
        /// <summary>プレイヤー番号の画像情報</summary>
        [SerializeField] private Sprite[] PlayerNumSprites;

        /// <summary>プレイヤー番号用のイメージコンポーネント</summary>
        [SerializeField] private Image PlayerNumImage;

        /// <summary>時間を表示するテキスト</summary>
        [SerializeField] private Text TimeText;

        /// <summary>初期化する</summary>
        private void Awake()
        {
            //非表示状態にしておく
            this.gameObject.SetActive(false);
        }

        /// <summary>プレイヤー情報、時間をセットして見えるようにする</summary>
        /// <param name="playerId">プレイヤー番号</param>
        /// <param name="time">時間表記</param>
        public void Init(int playerId, string time)
        {
            //表示状態にしてから入れ替え
            this.gameObject.SetActive(true);

            // playerId is 1-based: 1 selects PlayerNumSprites[0]; 0 or a value past the array
            // length throws an index exception.
            PlayerNumImage.sprite = PlayerNumSprites[playerId - 1];
            TimeText.text = time;
        }
    }
}
