/*
 * Plain data holder for one gacha entry, filled by its creator and read by GachaTopItem.Init and
 * its click handlers; each property is a simple get/set over a field.
 */
using System;
using Farm;
using Game.Core.Net;
using Base.Util;
using Game.Util;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using System.Security.Cryptography;
using Base.Ui;

namespace Gacha
{
	public class GachaTopItemInfo
	{
		/// <summary>
		/// ガチャID
		/// </summary>
		private int id = 0;
		public int Id {
			get {
				return this.id;
			}
			set {
				this.id = value;
			}
		}

		/// <summary>
		/// 紐づけニュースID
		/// </summary>
		private string newsId;
		/// <summary>
		/// Converted with StringUtil.ToInt by GachaTopItem; a nonzero result shows the information
		/// object.
		/// </summary>
		public string NewsId {
			get {
				return this.newsId;
			}
			set {
				this.newsId = value;
			}
		}

		/// <summary>
		/// ピックアップキャラリスト
		/// </summary>
		private PickUpInfo[] pickUpInfos = null;
		/// <summary>
		/// A null array turns off the pick-up panels and their rotation in GachaTopItem.
		/// </summary>
		public PickUpInfo[] PickUpInfos {
			get {
				return this.pickUpInfos;
			}
			set {
				this.pickUpInfos = value;
			}
		}

		/// <summary>
		/// ガチャボタンリスト
		/// </summary>
		private ExecutionButtonInfo[] executionButtonInfos = null;
		/// <summary>
		/// GachaTopItem reads Length without a null check, so this must be set. Only the first two
		/// entries are shown.
		/// </summary>
		public ExecutionButtonInfo[] ExecutionButtonInfos {
			get {
				return this.executionButtonInfos;
			}
			set {
				this.executionButtonInfos = value;
			}
		}

		/// <summary>
		/// 告知リンクURL
		/// </summary>
		private string notificationUrl;
		public string NotificationUrl {
			get {
				return this.notificationUrl;
			}
			set {
				this.notificationUrl = value;
			}
		}

		/// <summary>
		/// 終了日時
		/// </summary>
		private string endDateTime;
		/// <summary>
		/// Expected in yyyyMMddHHmmss form, since GachaTopItem parses it with ParseExact.
		/// </summary>
		public string EndDateTime {
			get {
				return this.endDateTime;
			}
			set {
				this.endDateTime = value;
			}
		}

		/// <summary>
		/// Compared with "1" by GachaTopItem; that value keeps the dated end label even for end
		/// years of 2050 or later.
		/// </summary>
		[NonSerialized]
		public string kind;

		/// <summary>
		/// 終了日時
		/// </summary>
		private string viewEndDateTime;
		/// <summary>
		/// Shown as is, so it must already be formatted for display.
		/// </summary>
		public string ViewEndDateTime {
			get {
				return this.viewEndDateTime;
			}
			set {
				this.viewEndDateTime = value;
			}
		}

		/// <summary>
		/// 残回数
		/// </summary>
		private string remainingNumber;
		/// <summary>
		/// Kept as a string. "0" and "-1" hide the remaining-count window; other values are placed
		/// inside the count label.
		/// </summary>
		public string RemainingNumber {
			get {
				return this.remainingNumber;
			}
			set {
				this.remainingNumber = value;
			}
		}

		/// <summary>
		/// バナーの画像
		/// </summary>
		private string bannerPath;
		public string BannerPath {
			get {
				return this.bannerPath;
			}
			set {
				this.bannerPath = value;
			}
		}

		private Sprite bannerSprite;
		/// <summary>
		/// Assigned directly to the banner Image by GachaTopItem.Init.
		/// </summary>
		public Sprite BannerSprite {
			get {
				return this.bannerSprite;
			}
			set {
				this.bannerSprite = value;
			}
		}


		/// <summary>
		/// ガチャの内容(確率)を見る
		/// </summary>
		private Action<GachaTopItemInfo> onClickGachaContents;
		/// <summary>
		/// Invoked with this object as its argument; null means the click is ignored.
		/// </summary>
		public Action<GachaTopItemInfo> OnClickGachaContents {
			get {
				return this.onClickGachaContents;
			}
			set {
				this.onClickGachaContents = value;
			}
		}

		/// <summary>
		/// 告知の詳細を見る
		/// </summary>
		private Action<GachaTopItemInfo> onClickInfomation;
		/// <summary>
		/// Invoked with this object as its argument; null means the click is ignored.
		/// </summary>
		public Action<GachaTopItemInfo> OnClickInfomation {
			get {
				return this.onClickInfomation;
			}
			set {
				this.onClickInfomation = value;
			}
		}

		private int limitHour;

		public int LimitHour {
			get {
				return this.limitHour;
			}
			set {
				this.limitHour = value;
			}
		}

	}
}
