/*
 * Shows the login bonus message box for one mode: normal, campaign or VIP. Open picks the master
 * data and today's bonus from the shared LoginBonusContext for that mode. It then fills the period
 * text, rebuilds one LoginBonusItem tile per master day, and shows the decoration image. When the
 * scene started in NEW_BONUS mode and today's bonus has not been taken, the tile for today gets a
 * delayed stamp animation. Open must set mode before the private helpers run, because every helper
 * branches on it.
 */
namespace LoginBonus {
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	using UnityEngine.UI;
	using Base.Util;
	using Game.Core.Data;
	using Game.Core.Net;
	
	// MessageBoxを継承してます。
	public class LoginBonusList : MessageBox {

		[SerializeField] private Image bg;
		[SerializeField] private Image campaignImage;
		/// <summary>
		/// string.Format templates; campaign uses {0} for start and {1} for end, and VIP uses {0}
		/// for expiry.
		/// </summary>
		[SerializeField] private string campaignTextFormat;
		[SerializeField] private string normalTextFormat;
		[SerializeField] private string vipTextFormat;
		[SerializeField] private Text campaignText;
		[SerializeField] private Text normalText;
		[SerializeField] private Text vipText;
		[SerializeField] private GameObject itemPrefab;
		[SerializeField] private Transform itemParent;
		[SerializeField] private AnimationStamp animationStamp;
		[SerializeField] private LoginBonusScene loginBonusScene;

		private LoginBonusScene.Mode mode;
		private AssetLoader loader;
		/// <summary>
		/// Stamp of today's tile when it should animate; otherwise null.
		/// </summary>
		private GameObject stampTarget;
		/// <summary>
		/// Cached by Open for the helpers, and null for modes GetMaster does not handle.
		/// </summary>
		private HomeResponse.LoginBonusMasterData master;




		// ---- LIFECYCLE


		void Start () {
		}

		void Update () {
		}




		// ---- PUBLIC


		public void Open (LoginBonusScene.Mode mode, System.Action<int> onClose = null) {
			// Stops a stamp animation left over from a previous Open, since the tiles it targets
			// are about to be destroyed.
			StopAllCoroutines();
			// Appends disposal to the caller's callback, so the caller's handler runs first and
			// the loader is released on every close.
			onClose += (int o) => {
				if (loader != null) loader.Dispose();
				loader = null;
			};
			base.Open(onClose);

			this.mode = mode;
			this.master = GetMaster();

			bg.sprite = AssetData.GetLoginBonusMain(master.image_path);
			campaignImage.gameObject.SetActive(false);
			campaignText.gameObject.SetActive(mode == LoginBonusScene.Mode.CAMPAIGN);
			normalText.gameObject.SetActive(mode == LoginBonusScene.Mode.NORMAL);
			SetupText();
			SetupItems();
			SetupCampaignImage();
		}




		// ---- PRIVATE


		private HomeResponse.LoginBonusMasterData GetMaster () {
			var masters = LoginBonusContext.GetInstance().master;
			if (mode == LoginBonusScene.Mode.NORMAL) return masters.normal;
			// VIP and campaign masters are dictionaries, and only their first entry is shown.
			if (mode == LoginBonusScene.Mode.VIP) return masters.vip.First().Value;
			if (mode == LoginBonusScene.Mode.CAMPAIGN) return masters.days.First().Value;
			return null;
		}

		private HomeResponse.LoginBonusData GetTodayBonus () {
			var data = LoginBonusContext.GetInstance().data;
			// Each branch takes element 0 of today's array and yields null when that array is
			// empty, so SetupItems then shows no tiles.
			if (mode == LoginBonusScene.Mode.NORMAL && data.normal.Length > 0) return data.normal[0];
			if (mode == LoginBonusScene.Mode.VIP && data.vips.Length > 0) return data.vips[0];
			if (mode == LoginBonusScene.Mode.CAMPAIGN && data.days.Length > 0) return data.days[0];
			return null;
		}

