/*
 * Drives one shop tab. SetMode shows the panel for the chosen mode; Setup also restarts that
 * mode's clerk, refreshes the item counter and waits for the item list to build. Buying and detail
 * views run as coroutines. A purchase may first initialize in-app purchasing behind a loading
 * screen and then asks for confirmation; a detail view loads its image before opening a dialog.
 */
using System.Collections;
using System.Collections.Generic;
using Base.Util;
using Game.Core.Data;
using Game.Core.Net;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Common.Ui;
using Base.Ui;

namespace Shop
{
	public class ShopScreen : MonoBehaviour, IEscapeHandler
	{
		[SerializeField]
		private ShopScene shopScene;

		[SerializeField]
		private List<GameObject> shops;

		[SerializeField]
		private ShopItemList shopItemList;

		[SerializeField]
		private DiamondConfirmDialog diamondConfirmDialog;

		[SerializeField]
		private DetailDialog detailDialog;

		[SerializeField]
		private BuyConfirmDialog buyConfirmDialog;

		[SerializeField]
		private List<Clerk> clerks;

		[SerializeField]
		private ItemNumView itemNumView;

		[SerializeField]
		private GameObject endText;

		[SerializeField]
		private Text[] menuText;

		private void Start()
		{
			this.shopScene.SetInitAnimationTitle();
		}

		private void Update()
		{
		}

		public void Init(ShopScene.Mode mode)
		{
			this.SetMode(mode);
			this.itemNumView.Setup(null);
		}

		public IEnumerator Setup(ShopScene.Mode mode, ShopListResponse.ShopInfo shopInfo, bool savePosition = false)
		{
			this.SetMode(mode);
			// Modes are counted from 1 here, so mode 1 maps to index 0 of both clerks and shops.
			this.clerks[(int)mode - 1].Init();
			ShopListResponse.ShopItemData[] data = this.shopScene.GetShopItems(mode);
			this.itemNumView.Setup(data);
			yield return base.StartCoroutine(this.shopItemList.Setup(data, savePosition));
			yield break;
		}

		private void SetMode(ShopScene.Mode mode)
		{
			for (int i = 0; i < this.shops.Count; i++)
			{
				this.shops[i].SetActive(i == (int)mode - 1);
			}
			// The purchase end date comes from a setting string. Once server time reaches it, the
			// VIP and DIAMOND tabs lose their menu labels and show endText, and other modes hide
			// it; before that date endText is left as it is.
			System.DateTime d = System.DateTime.Parse(SettingMaster.Get<string>("date_end_purchase"));
			if (ServerDateTime.Now.CompareTo(d) >= 0)
			{
				if (mode == ShopScene.Mode.VIP || mode == ShopScene.Mode.DIAMOND)
				{
					foreach (Text text in this.menuText)
					{
						text.text = string.Empty;
					}
					this.endText.SetActive(true);
				}
				else
				{
					this.endText.SetActive(false);
				}
			}
		}

		public void SetEnabledTransitionAnimation(bool b)
		{
			// Passing true includes inactive items, and only direct children of each item that
			// carry a ButtonAnimationController are toggled.
			foreach (ShopItem item in this.shopItemList.content.GetComponentsInChildren<ShopItem>(true))
			{
				foreach (Transform child in item.transform)
				{
					ButtonAnimationController buttonAnimation = child.GetComponent<ButtonAnimationController>();
					if (!(buttonAnimation == null))
					{
						buttonAnimation.gameObject.SetActive(b);
						buttonAnimation.SetEnabledTransitionAnimation(b);
					}
				}
			}
		}

		public void OnClickBack()
		{
			this.shopScene.SetScreenModeWithWipe(ShopScene.Mode.MENU);
		}

		public bool OnEscape()
		{
			// Returning false leaves Escape to other handlers while the scene is behind another
			// one or a dialog is open.
			if (!this.shopScene.IsActiveAndFront())
			{
				return false;
			}
			if (this.shopScene.IsOpenDialogs())
			{
				return false;
			}
			this.OnClickBack();
			return true;
		}

		public void OnClickDiamondConfirm()
		{
			this.diamondConfirmDialog.Open(null);
		}

		public void Buy(ShopListResponse.ShopItemData data)
		{
			base.StartCoroutine(this.BuyRoutine(data));
		}

		private IEnumerator BuyRoutine(ShopListResponse.ShopItemData data)
		{
			// Only price type "1" needs in-app purchasing ready; if initialization reports a
			// failure reason, an error dialog opens instead of the confirmation.
			if (data.price_type == "1")
			{
				using (LoadingScreen loadingScreen = LoadingScreen.SetEnabled())
				{
					yield return this.shopScene.InitializeIapRoutine();
				}
				InitializationFailureReason? value = this.shopScene.GetIapInitializationError();
				if (value != null)
				{
					this.shopScene.OpenErrorDialog(value);
					yield break;
				}
			}
			this.buyConfirmDialog.Open(data, ShopScene.GetCurrentMode(), delegate(int o)
			{
				// Only a dialog result of 1 goes on to the purchase.
				if (o != 1)
				{
					return;
				}
				this.shopScene.Buy(data);
			});
			yield break;
		}

		public void OpenDetail(ShopListResponse.ShopItemData data)
		{
			base.StartCoroutine(this.StartLoadBundles(data));
		}

		private IEnumerator StartLoadBundles(ShopListResponse.ShopItemData data)
		{
			string path = data.detail_image_path;
			AssetLoader loader = new AssetLoader();
			using (LoadingScreen screen = LoadingScreen.SetEnabled())
			{
				loader.AddTextureRequest(data.detail_image_path);
				yield return base.StartCoroutine(loader.Load());
				// On a load error the shared exception handler runs and no dialog opens.
				if (BaseSystem.GetException() != null)
				{
					BaseSystem.HandlingException();
					yield break;
				}
				this.detailDialog.Open(loader.GetTexture(path), delegate(int o)
				{
					// The loader, and with it the texture, is disposed only when the dialog
					// invokes this callback.
					loader.Dispose();
				});
			}
			yield break;
		}
	}
}
