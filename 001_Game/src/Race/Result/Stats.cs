/*
 * Drives one player's record window on the race result screen. Callers first run Init, which
 * resets the icons, name tag, effects and highlight state, and then push data through the Set
 * methods. SetMyColor and SetName share state with Update. SetMyColor turns on blinking and
 * records when it began. In arena races SetName picks the red or blue background that Update
 * alternates with the highlight sprite. Init resets that background to the default sprite, so
 * calling SetName before Init loses its arena colour choice.
 */
using Common;
using Game.Core.Data;
using UnityEngine;
using UnityEngine.UI;

/// <summary>結果画面の各プレイヤーの記録ウィンドウの制御クラス</summary>
namespace Race.Result
{
    public class Stats : MonoBehaviour
    {

        /// <summary>背景画像</summary>
        [SerializeField] private Image bgImage;

        /// <summary>順位を表示するイメージ</summary>
        [SerializeField] private Image rankImage;

        /// <summary>プレイヤー番号を表示するイメージ</summary>
        [SerializeField] private Image playerNumImage;

        /// <summary>プレイヤーキャラ画像</summary>
        [SerializeField] private Image[] characterImage;

        /// <summary>リーダーアイコン</summary>
        [SerializeField] private Image[] leaderIconImage;

        /// <summary>自分アイコン</summary>
        [SerializeField] private Image youIconImage;

        /// <summary>パートナーアイコン</summary>
        [SerializeField] private Image partnerIconImage;

        /// <summary>タイムを表示するテキスト</summary>
        [SerializeField] private Text timeText;

        /// <summary>ランクの画像情報</summary>
        [SerializeField] private Sprite rankZeroSprite;

        /// <summary>1位の画像情報</summary>
        [SerializeField] private Sprite[] rankSprites;

        /// <summary>プレイヤー番号の画像情報</summary>
        [SerializeField] private Sprite[] playerNumSprites;

        /// <summary>アリーナのプレイヤー番号の画像情報</summary>
        [SerializeField] private Sprite[] arenaPlayerNumSprites;

        /// <summary>プレイヤーキャラの画像情報</summary>
        [SerializeField] private Sprite[] characterSprites;

        /// <summary>デフォルトのプレイヤーウィンドウの画像情報</summary>
        [SerializeField] private Sprite defaultPlayerWindowSprite;

        /// <summary>自分のプレイヤーウィンドウの画像情報</summary>
        [SerializeField] private Sprite myPlayerWindowSprite;

        /// <summary>獲得したアイテム数を表示するオブジェクト</summary>
        [SerializeField] private GameObject countItemWindow;

        /// <summary>獲得したアイテム数を表示するテキスト</summary>
        [SerializeField] private Text countItemNum;

        /// <summary>獲得したアイテムを表示するイメージ</summary>
        [SerializeField] private Image countItemImage;

        /// <summary>紐づいたネームタグの背景のImage</summary>
        [SerializeField] private Image nameBg;

        /// <summary>
        /// ネームタグに表示するテキスト
        /// </summary>
        [SerializeField] private Text nameText;

        /// <summary>画面左側プレイヤーのネームタグ用スプライト</summary>
        [SerializeField] private Sprite redBgSprite;

        /// <summary>画面右側プレイヤーのネームタグ用スプライト</summary>
        [SerializeField] private Sprite blueBgSprite;

        /// <summary>画面左側プレイヤーのネームタグ用テキスト色</summary>
        [SerializeField] private Color redNameTagColor;

        /// <summary>
        /// 画面右側プレイヤーのネームタグ用テキスト色
        /// </summary>
        [SerializeField] private Color blueNameTagColor;

        /// <summary>
        /// ボスを倒したエフェクト
        /// </summary>
        [SerializeField] private GameObject bossDestroyed;

        /// <summary>自分のウィンドウを表示した始まりの時間</summary>
        private float viewMyWindowStartTime;

        /// <summary>自分のウィンドウかどうかの判定</summary>
        private bool isMyWindow;

        /// <summary>青・赤どちらかのプレイヤーウィンドウ画像</summary>
        Sprite baseBgSprite;

