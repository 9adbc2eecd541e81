/*
 * Birthday entry dialog for the shop. Register validates the text. On failure it plays the
 * button's inactive animation, hides this dialog and opens the error dialog, whose close shows
 * this one again. Valid input goes to the confirm dialog, which on Yes calls SetBirthday; that
 * sends the date to the server, reloads the shop list and opens the finish dialog. While enabled
 * it sets the shop's open-birthday-dialogs flag, which the finish dialog clears when it is
 * disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Text.RegularExpressions;

using Game;
using Game.Core.Net;
using Base.Ui;

namespace Shop
{
	/// <summary>
	/// 生年月日入力ダイアログ.
	/// </summary>
	public class AgeVerifyDialog : MonoBehaviour, IEscapeHandler
	{
		/// <summary>
		/// ショップ.
		/// </summary>
		[SerializeField] private ShopScene shopScene;
		/// <summary>
		/// 誕生日入力.
		/// </summary>
		[SerializeField] private InputField birthdayInput;
		/// <summary>
		/// エラーダイアログ.
		/// </summary>
		[SerializeField] private AgeInputErrorDialog ageInputError;
		/// <summary>
		/// 確認ダイアログ.
		/// </summary>
		[SerializeField] private AgeInputConfirmDialog	ageInputConfirm;
		/// <summary>
		/// 完了ダイアログ.
		/// </summary>
		[SerializeField] private AgeInputFinishDialog	ageInputFinish;

		/// <summary>
		/// 確認文章.
		/// </summary>
		private string confirmMessageFormat;

		/// <summary>
		/// 年月日.
		/// </summary>
		private string year;
		private string month;
		private string day;


		/// <summary>
		/// ボタンアニメーション.
		/// </summary>
		ButtonAnimationController button;

		void Start () 
		{
			// The confirm text is read once from the confirm dialog's own message, before Start
			// hides the three sub-dialogs.
			if (string.IsNullOrEmpty(confirmMessageFormat))
			{
				confirmMessageFormat = ageInputConfirm.GetMessage();
			}

			ageInputError.gameObject.SetActive(false);
			ageInputConfirm.gameObject.SetActive(false);
			ageInputFinish.gameObject.SetActive(false);
		}
		
		void Update ()
		{
		
		}

		void OnEnable()
		{
			//ボタンアニメーション.
			button = GetComponent<ButtonAnimationController>();
			if( button != null )
			{
				StartCoroutine(button.Active());
			}

			shopScene.SetIsOpenSetBirthdayDialogs(true);
		}

		/// <summary>
		/// 入力内容チェック.
		/// </summary>
		private bool CheckInputBirthday()
		{
			// 空欄
			if (string.IsNullOrEmpty(birthdayInput.text))
			{
				return false;
			}

			// フォーマットチェック
			var match = Regex.Match(birthdayInput.text, @"(\d{4})(\d{2})(\d{2})");
			if (!match.Success)
			{
				return false;
			}

			// 存在する日付かつ
			// 1900年1月1日〜現在
			year = match.Groups[1].ToString();
			month = match.Groups[2].ToString();
			day = match.Groups[3].ToString();
			DateTime date;
			string dateString = string.Format("{0}/{1}/{2}", year, month, day);
			// TryParse rejects dates that do not exist, such as 2021/02/30.
			if (!DateTime.TryParse(dateString, out date))
			{
				return false;
			}
			if (date.Year < 1900)
			{
				return false;
			}
			// Compared with server time rather than the device clock.
			if (date > ServerDateTime.Now)
			{
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// ダイアログが表示中かどうか.
		/// </summary>
		public bool isActiveDialogs()
		{
			// True while any of the four birthday dialogs is shown.
			return 	gameObject.activeSelf ||
					ageInputConfirm.gameObject.activeSelf ||
					ageInputError.gameObject.activeSelf ||
					ageInputFinish.gameObject.activeSelf;
		}

		/// <summary>
		/// 登録ボタンが押下された.
		/// </summary>
		public void OnClickRegist()
		{
			StartCoroutine(SetRegist());
		}

		/// <summary>
		/// ユーザーのプロフィールを登録する.
		/// </summary>
		private IEnumerator SetRegist()
		{
			bool valid = CheckInputBirthday();
			if (!valid)
			{
				// The inactive animation finishes before this dialog is hidden.
				yield return Inactive();

				gameObject.SetActive(false);
				ageInputError.Open
				(
					(int o) => 
					{
						gameObject.SetActive(true);
					}
				);
				yield break;
			}

			// Passes on the parts that CheckInputBirthday stored.
			ageInputConfirm.Open(confirmMessageFormat, year, month, day);
		}
		/// <summary>
		/// エスケープ時の処理を行う.
		/// </summary>
		public bool OnEscape()
		{
			// Escape acts only when the shop is in front; it then goes home and reports the key as
			// handled.
			if (!this.shopScene.IsFront())
				return false;

			ShopScene.GetInstance().ChangeScene(Constants.SCENE_HOME, false, false);
			return true;
		}

		/// <summary>
		/// 生年月日をセットする.
		/// </summary>
		public void SetBirthday(string birthday)
		{
			// Runs on the shop scene because the confirm step deactivated this object, and Unity
			// cannot run coroutines on an inactive object.
			shopScene.StartCoroutine(ConnectSetBirthday(birthday));
		}

		/// <summary>
		/// 生年月日をセットする(通信中).
		/// </summary>
		private IEnumerator ConnectSetBirthday(string birthday)
		{
			MemberBirthdayConnection con = new MemberBirthdayConnection(birthday);
			con.Connect(true);
			while (!con.isDone)
			{
				yield return null;
			}

			// On success, the finish dialog appears only if the shop list reload succeeds. On
			// error, a generic exception is set only when none is recorded yet. Common exception
			// handling runs in both cases.
			if (string.IsNullOrEmpty(con.error))
			{
				//.- ショップ情報の取得処理を走らせる
				shopScene.GetShopList((bool success) =>
				{
					if (success)
					{
						//完了のダイアログを表示する
						ageInputFinish.Open((System.Action<int>)null);
					}
				});
			}
			else if( BaseSystem.GetException() == null)
			{
				BaseSystem.SetException(new Exception());
			}

			BaseSystem.HandlingException();
		}

		/// <summary>
		/// 非アクティブ.
		/// </summary>
		public IEnumerator Inactive()
		{
			float inactiveTime = button.GetInactiveTime();
			StartCoroutine(button.Inactive());
			yield return new WaitForSeconds(inactiveTime);
		}
	}
}//namespace Shop
