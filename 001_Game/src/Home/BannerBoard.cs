/*
 * Runs the home screen banner carousel. Setup stores the list, listens for center changes and
 * starts AddBanners. AddBanners sorts the banners, creates one Image per banner, waits a frame for
 * layout, centers the first one, and sets up the page lamps and arrows. Update moves the carousel
 * forward every 5 s when there are two or more banners. Each center change, manual or automatic,
 * resets that timer through OnCenterChanged. Dispose destroys the active entries and resets the
 * scroll panel.
 */
using Base.Util;
using Farm;
using Game;
using Game.Core.Net;
using Game.Sound;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Home
{
    /// <summary>
    /// バナー
    /// </summary>
    public class BannerBoard : MonoBehaviour
    {
        /// <summary>
        /// Seconds without a center change before AutoMove advances the carousel.
        /// </summary>
        private static readonly float MOVE_WAIT_TIME = 5f;

        [SerializeField]
        private HomeScene homeScene = null;

        [SerializeField]
        private GameObject contents = null;

        [SerializeField]
        private Image prefab = null;

        [SerializeField]
        private RectTransform pager = null;

        [SerializeField]
        private GameObject lampGoup = null;

        /// <summary>
        /// Index 0 is the unlit lamp sprite and index 1 the lit one.
        /// </summary>
        [SerializeField]
        private Sprite[] lampSprites = new Sprite[2];

        [SerializeField]
        private Button leftButton = null;

        [SerializeField]
        private Button rightButton = null;

        [SerializeField]
        private ScrollSnapAndLoop scrollPanel = null;

        /// <summary>
        /// Time.timeSinceLevelLoad of the last center change; 0 means the timer has not started
        /// yet.
        /// </summary>
        private float lastChangeTime;
        private List<NewsResponseData> banners;
        /// <summary>
        /// Index of the centered banner, used by OnClickBanner to pick the banner to report.
        /// </summary>
        private int centerIndex;

        void Start()
        {
        }

        void Update()
        {
            this.AutoMove();
        }

        public void Setup(List<NewsResponseData> banners)
        {
            this.banners = banners;
            this.scrollPanel.onCenterChanged.AddListener(this.OnCenterChanged);
            this.StartCoroutine(this.AddBanners());
        }

        /// <summary>
        /// 状態を削除
        /// </summary>
        public void Dispose()
        {
            foreach (RectTransform child in this.contents.transform)
            {
                // Inactive children are left in place; only active entries are destroyed.
                if (!child.gameObject.activeSelf)
                    continue;

                Destroy(child.gameObject);
            }

            this.banners = null;
            this.scrollPanel.Init();
        }

        // バナーを並べて
        private IEnumerator AddBanners()
        {
            // ソートしてバナーを追加する
            this.banners.Sort((NewsResponseData a, NewsResponseData b) => StringUtil.ToInt(b.sort).CompareTo(StringUtil.ToInt(a.sort)));
            // The sort runs in descending order of the integer sort value, so sort values "3",
            // "10" and "1" are shown as 10, 3, 1.
            foreach (NewsResponseData data in this.banners)
            {
                Image entry = Utility.CreateGameObject<Image>(this.prefab.gameObject, this.contents.transform);
                string url = ServerSettings.GetStorageUrl(data.banner_path);

                // Each sprite is looked up from homeScene by its storage URL.
                entry.sprite = this.homeScene.GetBannerSprite(url);
            }

            // 並び替え
            this.scrollPanel.Refresh(false);

            // ScrollSnapAndLoopのLayoutは1フレーム遅れて処理されるので
            // 1フレーム後にセンターを決定する
            yield return null;

            // センターをセットする
            if (this.banners.Count > 0)
            {
                this.scrollPanel.SetCenter(0);
            }

            this.SetupLamp();
            // The arrows appear only when there is more than one banner to switch between.
            this.leftButton.gameObject.SetActive(this.banners.Count > 1);
            this.rightButton.gameObject.SetActive(this.banners.Count > 1);
        }

        public void OnClickLeft()
        {
            // Left moves by +1 and right by −1; AutoMove uses −1, the same direction as right.
            this.scrollPanel.Move(1);
        }

        public void OnClickRight()
        {
            this.scrollPanel.Move(-1);
        }

        public void OnCenterChanged(int index)
        {
            this.centerIndex = index;
            this.SetLightLamp(index);
            this.lastChangeTime = Time.timeSinceLevelLoad;
        }

        public void OnClickBanner()
        {
            SoundPlayer.PlaySe(SoundConstants.SE_BUTTON);
            // Reports the banner that is centered at the moment of the tap.
            StartCoroutine(Analytics.TrackEvent(Analytics.HOME, this.banners[this.centerIndex].id, 1));
            this.homeScene.OpenScene(Constants.SCENE_INFORMATION, 2);
        }

        // バナーパネル自動移動
        private void AutoMove()
        {
            // With fewer than two banners, the carousel never moves on its own.
            if (this.banners == null || this.banners.Count < 2)
                return;

            float time = Time.timeSinceLevelLoad;

            // 初期化
            if (this.lastChangeTime == 0)
            {
                // The first frame after setup starts the timer, so the first automatic move comes
                // 5 s later.
                this.lastChangeTime = time;
            }

            // 待機時間
            if (time - this.lastChangeTime < MOVE_WAIT_TIME)
                return;

            // 自動で送る
            this.scrollPanel.Move(-1);
            // Restarts the wait; OnCenterChanged may also set this when the move changes the
            // center.
            this.lastChangeTime = Time.timeSinceLevelLoad;
        }

        private void SetupLamp()
        {
            // 不要なオブジェクトを削除する
            Image[] images = this.lampGoup.GetComponentsInChildren<Image>(true);
            for (int i = 0; i < images.Length; i++)
            {
                // Lamps beyond the banner count are hidden; if there are fewer lamps than banners,
                // the extra banners have no lamp.
                images[i].gameObject.SetActive(i < this.banners.Count);
            }

            // ランプが3つ以上の場合、ページャーの長さを再調整する
            if (this.banners.Count > 3)
            {
                Vector2 sizeDelta = this.pager.sizeDelta;
                // For each banner past three, 30 is added to a base width of 165. For example, 5
                // banners give 165 + 2 × 30 = 225.
                sizeDelta.x = 165 + (this.banners.Count - 3) * 30;
                this.pager.sizeDelta = sizeDelta;
            }

            this.SetLightLamp(0);
        }

        private void SetLightLamp(int page)
        {
            Image[] images = this.lampGoup.GetComponentsInChildren<Image>(true);
            for (int i = 0; i < images.Length; i++)
            {
                // Compares every lamp, hidden ones included, with the page index, so exactly the
                // lamp at that index is lit.
                images[i].sprite = this.lampSprites[i == page ? 1 : 0];
            }
        }
    }
}