        /// <summary>ゲーム中に、自分のプレイヤーウィンドウを点滅させる</summary>
        void Update()
        {
            //自分のウィンドウの場合、点滅させ、目立たせる
            if (isMyWindow && gameObject.activeInHierarchy)
            {
                //点滅タイミング処理
                if (((Time.time - viewMyWindowStartTime) - (int)(Time.time - viewMyWindowStartTime)) * 10 < 5)
                {
                    // The test above takes the fractional part of the seconds since
                    // SetMyColor(true) and multiplies it by ten. At 2.3 s it gives 3 < 5, so the
                    // highlight shows; at 2.7 s it gives 7 and falls to the else branch. The
                    // window therefore blinks once per second, lit for the first half.
                    bgImage.sprite = myPlayerWindowSprite;
                    timeText.color = Color.black;
                }
                else
                {
                    // Returns to whichever background Init or SetName last chose, so the blink
                    // alternates with the default, red or blue sprite; the text colour switches
                    // together with it.
                    bgImage.sprite = baseBgSprite;
                    timeText.color = Color.white;
                }
            }
        }

        /// <summary>初期化する</summary>
        public void Init()
        {
            // リーダー用アイコンをデフォルトでは非表示
            for (int i = 0; i < leaderIconImage.Length; i++)
            {
                // Every leader icon starts hidden; SetLeaderIcon later enables at most one per
                // call and never hides any.
                leaderIconImage[i].enabled = false;
            }

            // シングルの場合はネームタグを表示しない
            if (UserData.GetRaceData().IsSingle())
            {
                // SetName activates the tag again unconditionally, so in single races it must not
                // be called if the tag should stay hidden.
                nameBg.gameObject.SetActive(false);
            }

            // Update's off phase uses this sprite unless SetName runs in an arena race afterwards.
            baseBgSprite = defaultPlayerWindowSprite;

            // 初期化する時に演出無しにしておく
            bossDestroyed.SetActive(false);
            // Stays hidden until SetCountItemNum activates it.
            countItemWindow.SetActive(false);

            // 自分のプレイヤーウィンドウかどうかの判定を初期化する
            isMyWindow = false;
            // Clearing the flag stops the blink in Update; only SetMyColor(true) starts it again.
            viewMyWindowStartTime = default;
        }

        /// <summary>順位をセットする</summary>
        /// <param name="rank"></param>
        public void SetRank(int rank)
        {
            // Ranks 1 to 4 map to rankSprites[0] to [3], so the array needs at least four entries;
            // 0, 5 or negative ranks show rankZeroSprite.
            if (rank >= 1 && rank <= 4)
            {
                rankImage.sprite = rankSprites[rank - 1];
            }
            else
            {
                rankImage.sprite = rankZeroSprite;
            }
        }

        /// <summary>プレイヤー番号をセットする</summary>
        /// <param name="num">プレイヤー番号1～4</param>
        public void SetPlayerNum(int num, bool isArena)
        {
            // A number outside 1 to 4 leaves the previous sprite in place rather than falling
            // back; both arrays need four entries.
            if (num >= 1 && num <= 4)
            {
                playerNumImage.sprite = isArena ? arenaPlayerNumSprites[num - 1] : playerNumSprites[num - 1];
            }
        }

        /// <summary>レースタイムを設定する</summary>
        /// <param name="num">レースタイム(秒)</param>
        public void SetTime(float num, bool isTimeup)
        {
            // A time of exactly zero is shown as a time-up just like isTimeup.
            if (num != 0f && !isTimeup)
            {
                // These three steps round to hundredths of a second: 83.456 becomes 8345.6, then
                // 8346, then 83.46.
                num *= 100;
                num = Mathf.RoundToInt(num);
                num = num / 100;

                //分秒計算
                int min = (int)(num / 60);
                // For 83.46 this gives min = 1 and sec = 23; minutes are not capped, so 6000 s or
                // more prints three digits.
                int sec = (int)(num % 60);
                // The fraction 0.46 is rounded to whole hundredths again to absorb float error,
                // and mse becomes 46, so the text reads "01:23:46".
                float msec = Mathf.RoundToInt((num - (int)num) * 100) / 100f;
                float mse = (msec * 100) % 100;

                timeText.text = string.Format("{0:00}", min) + ":" + string.Format("{0:00}", sec) + ":" + string.Format("{0:00}", mse);
            }
            else
            {
                // Covers both the time-up flag and a zero time.
                timeText.text = "時間切れ";
            }
        }

