/*
 * Runs a horizontal news ticker. SetTickerMessage loads the messages for a screen id and spawns
 * one TickerItem per message at the right edge, in shuffled order. Each frame only the current
 * item moves left. It pauses for WAIT_TIME when it reaches x = 0, and once fully past the left
 * edge it is reset to the start and the next item takes over in a cycle. A tap raises the speed
 * until the next pause or switch. The static methods act on the instance set by the constructor
 * and do nothing when none exists.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Base.Util;
using Game.Util;

public class TickerController : MonoBehaviour {
    /// <summary>
    /// ティッカーのプレハブ
    /// </summary>
    [SerializeField]
    private TickerItem tickerPrefab = null;
    /// <summary>
    /// 絵文字のプレハブ
    /// </summary>
    [SerializeField]
    private Image emojiPrefab = null;
    /// <summary>
    /// 絵文字の画像リスト
    /// </summary>
    [SerializeField]
    private List<Sprite> emojiList = null;
    /// <summary>
    /// ティッカーのリスト
    /// </summary>
    private List<TickerItem> tickerList = new List<TickerItem>();
    /// <summary>
    /// Written by every constructor call; the static methods use it.
    /// </summary>
    private static TickerController instance = null;

    /// <summary>
    /// 表示中のティッカーのindex
    /// </summary>
    private int currentTickerIndex = 0;
    /// <summary>
    /// 初期開始位置(スクリーン横サイズ)
    /// </summary>
    private float startPosition = 0f;
    /// <summary>
    /// 連続クリックが出来ないようにするフラグ
    /// </summary>
    private bool isClick = false;
    /// <summary>
    /// 定常動作スピード
    /// </summary>
    private float normalSpeed = 300f;
    /// <summary>
    /// 加速移動スピード
    /// </summary>
    private float highSpeed = 2000f;
    /// <summary>
    /// ティッカーメッセージの配列
    /// </summary>
    private string[] tickerMessages = null;
    /// <summary>
    /// 現在正しく設定されているスクリーンID
    /// </summary>
    private int screenId = 0;
    /// <summary>
    /// ティッカー処理停止時間
    /// </summary>
    static readonly float WAIT_TIME = 1.5f;
    /// <summary>
    /// 次にTickerを使用する場合、停止時間
    /// </summary>
    float waitTime = 0f;

    public TickerController() {
        instance = this;
    }

    void Start() {
    }

    void Update() {
        MoveTicker();
    }

    /// <summary>
    /// ティッカー初期設定
    /// </summary>
    public void Setup()
    {
		// Cancels any pending speed-up.
		isClick = false;
    }

    /// <summary>
    /// ティッカーメッセージの設定
    /// </summary>
    /// <param name="screenId">設定するスクリーンID</param>
    public static void SetTickerMessage(int screenId,int notReadId = 0, int notReadId_2 = 0)
    {
        if (instance == null)
        {
            return;
        }
        instance.SetMessage(screenId, notReadId, notReadId_2);
    }

    /// <summary>
    /// ティッカーメッセージの設定(内部処理)
    /// </summary>
    /// <param name="screenId">設定するスクリーンID</param>
    private void SetMessage(int screenId, int notReadId = 0, int notReadId_2 = 0)
    {
        //既に同じスクリーンIDが設定されていたら何もしない
        if (this.screenId == screenId)
        {
            // The same screen id never rebuilds the items, so the current rotation continues.
            return;
        }

        TickerMaster[] masters = TickerMaster.Get(screenId);
        List<string> textList = new List<string>();
        for (int i = 0; i < masters.Length; i++)
        {
            // Skips up to two message ids; with the defaults of 0, any master entry with id 0 is
            // skipped too.
            if (masters[i].id == notReadId || masters[i].id == notReadId_2) continue;
            textList.Add(masters[i].text);
        }
        tickerMessages = textList.ToArray();
        // Saved only after the messages are built, so the next call with this id returns early.
        this.screenId = screenId;
        CreateTickerItem();
    }

    /// <summary>
    /// ティッカーメッセージを消す
    /// </summary>
    public static void RemoveTickerMessage()
    {
        if (instance == null)
        {
            return;
        }
        // Null messages make CreateTickerItem destroy all items and spawn none. Resetting screenId
        // to 0 lets any nonzero screen id load again afterwards.
        instance.tickerMessages = null;
        instance.CreateTickerItem();
        instance.screenId = 0;
    }

    /// <summary>
    /// 絵文字画像を生成
    /// </summary>
    public Image GetEmoji(string name)
    {
        // List.Find returns null when no sprite has this name, leaving the image without a sprite.
        // The image is created without a parent, so the caller must place it.
        Sprite sprite = emojiList.Find(s => s.name == name);
        Image create = Utility.CreateGameObject<Image>(emojiPrefab.gameObject, null);
        create.sprite = sprite;
        create.SetNativeSize();
        return create;
    }

    /// <summary>
    /// ティッカーメッセージ用のTickerItemを作成
    /// </summary>
    private void CreateTickerItem()
    {
        //一応、リストが空になるまで破棄していく
        tickerList.ForEach(item =>
        {
            // Destroys every existing item before the list is rebuilt.
            Destroy(item.gameObject);
        });
        tickerList.Clear();

        //null、空配列なら動的に生成されないので非表示のまま
        if (tickerMessages == null)
        {
            return;
        }
        //UIの横幅から開始位置を取得
        startPosition = transform.GetComponent<RectTransform>().rect.size.x;
        //メッセージをランダムで表示するためにシャッフルしておく
        tickerMessages.Shuffle();

        for (int i = 0; i < tickerMessages.Length; ++i)
        {
            TickerItem item = Utility.CreateGameObject<TickerItem>(tickerPrefab.gameObject, transform);
            item.Setup(tickerMessages[i]);
            tickerList.Add(item);
            // Every item waits at the start position; MoveTicker moves only the current one.
            SetAnchoredX(item.transform, startPosition);
        }
        currentTickerIndex = 0;
        // Clearing the pause lets the first item start moving at once.
        waitTime = 0;
    }

    /// <summary>
    /// ティッカーの移動
    /// </summary>
    private void MoveTicker()
    {
        //ティッカーリスト内が空なら何もしない
        if (tickerList.Count == 0)
        {
            return;
        }
		// 現在表示している TickerItem
        TickerItem current = tickerList[currentTickerIndex];

        RectTransform rect = current.GetComponent<RectTransform>();

        // While pausing, the timer counts down and any speed-up is cancelled.
        if (waitTime > 0)
        {
            isClick = false;
            waitTime -= Time.deltaTime;
            return;
        }
        //現在表示中のTickerが表示しきられたら
        if (rect.anchoredPosition.x < -current.GetWidth())
        {
            isClick = false;
            SetAnchoredX(current.transform, startPosition);
            //表示中のティッカートのindexを、最大数以内におさめつつ、インクリメントする
            currentTickerIndex = ++currentTickerIndex % tickerList.Count;
            // Resetting to exactly 0 re-arms the centre pause for the next item.
            waitTime = 0;
            return;
        }

        //現在表示中ののtickerを横にずらす
        float diff = Time.deltaTime * (this.isClick ? highSpeed : normalSpeed);
        rect.anchoredPosition += Vector2.left * diff;


        // 表示位置が中央に差し掛かったら一時停止
        if (waitTime == 0)
        {
            // 表示位置が0になったら停止
			if(rect.anchoredPosition.x <= 0f)
            {
				isClick = false;
                waitTime = WAIT_TIME;
                // Snaps x to exactly 0 so the message stops at the same spot however far the last
                // frame moved it.
                Utility.SetAnchoredPosition(rect, 0f, float.NaN);
            }
        }
    }

    /// <summary>
    /// Tickerを加速移動させるイベント対応
    /// </summary>
    public void OnClickTicker()
    {
        // Repeated taps do nothing until the speed-up is cleared by a pause or a switch.
        if (this.isClick) return;
        this.isClick = true;
    }

    /// <summary>
    /// 座標を変更
    /// </summary>
    public static void SetAnchoredX(Transform trans, float x)
    {
        // Changes only x and keeps the current y; does nothing when no RectTransform is present.
        RectTransform rect = trans.GetComponent<RectTransform>();
        if (rect == null)
        {
            return;
        }

        Vector3 temp = rect.anchoredPosition;
        temp.x = x;
        rect.anchoredPosition = temp;
    }
}
