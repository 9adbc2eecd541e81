/*
 * Collects a five-digit room id from number buttons and joins that Photon room, or joins a room
 * directly by a given id string. Digits fill numberTexts left to right while Update blinks the
 * next empty slot, and joining is enabled only after the fifth digit. The Photon callbacks
 * OnJoinedRoom and OnPhotonJoinRoomFailed run the stored joinButtonAction, or show a not-found or
 * error dialog and hide this panel. Enabling hides the top title; disabling restores it and resets
 * the input.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;

public class InputRoomId : MonoBehaviour
{
	// ルームIDを入力するやーつ
	// 10万ルーム対応
	[SerializeField]
	protected Text[] numberTexts;
	
	[SerializeField]
	protected Button joinButton;
	[SerializeField]
	protected GameObject topTitle;
	
	protected Action joinButtonAction;
	
	protected int nowInputId = 0;	// 今入力中のID
	protected int nowPos = 0;		// 今入力中の場所
	
	protected float counter = 0f;	//　一定で点滅するためのカウンタ
	protected float visibleRate = 1f;	// 点滅レート(sec)
	private Color visibleCol = new Color(1f, 1f, 1f, 1f);
	private Color notVisibleCol = new Color(1f, 1f, 1f, 0f);
	
	protected string inputIdString = string.Empty;
	private bool isDirect = false;

	private bool isTopTitleActive = false;
	private ButtonAnimationController button;
	private float inactiveTime;
	
	protected void OnEnable()
	{
		this.button = this.GetComponentInChildren<ButtonAnimationController>();
		if (this.button != null)
		{
			this.inactiveTime = this.button.GetInactiveTime();
			this.StartCoroutine(this.button.Active());
		}

		if(topTitle != null)
		{
			this.isTopTitleActive = topTitle.activeSelf;
			this.topTitle.SetActive(false);
		}
	}

	// シーンスタート時に
	public void Setup (Action act = null)
	{
		for(int i = 0; i < this.numberTexts.Length; i++)
		{
			this.numberTexts[i].text = "－";
			this.numberTexts[i].color = visibleCol;
		}
		
		this.nowInputId = 0;
		this.nowPos = 0;
		
		this.inputIdString = string.Empty;
		
		this.joinButton.interactable = false;
		counter = 0f;
		
		// A null action keeps the previously stored one, so Clear and OnDisable, which call Setup
		// without an action, do not drop it.
		if(act != null)
		{
			this.joinButtonAction = act;
		}
	}
	
	// 数字押した
	public void OnClickNumberButton (int num)
	{
		if(this.nowPos < 0 || this.nowPos > 4)
		{
			return;
		}
		if(num < 0 || num > 9)
		{
			return;
		}
		
		this.numberTexts[nowPos].text = num.ToString();
		this.numberTexts[nowPos].color = visibleCol;
		// Each digit adds num * 10^(4 - pos); e.g. entering 0, 4, 2, 1, 7 builds 4217, which joins
		// as "04217" through the D5 format.
		this.nowInputId += num * (int)Mathf.Pow(10, 4 - nowPos);
		
		this.nowPos++;
		
		if(this.nowPos == 5)
		{
			this.joinButton.interactable = true;
		}
	}
	
	// クリアボタン
	public void OnClickClearButton ()
	{
		Setup();
	}
	
	public void CheckNowInputId()
	{
		this.OnClickJoinButton();
	}
	
	// 参加ボタン
	public virtual void OnClickJoinButton()
	{
		if(this.nowPos < 5)
		{
			return;
		}
		
		// With no network reachability, the connect error dialog opens and no join is attempted.
		if(Application.internetReachability == NetworkReachability.NotReachable)
		{
			ArenaScene.GetInstance().OpenConnectErrorDialog();
			return;
		}
		
		// isDirect false means a failed join will not invoke joinButtonAction.
		this.isDirect = false;
		this.inputIdString = string.Format("{0:D5}", this.nowInputId);
		
		PhotonNetwork.JoinRoom(string.Format("{0:D5}", this.nowInputId));
	}
	
	public void DirectJoinRoom(string roomId, Action act = null)
	{
		this.isDirect = true;
		bool rc =PhotonNetwork.JoinRoom(roomId);
		// The action is stored only when JoinRoom returns true.
		if(rc)
		{
			if(act != null)
			{
				this.joinButtonAction = act;
			}		
		}
	}
	
	protected void OnJoinedRoom()
	{
		if(this.joinButtonAction != null)
		{
			this.joinButtonAction.Invoke();
		}
	}
	
	// -------------------
	// 参加失敗系
	// -------------------
	protected virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg)
	{
		// 該当ルームなかったとか
		if((short)codeAndMsg[0] == ErrorCode.GameDoesNotExist || (short)codeAndMsg[0] == ErrorCode.GameClosed)
		{
			// The short error code at index 0 of codeAndMsg picks this dialog for a missing or
			// closed room; every other code gets the generic one below.
			ArenaScene.GetInstance().notFoundRoomDialog.Open(delegate(int n) { ArenaScene.GetInstance().OnClickDialogCloseButton(); });
		}
		else
		{
			ArenaScene.GetInstance().errorRoomDialog.Open(delegate(int n) { ArenaScene.GetInstance().OnClickDialogCloseButton(); });
		}
		
		// For a direct join the stored action runs even on failure; in every case directRoomId is
		// then reset to 0 and the panel hidden.
		if(this.isDirect)
		{
			if(this.joinButtonAction != null)
			{
				this.joinButtonAction.Invoke();
			}
		}
		
		ArenaData.GetInstance().directRoomId = 0;
		this.gameObject.SetActive(false);
	}	
	
	/// <summary>
	/// Uses the child ButtonAnimationController and inactive time found in OnEnable, and waits for
	/// that duration.
	/// </summary>
	public IEnumerator InactiveAnim()
	{
		this.StartCoroutine(this.button.Inactive());
		yield return new WaitForSeconds(this.inactiveTime);
	}
	
	protected void OnDisable()
	{
		this.Setup();
		if (this.topTitle != null) 
		{
			this.topTitle.SetActive(this.isTopTitleActive);
		}
	}
	
	// 押された場所を点滅させる
	private void Update()
	{
		// Blinks the slot at nowPos: visible for the first half of each visibleRate period and
		// transparent for the second; e.g. with rate 1 it shows at counter 0.3 and hides at 0.7;
		// stops once five digits are entered.
		if(this.nowPos < 5)
		{
			if(Mathf.Abs(this.counter) % this.visibleRate < (this.visibleRate / 2f))
			{
				this.numberTexts[this.nowPos].color = this.visibleCol;
			}
			else
			{
				this.numberTexts[this.nowPos].color = this.notVisibleCol;
			}
			
			this.counter += Time.deltaTime;
		}
	}
}
