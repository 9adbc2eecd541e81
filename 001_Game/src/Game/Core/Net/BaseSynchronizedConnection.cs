/*
 * Adds blocking-style handling to a connection: an optional loading screen while it waits, then a
 * fixed order of checks after each reply. Review state comes first, then maintenance and
 * version-up, then saving member credentials, then status handling. A 401 on a call without an
 * invoker starts a RefreshConnection whose invoker is that call. If the refresh succeeds, the
 * original token call is resent with the new token; if it fails, the original is marked done and
 * the error is raised. Timeouts open a retry dialog, every failure goes to
 * BaseSystem.SetException, and the loading screen is always disposed.
 */
namespace Game.Core.Net
{
	using System;
	using Common.Ui;
	using Game.Core.Ui;
	using UnityEngine;
	using Base.Util;

	/// <summary>
	/// 同期コネクション.
	/// </summary>
	public class BaseSynchronizedConnection : BaseConnection
	{
		/// <summary>
		/// ロード画面.
		/// </summary>
		private LoadingScreen loadingScreen;

		/// <summary>
		/// 自身を呼び出したコネクション.
		/// </summary>
		private BaseSynchronizedConnection invoker;

		/// <summary>
		/// リトライ回数.
		/// </summary>
		private int retryCount;

		/// <summary>
		/// 初期化.
		/// </summary>
		public BaseSynchronizedConnection()
		{
		}

		/// <summary>
		/// 通信開始.
		/// </summary>
		/// <param name="isLoading">ロード画面を表示するか.</param>
		public override void Connect(bool isLoading = true)
		{
			// ロード画面を生成.
			if (isLoading) {
				this.loadingScreen = LoadingScreen.SetEnabled();
			}

			// isLoading only decides whether a loading screen is shown here; the base call always
			// receives true.
			base.Connect(true);

			Debug.Log ("url : " + url);
		}

		/// <summary>
		/// 通信レスポンス.
		/// </summary>
		public override void OnResponse ()
		{
			try {
				// The base decrypts and parses the reply and copies a server message into error,
				// so every check below works on the parsed responseObject.
				base.OnResponse ();

				Debug.Log ("responseCode : " + this.responseCode);
				if (this.responseObject != null && !string.IsNullOrEmpty(this.responseObject.message)) {
					Debug.Log ("message : " + this.responseObject.message);
				}

				// Checked first, so review state overrides maintenance, version and status
				// handling.
				if (BaseSystem.IsReviewState()) {
					// レビューステート.
					throw new ReviewStateException ();
				}

				// メンテナンス中はほかを無視.
				if (this.responseObject != null && this.responseObject.maintenance != null) {
					// メンテナンスURLの記録.
					if (this.responseObject.variable != null && this.responseObject.variable.ContainsKey("url_maintenance")) {
						// Stored before throwing, because the throw skips everything after it.
						UserData.GetWebViewData().urlMaintenance = this.responseObject.variable["url_maintenance"];
					}
					throw new MaintenanceException (this.responseObject.maintenance);
				} else if (BaseSystem.CheckVersionCode()) {
					// バージョンアップ中はほかを無視.
					throw new VersionUpException ();
				}

				// 通信内容保存
				if (this.responseObject != null) {
					// Runs even when error is set, so credentials in a failed reply are still
					// saved.
					this.SaveMember (this.responseObject.member);
				}

				if (string.IsNullOrEmpty (this.error)) {

					// トークン再送をする際
					if (this.invoker != null && this.invoker is BaseTokenConnection && this.responseCode == HttpStatus.OK) {

						(this.invoker as BaseTokenConnection).form.SetField ("token", SaveData.GetInstance().token);

						// 再送.
						this.invoker.Connect (true);
					}

				} else {
					// 生成した通信でエラーが出たら、生成元を終了させてエラーを伝える.
					if (this.invoker != null) {
						// Only a connection with an invoker, such as a refresh, gets here. Marking
						// the invoker done ends its wait, and the 401 exception carries the
						// refresh error to BaseSystem.
						this.invoker.isDone = true;
						throw new HttpConnectException (401, this.error);
					}
				}

				// トークンチェックで認証エラーならトークン再取得APIを呼ぶ.
				if (this.invoker == null && this.responseCode == 401) {
					// 自身の通信を止める.
					this.isDone = false;
					// リフレッシュ処理.
					var c = new RefreshConnection ();
					// The original call set isDone to false so that it keeps waiting. On an OK
					// reply, the refresh copies the saved token into the invoker's form and
					// resends it. A refresh has an invoker, so a 401 on it never starts another
					// refresh.
					c.invoker = this;
					c.Connect (true);
				}
				// Timeout ならダイアログ表示
				else if (this.responseCode == Base.Net.HttpConnector.TIMOUT_CODE) {
					// 自身の通信を止める.
					this.isDone = false;
					// isDone stays false while the dialog is open. Choice 0 gives up and reports a
					// timeout exception, and choice 1 reconnects with the same form.
					SystemView.OpenRetryDialog (delegate(int o) {
						if(o == 0) {
							this.isDone = true;
							BaseSystem.SetException(new HttpConnectException(this.responseCode, this.error));
						}
						if(o == 1) {
							this.Connect(true);
						}
					});

				// 無効トークンの場合
				} else if ((this.responseCode == HttpStatus.BAD_REQUEST && this.responseObject.message == "invalid uuid or token") || (this.responseCode != HttpStatus.OK && this.responseCode != HttpStatus.BAD_REQUEST)) {
					// Raised for a 400 with the invalid-token message or for any status other than
					// 200 and 400; other 400 replies fall through without an exception.
					throw new HttpConnectException (this.responseCode, this.error);
				}

			} catch (Exception e) {
				// A thrown exception's message fills error only when no earlier error exists, so a
				// server message keeps priority.
				if (string.IsNullOrEmpty (this.error)) {
					this.error = e.Message;
				}
				BaseSystem.SetException (e);

			} finally {
				// Sits in finally, so the screen goes away on success, on any exception, and also
				// while a refresh or retry dialog is still pending.
				if (this.loadingScreen != null) {
					this.loadingScreen.Dispose ();
				}
			}
		}

		/// <summary>
		/// ユーザ情報保存.
		/// </summary>
		/// <param name="member">レスポンス取得ユーザ情報.</param>
		private void SaveMember(MemberResponse member)
		{
			// Replies without member data change nothing, including the header.
			if (member == null) {
				return;
			}
			var uuid = member.uuid;
			var token = member.token;
			var refreshToken = member.refresh_token;

			// 保存
			var data = SaveData.GetInstance();
			// 保存が発生したら True になるフラグ.
			bool save = false;
			// リフレッシュトークンをアップデート.
			if (!string.IsNullOrEmpty(refreshToken)) {
				// A new refresh token is stored on its own, even without a uuid and token.
				data.refreshToken = refreshToken;
				save = true;
			}
			// uuidとtokenを保存.
			if (!string.IsNullOrEmpty (uuid) && !string.IsNullOrEmpty(token)) {
				// 変更が発生していたら通す.
				if (uuid != data.uuid || token != data.token) {
					// uuid and token are replaced together, and only when both are non-empty and
					// at least one differs, for example the same uuid with a new token.
					data.uuid = uuid;
					data.token = token;
					save = true;
				}
			}

			// 何か変更があったら保存する.
			if (save) {
				data.Save();
			}

			// 一先ず外からアクセスできるのでここでメンバー情報を更新.
			UserData.GetPlayerData ().SetMemberResponse (this.responseObject.member);

			// ヘッダーを更新.
			CommonMenuScene.UpdateHeader ();
		}
	}
}
