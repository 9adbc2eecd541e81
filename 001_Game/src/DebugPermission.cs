/*
 * Shows whether camera and microphone permissions are granted and requests the missing ones. Open
 * activates the panel and reads both permissions into grantedCamera and grantedRecordAudio.
 * OnClickGrant asks only for the permissions those flags mark as missing. Its callback logs each
 * result and rereads the permissions.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class DebugPermission : MonoBehaviour
{
	[SerializeField]
	private Text permissionText;

	/// <summary>
	/// パーミッションがあるか
	/// </summary>
	bool grantedCamera;
	bool grantedRecordAudio;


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
	
		SetPermission();
	}


	public void OnClickGrant()
	{
		List<string> permissions = new List<string>();

		if( !this.grantedCamera )
		{
			permissions.Add(PermissionManager.PERMISSION_CAMERA);
		}

		if( !this.grantedRecordAudio )
		{
			permissions.Add(PermissionManager.PERMISSION_RECORD_AUDIO);
		}

		// When both permissions are already granted, no request is made.
		if( permissions.Count == 0 )
		{
			return;
		}

		PermissionManager.GrantPermission(permissions.ToArray(), (results)=>{
			foreach(var result in results)
			{
				Debug.Log("permission : " + result);
			}

			// Rereading the permissions after the request updates both flags and the text, so the
			// next grant only asks for what is still missing.
			SetPermission();
		});
	}

	public void OnClose()
	{
		this.gameObject.SetActive(false);
	}

	private void SetPermission()
	{
		string str = string.Empty;

		// カメラ
		this.grantedCamera = PermissionManager.GrantedPermission(PermissionManager.PERMISSION_CAMERA);
		str = "CAMERA: " + this.grantedCamera;

		// マイク
		this.grantedRecordAudio = PermissionManager.GrantedPermission(PermissionManager.PERMISSION_RECORD_AUDIO);
		str += "\nRECORD_AUDIO: " + this.grantedRecordAudio;

		this.permissionText.text = str;
	}
}