		private void SetupText () {
			// Turns all three labels off before enabling only the one for the current mode, which
			// overrides the toggles Open just made.
			normalText.gameObject.SetActive(false);	// 初期化
			campaignText.gameObject.SetActive(false);
			vipText.gameObject.SetActive(false);

			var ctx = LoginBonusContext.GetInstance();
			var data = ctx.data;
			if (mode == LoginBonusScene.Mode.NORMAL && ctx.ExistsNormalBonus()) {
				normalText.gameObject.SetActive(true);
				normalText.text = string.Format(normalTextFormat, UserData.GetPlayerData().loginDays);
			}
			if (mode == LoginBonusScene.Mode.CAMPAIGN) {
				campaignText.gameObject.SetActive(true);
				// Assumes at least one campaign entry exists in this mode.
				var d = data.days[0];
				var start_date = ServerDateTime.ToDate(d.start_date);
				var end_date = ServerDateTime.ToDate(d.end_date);
				if(start_date == null || end_date == null)
				{
					return;
				}
				// Both dates shift by this configured number of hours. The end also steps back one
				// second, so an end at 00:00 displays as 23:59 of the previous day.
				int hourDiff = SettingMaster.Get<int>("login_bonus_minus_hour");
				string start = start_date.Value.AddHours(hourDiff).ToString("yyyy/MM/dd H:mm");
				string end = end_date.Value.AddHours(hourDiff).AddSeconds(-1).ToString("yyyy/MM/dd H:mm");
				campaignText.text = string.Format(
					campaignTextFormat,
					start,
					end
				);
			}
			if (mode == LoginBonusScene.Mode.VIP) {
				vipText.gameObject.SetActive(true);
				var d = data.vips[0];
				string expiry = ServerDateTime.ToDateTime(d.expiry).Value.ToString("yyyy/MM/dd H:mm");
				vipText.text = string.Format(vipTextFormat, expiry);
			}
		}

		/// <summary>
		/// Tiles come from master.datas, keyed by day number. Each day holds a dictionary of
		/// presents, and entry "1" supplies the icon and count. A day with several presents shows
		/// no count. Days up to today's value count as acquired; with today "3", days 1 to 3 are
		/// stamped.
		/// </summary>
		private void SetupItems () {

			// 初期化
			var itemObjects = itemParent.GetComponentsInChildren<LoginBonusItem>();
			// Destroy is deferred until the end of the frame, so the old tiles are gone before the
			// new ones render.
			foreach (var o in itemObjects) Destroy(o.gameObject);
			stampTarget = null;

			var items = new List<ItemData>();
			var data = GetTodayBonus();
			if (master == null || data == null) return;

			// A flg_taked of "0" means today's bonus is fresh, which is the only case where the
			// stamp animates.
			bool isNew = data.flg_taked == "0";
			int today = StringUtil.ToInt(data.value);
			foreach ( var d in master.datas ) {
				var present = d.Value["1"];
				int o = StringUtil.ToInt(d.Key);
				int num = (d.Value.Count > 1) ? 0 : StringUtil.ToInt(present.data_num);
				// Falls back to the data id when the present has no image path.
				var path = StringUtil.IsNullOrEmpty(present.image_path) ? present.data_id : present.image_path;
				bool bacquired = o <= today;
				items.Add(new ItemData(o, num, path, isNew, bacquired));
			}
			// Sorts by numeric day, because the order in which the dictionary is enumerated
			// decides nothing; the label passed to Setup is the position after this sort.
			items.Sort((ItemData a, ItemData b) => { return a.order.CompareTo(b.order); });

			for (int i = 0; i < items.Count; i++) {
				var item = Utility.CreateGameObject<LoginBonusItem>(itemPrefab, itemParent);
				item.Setup(master, items[i], i+1);
				if (LoginBonusScene.GetStartMode() == LoginBonusScene.Mode.NEW_BONUS && isNew && items[i].order == today) {
					stampTarget = item.GetStampObject();
				}
			}

			if (stampTarget != null) StartCoroutine(StampAnimation());
		}

		/// <summary>
		/// Hides the mask so today's stamp is not visible yet, waits half a second, runs the stamp
		/// animation to completion, then shows the mask again.
		/// </summary>
		private System.Collections.IEnumerator StampAnimation () {
			GameObject mask = stampTarget.transform.parent.gameObject;
			mask.SetActive(false);
			yield return new WaitForSeconds(0.5f);
			yield return StartCoroutine(animationStamp.Play(stampTarget));
			mask.SetActive(true);
		}

		private void SetupCampaignImage () {
			if (master == null) return;
			if (StringUtil.IsNullOrEmpty(master.image_path)) return;
			// The decoration is skipped when the master has more than five days.
			if (master.datas.Count > 5) return;

			campaignImage.gameObject.SetActive(true);
			campaignImage.sprite = AssetData.GetLoginBonusDecoration(master.image_path);
			campaignImage.SetNativeSize();
		}
	}


	// 取得アイテム情報
	public class ItemData {
		/// <summary>
		/// Day number parsed from the master key.
		/// </summary>
		public int order;
		/// <summary>
		/// Count to draw; 0 hides the counter.
		/// </summary>
		public int num;
		public string path;
		public bool isNew;
		public bool acquired;

		public ItemData (int order, int num, string path, bool isNew, bool acquired) {
			this.order = order;
			this.num = num;
			this.path = path;
			this.isNew = isNew;
			this.acquired = acquired;
		}
	}

}
