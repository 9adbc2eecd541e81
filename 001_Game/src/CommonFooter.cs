using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 共通フッタ
/// </summary>
public class CommonFooter : MonoBehaviour {

    /// <summary>
    /// ホームボタン
    /// </summary>
    [SerializeField]
    private Button homeButton;

    /// <summary>
    /// デバイス情報
    /// </summary>
    [SerializeField]
    private DeviceInfoPanel deviceInfo;

    /// <summary>
    /// 右テロップ
    /// </summary>
    [SerializeField]
    private TickerController ticker;

    public Button HomeButton
    {
        get { return homeButton; }
    }

	#region Initialize
	/// <summary>
    /// 初期化
    /// </summary>
    void Start () 
    {
	}

    /// <summary>
    /// 毎フレーム更新
    /// </summary>
    void Update()
    {
	}
    #endregion

    /// <summary>
    /// 各コンポーネントを初期化する
    /// </summary>
    public void Setup()
    {
        // 各コンポーネントを初期化
        ticker.Setup();
    }

    /// <summary>
    /// ホームボタンの有効/無効を設定する
    /// </summary>
    /// <param name="b">有効=true/無効=false</param>
    public void SetEnabledHomeButton(bool b)
    {
        // Disabling keeps the button visible but makes it ignore input.
        homeButton.interactable = b;
    }
}
