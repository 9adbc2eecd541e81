/*
 * Debug screen for Tapjoy that connects on start if not yet connected, sends a fixed test event or
 * test purchase on button clicks, and returns the common settings to its top mode.
 */
using UnityEngine;
using TapjoyUnity;
using UnityEngine.UI;


public class DebugTapjoy : MonoBehaviour {

    static readonly string EVENT_NAME = "test_android";
    static readonly string PRODUCT_ID = "test_android";
    [SerializeField] private CommonSetting commonSetting;
    [SerializeField] private Text eventText;
    [SerializeField] private Text purchaseText;

	void Start () {

        // The labels show the same fixed values, 0 and 100, that the click handlers send.
        eventText.text = string.Format("name : \"{0}\", value : {1}", EVENT_NAME, 0);
        purchaseText.text = string.Format("productId : \"{0}\", productPrice : {1}", PRODUCT_ID, 100);


        UnityEngine.Debug.Log("Tapjoy.IsConnected : " + TapjoyUnity.Tapjoy.IsConnected);
        if(!Tapjoy.IsConnected)
        {
            Tapjoy.Connect();
        }
	}
	
	
	void Update () {
	
	}

    public void OnClickTrackEvent()
    {
        Tapjoy.TrackEvent(EVENT_NAME, 0);
    }

    public void OnClickTrackPurchase()
    {
        // Price 100 is sent with currency code JPY and null for the last argument.
        Tapjoy.TrackPurchase(PRODUCT_ID, "JPY", 100, null);
    }
    public void OnClickBack()
    {
        commonSetting.SetMode(CommonSetting.Mode.TOP);
    }

}
