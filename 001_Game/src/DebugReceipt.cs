using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the last purchase receipt from IAPManager and copies it to the clipboard.
/// </summary>
public class DebugReceipt : MonoBehaviour
{
	[SerializeField]
	private Text receiptText;

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

	public void Open()
	{
		this.gameObject.SetActive(true);

		this.receiptText.text = IAPManager.GetLastReceipt();
	}


	public void OnClickCopy()
	{
		ClipboardPlugin.Copy(this.receiptText.text);
	}

	public void OnClose()
	{
		this.gameObject.SetActive(false);
	}
}
