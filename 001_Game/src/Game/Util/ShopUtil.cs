/*
 * Connects the server's shop list to IAPManager. It builds consumable products from every item
 * with price_type "1" across the diamond, vip, bank, medal and all arrays, finds an item again by
 * its serial id, and saves a pending-purchase flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using Base.Util;
using Game.Util;
using Game.Core.Data;
using Game.Core;
using Game.Core.Net;

namespace Game.Util {
    public static class ShopUtil {

        /// <summary>
        /// iap初期化
        /// </summary>
        public static void InitializeIap(ShopListResponse.ShopInfo shopInfo, Action<InitializationFailureReason?> onInitialized, Action<IAPManager.PurchaseResut> onFinishBuy = null, Action<bool> onFinishRestore = null) {
            List<IAPManager.ShopProduct> dataList = new List<IAPManager.ShopProduct>();

            //product生成
            foreach (var data in shopInfo.diamond) {
                // Only price_type "1" items become store products; GetShopItemData applies the
                // same filter.
                if (data.price_type != "1") continue;
                dataList.Add(GetProduct(data));
            }
            foreach (var data in shopInfo.vip) {
                if (data.price_type != "1") continue;
                dataList.Add(GetProduct(data));
            }
            foreach (var data in shopInfo.bank) {
                if (data.price_type != "1") continue;
                dataList.Add(GetProduct(data));
            }
            foreach (var data in shopInfo.medal) {
                if (data.price_type != "1") continue;
                dataList.Add(GetProduct(data));
            }
            foreach (var data in shopInfo.all) {
                if (data.price_type != "1") continue;
                dataList.Add(GetProduct(data));
            }

            // The callbacks are passed through unchanged; the buy and restore callbacks default to
            // null.
            IAPManager.Initialize(dataList, onInitialized, onFinishBuy, onFinishRestore);
        }

        /// <summary>
        /// IAPManagerで使用するshopProductを作成
        /// </summary>
        public static IAPManager.ShopProduct GetProduct(ShopListResponse.ShopItemData data) {
            // The serial id serves as the store product id, and every product is registered as
            // consumable.
            return new IAPManager.ShopProduct() {
                id = data.serial_id,
                type = ProductType.Consumable,
            };
        }

        /// <summary>
        /// プロダクトIDから情報を取得
        /// </summary>
        public static ShopListResponse.ShopItemData GetShopItemData(ShopListResponse.ShopInfo shopInfo, string productId) {
            List<ShopListResponse.ShopItemData[]> shopData = new List<ShopListResponse.ShopItemData[]>();
            shopData.Add(shopInfo.diamond);
            shopData.Add(shopInfo.vip);
            shopData.Add(shopInfo.bank);
            shopData.Add(shopInfo.medal);
            shopData.Add(shopInfo.all);

            //プロダクトID（シリアルID）から商品情報を取得
            foreach (ShopListResponse.ShopItemData[] datas in shopData) {
                foreach (var data in datas) {
                    if (data.price_type != "1") continue;
                    if (data.serial_id != productId) continue;
                    return data;
                }
            }
            return null;
        }

        /// <summary>
        /// 購入保留フラグをセット
        /// </summary>
        public static void SetPendingPurchase(bool b) {
            var saveData = SaveData.GetInstance();
            saveData.isPendingPurchase = b;
            // Saved at once, so the flag is written without waiting for another save.
            saveData.Save();
        }
    }
}
