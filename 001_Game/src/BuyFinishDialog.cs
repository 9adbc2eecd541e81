/*
 * Shows the purchase or exchange completion message, and adds a note and a delayed animation when
 * soul was converted. Open picks the title and text from the shop mode. When there is a
 * conversion, startSoulAnime runs after openTime and starts a coroutine. That coroutine waits out
 * any scene transition, waits half a second more, then hands the converted count to the common
 * menu.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 購入完了ダイアログ.
/// </summary>
public class BuyFinishDialog : MessageBox
{
	private string messageFormat;
	private string titleFormat;
	private string soulConvertNum;

	void Start () 
	{
		titleFormat = string.Empty;
	}

	/// <summary>
	/// メッセージを開く.
	/// </summary>
	public void Open(ShopScene.Mode mode, string soulConvert, System.Action<int> onClose = null)
	{
		if (mode == ShopScene.Mode.MEDAL)
		{
			titleFormat = System.String.Format("交換完了");
			messageFormat = string.Format("交換が完了しました。");
		}
		else
		{
			titleFormat = System.String.Format("購入完了");
			messageFormat = string.Format("購入完了しました。");
		}
		soulConvertNum = soulConvert;
		
		// A null or "0" count means nothing was converted, so there is no extra line and no
		// animation.
		if (soulConvertNum != null && soulConvertNum != "0")
		// ソウル変換あり
		{	
			Invoke("startSoulAnime", openTime);
			messageFormat += "\nぴよソウルに変換されました。";
		}

		base.Open(messageFormat,titleFormat,onClose);
	}

	public void startSoulAnime()
	{
		StartCoroutine(IEStartSoulAnime());
	}

	private IEnumerator IEStartSoulAnime()
	{
		yield return null;
		
		while (true)
		{
			if (CommonScene.IsActiveTransition())
			{
				yield return null;
			}
			else
			{
				break;
			}
		}
		
		yield return new WaitForSeconds(0.50f);
		
		CommonMenuScene.GetInstance().AwakeSoulSonversion(soulConvertNum);
	}
}
