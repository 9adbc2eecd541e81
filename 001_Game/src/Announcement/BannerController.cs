/*
 * Shows one banner page set or the other by comparing server time with the purchase end date from
 * settings, and resets every page scroll whenever the object is enabled.
 */
using System;
using Tutorial;
using UnityEngine;
namespace Announcement {
    public class BannerController : MonoBehaviour {
        [SerializeField]
        private PageScrollRect[] pageScrollRects;

        // Use this for initialization
        void Start() {
            var endPurchaseDate = DateTime.Parse(SettingMaster.Get<string>("date_end_purchase"));
            // Reaching the end date exactly already counts as past it, because CompareTo returns 0
            // then.
            var isOutDate = Game.Core.Net.ServerDateTime.Now.CompareTo(endPurchaseDate) >= 0;
            pageScrollRects[0].gameObject.SetActive(!isOutDate);
            pageScrollRects[1].gameObject.SetActive(isOutDate);
            transform.Find("Pages/Page3").gameObject.SetActive(!isOutDate);
        }

        void OnEnable() {
            foreach (var p in pageScrollRects) {
                p.Reset();
            }
        }
    }
}
