/*
 * One arena entry on the arena map. Setup fills the images and texts from an ArenaInfoData and
 * records the arena's rank, whether it is the player's current rank, and whether it is rank 1. The
 * arrow, tower and background all start hidden. Tapping the arena image selects the entry: the
 * arrow appears only on the current rank, and the tower appears on every rank except 1. The tower
 * is moved once under the main menu's tower root. The info button plays its press animation under
 * a UI lock, then asks the main menu to open the info window.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Base;
using Base.Util;
using Base.Ui;
using Game.Core.Net;
using Game.Sound;

namespace Arena
{
    public class ArenaMapContent : MonoBehaviour
    {
        [SerializeField]
        private GameObject towerObj;                    // タワーのオブジェクト

        [SerializeField]
        private Image arenaImage;                       // アリーナイメージ

        [SerializeField]
        private Image arenaBgImage;                     // アリーナイメージ(背景)

        [SerializeField]
        private Image symbolImage;                      // シンボルイメージ

        [SerializeField]
        private Text arenaRank;                         // アリーナランク

        [SerializeField]
        private Text arenaName;                         // アリーナ名

        [SerializeField]
        private Text trophyPoint;                       // 必要トロフィー数

        [SerializeField]
        private GameObject belongArenaArrow;            // 所属しているアリーナの矢印

        [SerializeField]
        private Image weatherImage;                     // 天気アイコン

        [SerializeField]
        private Text weatherName;                       // 天気名

        [SerializeField]
        private Image attributeImage;                   // データ参照用属性アイコン

        [SerializeField]
        private Image ribbonImage;                      // リボン画像

        [SerializeField]
        private Image trophyImage;                      // トロフィー画像

        /// <summary>
        /// Numeric form of the string rank, parsed in Setup.
        /// </summary>
        [NonSerialized]
        public int rank;

        /// <summary>
        /// True when this entry's rank equals ArenaData's current arena rank.
        /// </summary>
        [NonSerialized]
        public bool isNowRank;

        [NonSerialized]
        public bool isBaseRank;

        // 情報ボタンのアニメーター
        [SerializeField]
        private Animator infoButton;

        // アリーナID
        private int arenaId;

        // タワー設定済みか
        private bool setupTower;

        public void Setup(ArenaResponse.ArenaInfoData arenaInfo)
        {
            this.arenaId = StringUtil.ToInt(arenaInfo.id);
            this.arenaImage.sprite = Game.Core.Data.AssetData.GetArenaKeyVisual(arenaInfo.icon_path);
            this.arenaBgImage.sprite = Game.Core.Data.AssetData.GetArenaKeyVisualBg(arenaInfo.icon_path);
            this.symbolImage.sprite = Game.Core.Data.AssetData.GetArenaSymbol(arenaInfo.icon_path);
            this.attributeImage.sprite = Game.Core.Data.AssetData.GetArenaAttribute(arenaInfo.icon_path);
            // Called after the sprite is assigned, so the symbol takes that sprite's pixel size.
            this.symbolImage.SetNativeSize();
            this.arenaName.text = arenaInfo.name;
            this.arenaRank.text = "アリーナ" + arenaInfo.rank;
            // Shows the trophy range, e.g. lower 100 and upper 300 gives "100～300".
            this.trophyPoint.text = arenaInfo.trophy_lower + "～" + arenaInfo.trophy_upper;
            this.weatherName.text = arenaInfo.weather.name;
            this.weatherImage.sprite = Game.Core.Data.AssetData.GetWeatherIcon(arenaInfo.weather.image_path);
            this.rank = StringUtil.ToInt(arenaInfo.rank);
            this.isNowRank = StringUtil.ToInt(arenaInfo.rank) == ArenaData.GetCurrentArenaRank();
            this.isBaseRank = StringUtil.ToInt(arenaInfo.rank) == 1;
            // Everything that depends on selection starts hidden until SetBelongArenaArrow
            // decides.
            this.belongArenaArrow.SetActive(false);
            this.towerObj.SetActive(false);
            this.arenaBgImage.gameObject.SetActive(false);
        }

        private void SetupTower() {
            // The guard makes the reparenting happen only on the first call; later calls leave the
            // tower where it is.
            if (this.setupTower) return;
            this.setupTower = true;
            // After this the tower sits outside this entry's hierarchy and is shown or hidden only
            // through towerObj.SetActive.
            towerObj.transform.SetParent(ArenaScene.GetMainMenu().GetTowerRootTransform());
        }

        public void SetBelongArenaArrow(bool isShow)
        {
            this.SetupTower();
            // The background image shows only in the unselected state.
            this.arenaBgImage.gameObject.SetActive(!isShow);
            if (isShow)
            {
                this.belongArenaArrow.SetActive(this.isNowRank);
                // Rank 1 never shows a tower.
                this.towerObj.SetActive(!this.isBaseRank);
            }
            else
            {
                this.belongArenaArrow.SetActive(false);
                this.towerObj.SetActive(false);
            }
        }

        /// <summary>
        /// アリーナ情報表示ボタンを押した時の処理
        /// </summary>
        public void OnClickInfoButton()
        {
            StartCoroutine(this.SetInfoButton());
        }

        private System.Collections.IEnumerator SetInfoButton()
        {
            // The lock is held until both the animation wait and the main menu call have finished.
            using (new UiLocker())
            {
                SoundPlayer.PlaySe(SoundConstants.SE_BUTTON02, false);
                this.infoButton.Play("ButtonPressed",0,0);
                // Waits for the length of layer 0's current state, as read right after Play.
                yield return new WaitForSeconds(this.infoButton.GetCurrentAnimatorStateInfo(0).length);
                ArenaScene.GetMainMenu().ArenaInfoButton(this.arenaId);
            }
        }

        /// <summary>
        /// 基礎アリーナ画像を押した時の処理
        /// </summary>
        public void OnClickArenaImage()
        {
            // The main menu updates first, then this entry switches to the selected state.
            ArenaScene.GetMainMenu().OnClickArenaImage();
            this.SetBelongArenaArrow(true);
        }

        /// <summary>
        /// アリーナ画像の色を設定
        /// </summary>
        /// <param name="keyvisualColor"></param>
        public void SetArenaImageColor(Color keyvisualColor)
        {
            this.arenaImage.color = keyvisualColor;
        }

        /// <summary>
        /// リボン画像とトロフィー画像の色を設定
        /// </summary>
        /// <param name="color"></param>
        public void SetRibbonTrophyColor(Color color)
        {
            // Also recolors the rank and trophy texts, not only the two images.
            this.ribbonImage.color = color;
            this.trophyImage.color = color;
            this.arenaRank.color = color;
            this.trophyPoint.color = color;
        }

        /// <summary>
        /// ボタンのインタラクティブを設定
        /// </summary>
        /// <param name="color"></param>
        public void SetButtonEnabled(Color color, bool enabled)
        {
            // Both components are fetched from the animator's object on every call.
            this.infoButton.GetComponent<Image>().color = color;
            this.infoButton.GetComponent<Button>().interactable = enabled;
        }
    }
}