        /// <summary>自分がどちらかのプレイヤーならウィンドウを目立たせるようにセットする</summary>
        /// <param name="flag">自分なら目立たせる</param>
        public void SetMyColor(bool flag)
        {
            // true restarts the blink clock from now. false only hides the icon and leaves
            // isMyWindow as it was, so only Init stops a blink that has already started.
            if (flag)
            {
                isMyWindow = true;
                viewMyWindowStartTime = Time.time;

                youIconImage.enabled = true;
            }
            else
            {
                youIconImage.enabled = false;
            }
        }

        /// <summary>パートナーマークを表示する判定をセットする</summary>
        /// <param name="flag">パートナーなら目立たせる</param>
        public void SetPartnerColor(bool flag)
        {
            if (flag)
            {
                partnerIconImage.enabled = true;
            }
            else
            {
                partnerIconImage.enabled = false;
            }
        }

        /// <summary>キャラクター画像をセットする</summary>
        public void SetCharacter(int[] charaIds)
        {
            // Fills one characterImage slot per id in order, so the image array must be at least
            // as long as charaIds; extra slots keep their previous sprites.
            for (int i = 0; i < charaIds.Length; i++)
            {
                int id = charaIds[i];

                characterImage[i].sprite = AssetData.GetCharacterIcon(id);
            }
        }

        /// <summary>リーダーアイコンが表示されるキャラクターを決定する</summary>
        /// <param name="leaderCharaId">リーダー用キャラクターのindex</param>
        public void SetLeaderIcon(int leaderCharaId)
        {
            // Only indexes 0 to 2 are accepted, so leaderIconImage needs at least three entries;
            // other values change nothing.
            if (leaderCharaId <= 2 && leaderCharaId >= 0)
            {
                leaderIconImage[leaderCharaId].enabled = true;
            }
        }

        /// <summary>ネームタグの名前をセットする</summary>
        /// <param name="name">プレイヤー名情報</param>
        /// <param name="isRed">赤側カラー設定</param>
        public void SetName(string name, bool isRed = false)
        {
            // Re-activates the tag even if Init hid it for a single race.
            nameBg.gameObject.SetActive(true);

            nameText.text = name;


            //ネームタグの色を設定するのはレース決定した後だが、背景画像はレース決定する前から背景自体が青・赤で使い分けで切り替わるため、先に色もセットしています。
            if (UserData.GetRaceData().IsArena())
            {
                // Arena only. Both the tag colour and baseBgSprite are set here so the background
                // is right at once and Update's blink alternates with the team colour. Outside the
                // arena, colour and background stay as Init left them.
                if (isRed)
                {
                    nameBg.color = redNameTagColor;
                    baseBgSprite = redBgSprite;
                    bgImage.sprite = baseBgSprite;
                }
                else
                {
                    nameBg.color = blueNameTagColor;
                    baseBgSprite = blueBgSprite;
                    bgImage.sprite = baseBgSprite;
                }
            }
        }

        /// <summary>獲得したアイテムの個数をセットする</summary>
        public void SetCountItemNum()
        {
            // Item id and count come from the shared race data, not from a per-player argument, so
            // every window that calls this shows the same values.
            countItemWindow.SetActive(true);
            RaceData raceData = UserData.GetRaceData();

            int countItemId = raceData.countItemId;

            Sprite iconSprite = AssetData.GetItemIcon(countItemId);
            countItemImage.sprite = iconSprite;

            // A count of 3 is shown as "×3".
            countItemNum.text = ("×" + raceData.countItemNum);
        }

        /// <summary>ボス用の撃破エフェクトを表示する</summary>
        public void SetBossDestoryed()
        {
            // Stays active until Init hides it again.
            bossDestroyed.SetActive(true);
        }
    }
}
