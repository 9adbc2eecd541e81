/*
 * Status panel that, every 0.5 s of level time, redraws a server-time clock, a network icon and a
 * battery icon.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// デバイス情報パネル
/// </summary>
public class DeviceInfoPanel : MonoBehaviour {
	[SerializeField]
	private Image networkImage;

	[SerializeField]
	private Image batteryImage;
	[SerializeField]
	Text timeText;
	[SerializeField]
	private Sprite[] networkSprites = new Sprite[4];
	[SerializeField]
	private Sprite[] batterySprites = new Sprite[4];

	private float lastUpdateTime;
	private bool isWifi;
	private NetworkReachability lastReachability;

	/// <summary>
	/// Starts at -2 so the first status read, if it differs, is logged; afterwards only changes are
	/// logged.
	/// </summary>
	private int lastStatus = -2;

	void Start() {
		isWifi = false;
	}

	void Update() {
		float time = Time.timeSinceLevelLoad;
		if (time - lastUpdateTime < 0.5f) {
			return;
		}

		UpdateTime();
		UpdateNetwork();
		UpdateBattery();
		
		lastUpdateTime = time;
	}

	private void UpdateTime() {
		DateTime now = Game.Core.Net.ServerDateTime.Now;
		timeText.text = now.Hour.ToString ("00") + ":" + now.Minute.ToString ("00");
	}

	private void UpdateNetwork() {
		NetworkReachability reachability = Application.internetReachability;
		// The icon is redrawn only when reachability changes.
		if (reachability == lastReachability) {
			return;
		}

		if (reachability == NetworkReachability.ReachableViaLocalAreaNetwork) {
			isWifi = true;
			networkImage.sprite = networkSprites[0];
		}
		else if (reachability == NetworkReachability.ReachableViaCarrierDataNetwork) {
			isWifi = false;
			networkImage.sprite = networkSprites[1];
		}
		else {
			// isWifi remembers the last connected kind, so losing the connection picks sprite 3
			// after a local area network and sprite 2 after carrier data.
			if (isWifi) {
				networkImage.sprite = networkSprites[3];
			}
			else {
				networkImage.sprite = networkSprites[2];
			}
		}
		// SetNativeSize resizes the image to the new sprite's pixel size.
		networkImage.SetNativeSize();

		lastReachability = reachability;
	}

	private void UpdateBattery() {
		int status = BatteryPlugin.GetBatteryStatus();
		
		if (status != lastStatus) {
			Debug.Log("Battery status : " + status);
		}
		lastStatus = status;
		// Charging shows sprite 3 whatever the level. Otherwise, a level below 0.3 shows sprite 0,
		// below 0.7 sprite 1 and anything higher sprite 2, so 0.5 shows sprite 1.
		if (status == BatteryPlugin.STATUS_CHARGING) {

			batteryImage.sprite = batterySprites[3];
		}
		else {
			float batteryLevel = BatteryPlugin.GetBatteryLevel();
			if (batteryLevel < 0.01f) {
				batteryImage.sprite = batterySprites[0];
			}
			else if (batteryLevel < 0.3f) {
				batteryImage.sprite = batterySprites[0];
			}
			else if (batteryLevel < 0.7f) {
				batteryImage.sprite = batterySprites[1];
			}
			else {
				batteryImage.sprite = batterySprites[2];
			}
		}

		batteryImage.SetNativeSize();
	}

}
