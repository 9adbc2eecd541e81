/*
 * Runs a two-state slide switch: changeButton records the new flag, shows or hides the on image,
 * and starts MoveOn or MoveOff to place the knob. An animated move locks the switch until the knob
 * reaches its end. If the object is disabled mid-slide, OnEnable snaps the knob to the end for the
 * current flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Game.Core.Ui;
using Base.Ui;

/// <summary>
/// スワイプスイッチボタン
/// </summary>
namespace Option
{
	public class SwitchButton : MonoBehaviour
	{
		#region 定数

		#endregion

		#region 構造体
		#endregion

		#region enum

		#endregion

		#region アクセッサ

		public bool getFlag()
		{
			return mbFlag;
		}

		#endregion

		#region インスペクタ

		[SerializeField] private Image onImage;
		[SerializeField] private Image btn;

		#endregion

		#region メンバ変数
		// アニメーション中フラグ
		private bool mbBtnAnime = false;
		// on/off
		private bool mbFlag = false;
		// 画像のサイズ
		private Vector2 mImageSize;
		// btnのサイズ
		private Vector2 mBtnSize;
		// 移動量
		private float mfSpeed;
		// ロック
		private bool mbLock = false;
		#endregion

		#region 関数


		private SwitchButton(){

		}



		// Use this for initialization
		void Start()
		{
			//アクティブ
			this.gameObject.SetActive(true);
			// Sizes are read here, so MoveOn and MoveOff only get correct targets after Start has
			// run.
			this.enabled = true;
			//ボタンの画像サイズ取得
			mImageSize = onImage.GetComponent<RectTransform>().sizeDelta;
			//btnサイズ取得
			mBtnSize = btn.GetComponent<RectTransform>().sizeDelta;
			//移動量
			mfSpeed = 10.0f;
			//ロックオフ
			mbLock = false;
			//強制セットアップ
			Setup(false);
		}

		// Update is called once per frame
		void Update()
		{

		}

		// 非アクティブで止まったスライドを再開時に終端へ合わせる
		void OnEnable()
		{
			// A lock still set here means a slide was stopped before it finished, so the knob is
			// moved at once to the end for mbFlag.
			if (this.mbLock == true)
			{
				this.mbLock = false;
				Setup(this.mbFlag);
			}
		}

		public void Setup(bool flag)
		{
			changeButton(flag ,false);
		}

		public void changeButton( bool flag , bool btnAnime = false )
		{
			//ロック中はスワイプ無効
			if( this.mbLock == true)
			{
				return;
			}
			// The lock is set before the move starts. Without animation the move finishes at once
			// and the lock is cleared below; with animation the coroutine clears it when the knob
			// arrives.
			this.mbLock = true;
			//アニメフラグ
			this.mbFlag = flag;
			this.mbBtnAnime = btnAnime;
			//on/offの処理
			if (this.mbFlag == false)
			{
				this.StopCoroutine(MoveOn());
				this.onImage.gameObject.SetActive(false);
				this.StartCoroutine(MoveOff());
			}
			else {
				this.StopCoroutine(MoveOff());
				this.onImage.gameObject.SetActive(true);
				this.StartCoroutine(MoveOn());
			}

			//アニメーション無しならロックを解除
			if (this.mbBtnAnime == false) { this.mbLock = false; }

		}

		public IEnumerator MoveOn()
		{
			// The knob's right edge lines up with the image's right edge, e.g. image width 100 and
			// knob width 40 give x = 30.
			float targetPosX = mImageSize.x / 2 - mBtnSize.x / 2;
			//同フレーム更新アニメ
			if (this.mbBtnAnime == false)
			{
				Vector3 pos = this.btn.transform.localPosition;
				pos.x = targetPosX;
				this.btn.transform.localPosition = pos;
				yield break;
			}
			//フレーム処理
			float speed = mfSpeed;
			// The knob moves 10 units each frame and is clamped onto the target the frame it would
			// pass it.
			while (true)
			{
				Vector3 pos = this.btn.transform.localPosition;
				pos.x += speed;
				if (pos.x > targetPosX)
				{
					pos.x = targetPosX;
					this.btn.transform.localPosition = pos;

					this.mbLock = false;

					yield break;
				}

				this.btn.transform.localPosition = pos;

				yield return null;

			}
		}
		public IEnumerator MoveOff()
		{
			// Mirror of MoveOn: with the same sizes the target is x = -30.
			float targetPosX = -mImageSize.x / 2 + mBtnSize.x / 2;
			//同フレーム更新アニメ
			if (this.mbBtnAnime == false)
			{
				Vector3 pos = this.btn.transform.localPosition;
				pos.x = targetPosX;
				this.btn.transform.localPosition = pos;
				yield break;
			}
			//フレーム処理
			float speed = mfSpeed * -1;
			while (true)
			{
				Vector3 pos = this.btn.transform.localPosition;
				pos.x += speed;
				if (pos.x < targetPosX)
				{
					pos.x = targetPosX;
					this.btn.transform.localPosition = pos;

					this.mbLock = false;

					yield break;
				}

				this.btn.transform.localPosition = pos;

				yield return null;

			}
		}


		/// <summary>
		/// Clicks always animate, so a click during a slide is dropped by the lock.
		/// </summary>
		public void OnClickSwitch()
		{
			if (this.mbFlag == false)
			{
				this.changeButton(true, true);
			}
			else
			{
				this.changeButton(false, true);
			}

		}
		#endregion
	}
}
