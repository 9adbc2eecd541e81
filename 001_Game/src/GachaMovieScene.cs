/*
 * Scene that hosts the gacha movie. LoadAssets loads the cannon sprites from the bundle named by
 * cannonPath in the gacha data, and OnDisable disposes that bundle again. OnShow, and OnEnable
 * when no draw response exists, call GachaMovieController.Init with callbacks that switch to the
 * GachaResultPickup or GachaResult scene.
 */
using Farm;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using DG.Tweening;
using Base.Util;

using Game.Sound;

using System.Security.Cryptography;
using Base.Ui;
using Game.Core.Net;
using Game.Core.Data;

using Gacha;
using GachaMovie;

public class GachaMovieScene : BaseGameScene
{
	[SerializeField]
	private GachaMovieController gachaMovieController = null;
	[SerializeField]
	private Image cannon1 = null;
	[SerializeField]
	private Image cannonTireR = null;
	[SerializeField]
	private Image cannonTireL = null;
	[SerializeField]
	private Image cannon2 = null;

	/// <summary>
	/// One loader per scene instance, shared by LoadAssets and OnDisable.
	/// </summary>
	private Game.Core.Net.AssetLoader loader = new Game.Core.Net.AssetLoader ();

	public override IEnumerator LoadAssets ()
	{
		GachaData gachaData = UserData.GetGachaData ();
		yield return base.LoadAssets ();
		Game.Sound.SoundPlayer.PlayBgm(SoundConstants.BGM_GACHA);

		string bundleName = gachaData.cannonPath;
		// All three requests are queued before a single Load coroutine fetches them.
		this.loader.AddGachaCannonRequest (bundleName, "cannon_1");
		this.loader.AddGachaCannonRequest (bundleName, "cannon_2");
		this.loader.AddGachaCannonRequest (bundleName, "cannon_tire");
		yield return StartCoroutine (loader.Load ());

		ThrowException ();

		// The sprites are read only after loading finishes; the tire sprite serves both wheels.
		this.cannon1.sprite = Game.Core.Data.AssetData.GetGachaCannon (bundleName, "cannon_1");
		this.cannon2.sprite = Game.Core.Data.AssetData.GetGachaCannon (bundleName, "cannon_2");
		this.cannonTireR.sprite = Game.Core.Data.AssetData.GetGachaCannon (bundleName, "cannon_tire");
		this.cannonTireL.sprite = Game.Core.Data.AssetData.GetGachaCannon (bundleName, "cannon_tire");
	}

	void OnDisable ()
	{
		GachaData gachaData = UserData.GetGachaData ();
		// The bundle name is read again from UserData, so it matches the loaded one only if
		// cannonPath has not changed since LoadAssets.
		string bundleName = gachaData.cannonPath;
		loader.Dispose (bundleName);
	}

	void OnEnable ()
	{
		GachaData gachaData = UserData.GetGachaData ();
		// When a draw response is present, Init is left to OnShow.
		if (gachaData.gachaDrawResponse == null) {
			gachaMovieController.Init(() => 
				{
					this.ChangeScene("GachaResultPickup");
				}
				, () => 
				{
					this.ChangeScene("GachaResult");
				}
			);				
			return;
		}
	}

	public override void OnShow ()
	{
		base.OnShow ();
		// Init runs on every show, rebuilding the movie setup from the current draw response.
		gachaMovieController.Init(() => 
			{
				this.ChangeScene("GachaResultPickup");
			}
			, () => 
			{
				this.ChangeScene("GachaResult");
			}
		);	

	}


}
