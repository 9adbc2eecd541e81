/*
 * Launches a race item for one player by mapping its string ID to the matching item behaviour.
 * Init stores the using player and the other racers. SetUp(itemId, animations) must run before Use
 * so that each serialized item has its Spine animations and game controller cached. Use finds the
 * player's active Character and picks the racer one rank ahead as the target. It then records
 * stats for the local player, reads the master row for the ID, and either drives the serialized
 * item directly or clones it under the player's item manager and calls Use on the clone.
 */
using Race.Item;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;

namespace Race.Item
{
    public class ItemManager : MonoBehaviour
    {
        // 各アイテムのデータ
        [SerializeField] private GreenPotion greenPotion;
        /// <summary>
        /// Banana, Missile, TrackingMissile, GuerillaHeavyRain, PoisonMushroom and SpiderNest serve
        /// as templates that Use clones on each use. The other items are driven in place, so a
        /// later use reuses the same object.
        /// </summary>
        [SerializeField] private YellowPotion yellowPotion;
        [SerializeField] private BluePotion bluePotion;
        [SerializeField] private SnailEngine snailEngine;
        [SerializeField] private Banana banana;
        [SerializeField] private Missile missile;
        [SerializeField] private TrackingMissile trackingMissile;
        [SerializeField] private LaneChangeDisabledSign laneChangeDisabledSign;
        [SerializeField] private ChangeDisableIndicator changeDisableIndicator;
        [SerializeField] private GuerillaHeavyRain guerillaHeavyRain;
        [SerializeField] private PoisonMushroom poisonMushroom;
        [SerializeField] private SpiderNest spiderNest;
        [SerializeField] private JumpSpring jumpSpring;
        [SerializeField] private BoostItem boostItem;

        // アイテム提示者・対象者の情報
        [SerializeField] private Player player;
        /// <summary>
        /// Filled by Init from the caller's list. Use reads each entry's rank at the moment of the
        /// call to find the target.
        /// </summary>
        [SerializeField] private Player[] enemys;
        /// <summary>
        /// Set by Use to an active Character found among the player's children. The value is kept
        /// between calls rather than cleared.
        /// </summary>
        private Character character;

        #region 定数

        /// <summary>
        /// Item IDs are strings. Use also parses them with StringUtil.ToInt to key the master
        /// table, so "910006" reads master row 910006.
        /// </summary>
        public const string GREEN_POTION             = "910001"; // 緑のポーション      
        public const string YELLOW_POTION            = "910002"; // 黄のポーション      
        public const string BLUE_POTION              = "910003"; // 青のポーション      
        public const string SNAIL_ENGINE             = "910004"; // かたつむりのエンジン  
        public const string BANANA                   = "910005"; // バナナの皮         
        public const string MISSILE                  = "910006"; // ミサイル           
        public const string TRACKING_MISSILE         = "910007"; // 追尾ミサイル        
        public const string LANE_CHANGE_DISABLED_SIGN= "910008"; // レーンチェンジ不可のしるし     
        public const string CHANGE_DISABLE_INDICATOR = "910009"; // チェンジ無効のしるし
        public const string GUERILLA_HEAVY_RAIN      = "910010"; // ゲリラ豪雨
        public const string POISON_MUSHROOM          = "910011"; // どく胞子
        public const string SPIDER_NEST              = "910012"; // クモの巣
        public const string JUMP_SPRING              = "910013"; // バネ
        public const string BOOST_ITEM               = "910014"; // ブースト

        #endregion

        /// <summary>
        /// チームハチャメチャ用ブーストの額
        /// </summary>
        private static Dictionary<string, int> chReduceItemBoostAmount;

        /// <summary>
        /// ランタグ戦用ブーストの額
        /// </summary>
        private static Dictionary<string, int> otherReduceItemBoostAmount;

        /// <summary>
        /// 大会用ブーストの額
        /// </summary>
        private static Dictionary<string, int> tournamentReduceItemBoostAmount;

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="player">提示者</param>
        /// <param name="enemys">対象者リスト</param>
        public void Init(Player player, List<Player> enemys, bool isHiyokoBoxSetup)
        {
            this.player = player;
            // ToArray copies the list, so later changes to the caller's list do not reach this
            // manager.
            this.enemys = enemys.ToArray();

            // Unit item recording in Use is on only when the setup is not the HiyokoBox one. Until
            // Init runs, isSetUnitItem is false.
            isSetUnitItem = !isHiyokoBoxSetup;
        }

        /// <summary>
        /// アイテム所持有無設定フラグ
        /// </summary>
        private bool isSetUnitItem;

        /// <summary>
        /// アイテムを使う
        /// </summary>
        /// <param name="itemId">使うアイテムのID</param>
        public void Use(string itemId)
        {
            // アクティブ中のCharacterを取得
            Character[] targetCharacters = player.GetComponentsInChildren<Character>();
            // The loop does not break, so when several children report active, the last one in the
            // array is kept.
            for (int i = 0; i < targetCharacters.Length; ++i)
            {
                if (targetCharacters[i].IsActive())
                {
                    this.character = targetCharacters[i];
                }
            }

            // Because the field keeps its earlier value, this returns only when no active
            // Character has been found on this call or any earlier one. In that case no
            // exclamation, stat or item effect happens.
            if (character == null)
            {
                return;
            }

            // アイテムを使うプレイヤーのタゲとなる相手を探す
            Player target = null;
            // A racer in rank 1 has nobody ahead, so its target stays null. Otherwise the target
            // is the enemy whose rank is one lower: a player in rank 3 targets the enemy in rank
            // 2. If no rank matches, target stays null.
            if (player.rank != 1)
            {
                for (int i = 0; i < enemys.Length; ++i)
                {
                    if (player.rank == enemys[i].rank + 1)
                    {
                        target = enemys[i];
                        break;
                    }
                }
            }
            // Only TrackingMissile receives this transform, and a null target is passed on
            // unchanged.
            Transform targetTransform = null;
            if (target != null)
            {
                targetTransform = target.transform;
            }

            // アイテムデータ
            Dictionary<int, RaceItemMaster> raceItemMaster = MasterData.GetInstance().raceItemMaster;

            // アイテムを使用した際に！を表示する
            if (!player.IsMine())
            {
                // The exclamation is shown only for racers other than the local one.
                RaceScene.GetGameController().ShowSkillExclamation(player.id);
            }

            // リーダースキル発動条件チェック
            player.CheckLeaderSkillMonmentCondition(LeaderSkillMaster.Condition.USE_ITEM);

            if (player.IsMine() == true)
            {
                // For the local player, the ID recorded comes from GetMyPlayer's itemId converted
                // to a string, not from the itemId argument.
                UserData.GetRaceData().stat.itemIds.Add(RaceScene.GetGameController().GetMyPlayer().itemId.ToString());

                if (isSetUnitItem)
                {
                    // unitItemId is overwritten on each use, so it holds the most recent item.
                    UserData.GetRaceData().stat.unitItemId = RaceScene.GetGameController().GetMyPlayer().itemId.ToString();
                }
            }

            // アイテムを使用する
            int _itemMasterIndex = Base.Util.StringUtil.ToInt(itemId);
            // Master times are divided by 1000 before use, so a time of 2500 becomes 2.5f seconds.
            // An ID with no case here launches nothing, but by this point the stats, exclamation
            // and leader skill check have already run.
            switch (itemId)
            {
                case GREEN_POTION:
                    greenPotion.Use(player.transform, character, raceItemMaster[_itemMasterIndex].param[0], raceItemMaster[_itemMasterIndex].soundIds[0]); break;
                case YELLOW_POTION:
                    yellowPotion.Use(player.transform, character, raceItemMaster[_itemMasterIndex].param[0], raceItemMaster[_itemMasterIndex].soundIds[0]); break;
                case BLUE_POTION:
                    bluePotion.Use(player.transform, player, raceItemMaster[_itemMasterIndex].param[0], raceItemMaster[_itemMasterIndex].soundIds[0]); break;
                case SNAIL_ENGINE:
                    // The speed rate param is divided by 100, so 150 becomes 1.5f. Row 910004 is
                    // read directly for the rate and the second time, and it is the same row
                    // _itemMasterIndex gives for this ID.
                    snailEngine.Use(player.transform, character, raceItemMaster[_itemMasterIndex].time[0] / 1000f, raceItemMaster[910004].param[0] / 100f, raceItemMaster[910004].time[1] / 1000f, raceItemMaster[_itemMasterIndex].soundIds[0]); break;
                case BANANA:
                    // The clone is instantiated from the serialized template under the player's
                    // item manager and placed at local origin. SetUp(template) then relinks the
                    // clone's child animations by the template's child names, and only then is Use
                    // called.
                    Banana _banana = Utility.CreateGameObject(banana.gameObject, player.itemManager.transform).GetComponent<Banana>();
                    Utility.SetLocalPosition(_banana.transform, 0, 0, 0);
                    _banana.SetUp(banana);
                    _banana.Use(player, player.transform, raceItemMaster[_itemMasterIndex].time[0] / 1000f, raceItemMaster[_itemMasterIndex].soundIds[0], raceItemMaster[_itemMasterIndex].soundIds[1]); break;
                case MISSILE:
                    Missile _missile = Utility.CreateGameObject(missile.gameObject, player.itemManager.transform).GetComponent<Missile>();
                    Utility.SetLocalPosition(_missile.transform, 0, 0, 0);
                    _missile.SetUp(missile);
                    // The first argument is the user's own transform, so the missile starts at the
                    // user's x. param[0] is a raw speed that Missile multiplies by 10.
                    _missile.Use(player.transform, player, raceItemMaster[_itemMasterIndex].param[0], raceItemMaster[_itemMasterIndex].time[0] / 1000f, raceItemMaster[910006].time[1] / 1000f, raceItemMaster[_itemMasterIndex].soundIds[0], raceItemMaster[_itemMasterIndex].soundIds[1]); break;
                case TRACKING_MISSILE:
                    TrackingMissile _trackingMissile = Utility.CreateGameObject(trackingMissile.gameObject, player.itemManager.transform).GetComponent<TrackingMissile>();
                    Utility.SetLocalPosition(_trackingMissile.transform, 0, 0, 0);
                    _trackingMissile.SetUp(trackingMissile);
                    // Tracking missile is the only item given the target transform found above,
                    // which may be null.
                    _trackingMissile.Use(player.transform, targetTransform, player, raceItemMaster[_itemMasterIndex].param[0], raceItemMaster[_itemMasterIndex].time[0] / 1000f, raceItemMaster[_itemMasterIndex].time[1] / 1000f, raceItemMaster[_itemMasterIndex].soundIds[0], raceItemMaster[_itemMasterIndex].soundIds[1]); break;
                case LANE_CHANGE_DISABLED_SIGN:
                    laneChangeDisabledSign.Use(player, player.transform, raceItemMaster[_itemMasterIndex].time[0] / 1000f, raceItemMaster[_itemMasterIndex].soundIds[0], raceItemMaster[_itemMasterIndex].soundIds[1]); break;
                case CHANGE_DISABLE_INDICATOR:
                    changeDisableIndicator.Use(player, player.transform, raceItemMaster[_itemMasterIndex].time[0] / 1000f, raceItemMaster[_itemMasterIndex].soundIds[0], raceItemMaster[_itemMasterIndex].soundIds[1]); break;
                case GUERILLA_HEAVY_RAIN:
                    GuerillaHeavyRain _guerillaHeavyRain = Utility.CreateGameObject(guerillaHeavyRain.gameObject, player.itemManager.transform).GetComponent<GuerillaHeavyRain>();
                    Utility.SetLocalPosition(_guerillaHeavyRain.transform, 0, 0, 0);
                    _guerillaHeavyRain.SetUp(guerillaHeavyRain);
                    _guerillaHeavyRain.Use(player.transform, player, raceItemMaster[_itemMasterIndex].param[0], raceItemMaster[_itemMasterIndex].param[1], raceItemMaster[_itemMasterIndex].time[0] / 1000f, raceItemMaster[_itemMasterIndex].time[1] / 1000f, raceItemMaster[_itemMasterIndex].soundIds[0], raceItemMaster[_itemMasterIndex].soundIds[1]); break;
                case POISON_MUSHROOM:
                    PoisonMushroom _poisonMushroom = Utility.CreateGameObject(poisonMushroom.gameObject, player.itemManager.transform).GetComponent<PoisonMushroom>();
                    Utility.SetLocalPosition(_poisonMushroom.transform, 0, 0, 0);
                    _poisonMushroom.SetUp(poisonMushroom);
                    // param[0] is the flight speed, which PoisonMushroom scales by 10. param[1] is
                    // the skill wait increase rate, passed on unscaled.
                    _poisonMushroom.Use(player.transform, character, player, raceItemMaster[_itemMasterIndex].param[0], raceItemMaster[_itemMasterIndex].param[1], raceItemMaster[_itemMasterIndex].time[0] / 1000f, raceItemMaster[_itemMasterIndex].soundIds[0], raceItemMaster[_itemMasterIndex].soundIds[1]); break;
                case SPIDER_NEST:
                    SpiderNest _spiderNest = Utility.CreateGameObject(spiderNest.gameObject, player.itemManager.transform).GetComponent<SpiderNest>();
                    Utility.SetLocalPosition(_spiderNest.transform, 0, 0, 0);
                    _spiderNest.SetUp(spiderNest);
                    _spiderNest.Use(player.transform, player, raceItemMaster[_itemMasterIndex].param[0], raceItemMaster[_itemMasterIndex].param[1], raceItemMaster[_itemMasterIndex].time[0] / 1000f, raceItemMaster[_itemMasterIndex].soundIds[0], raceItemMaster[_itemMasterIndex].soundIds[1]); break;
                case JUMP_SPRING:
                    jumpSpring.Use(player.transform, player, raceItemMaster[_itemMasterIndex].soundIds[0]); break;
                case BOOST_ITEM:
                    // Boost reads row 910014 directly for its duration and sound.
                    boostItem.Use(character, raceItemMaster[910014].time[0] / 1000f, raceItemMaster[910014].soundIds[0]); break;
            }
        }

        /// <summary>
        /// アイテム情報の取得
        /// </summary>
        /// <param name="itemId">取得したいアイテム情報のID</param>
        public GameObject GetItem(string itemId)
        {
            // Returns the serialized template or in-place object, never a clone. Any ID not listed
            // falls through to the null return.
            switch (itemId)
            {
                case GREEN_POTION:              return greenPotion.gameObject;
                case YELLOW_POTION:             return yellowPotion.gameObject;
                case BLUE_POTION:               return bluePotion.gameObject;
                case SNAIL_ENGINE:              return snailEngine.gameObject;
                case BANANA:                    return banana.gameObject;
                case MISSILE:                   return missile.gameObject;
                case TRACKING_MISSILE:          return trackingMissile.gameObject;
                case LANE_CHANGE_DISABLED_SIGN: return laneChangeDisabledSign.gameObject;
                case CHANGE_DISABLE_INDICATOR:  return changeDisableIndicator.gameObject;
                case GUERILLA_HEAVY_RAIN:       return guerillaHeavyRain.gameObject;
                case POISON_MUSHROOM:           return poisonMushroom.gameObject;
                case SPIDER_NEST:               return spiderNest.gameObject;
                case JUMP_SPRING:               return jumpSpring.gameObject;
                case BOOST_ITEM:                return boostItem.gameObject;
            }

            return null;
        }

        /// <summary>
        /// 初期設定
        /// </summary>
        /// <param name="itemId">使うアイテムのID</param>
        /// <param name="animations">アニメーションセット</param>
        public void SetUp(string itemId, GameObject[] animations)
        {
            // The animations array must hold enough entries for the item: one for the potions,
            // snail engine and jump spring; two for banana, both missiles, poison mushroom and
            // spider nest; three for the two signs; five for heavy rain. BoostItem needs none. A
            // shorter array throws IndexOutOfRangeException, and each entry is expected to carry a
            // SkeletonAnimation.
            switch (itemId)
            {
                case GREEN_POTION:
                    greenPotion.SetUp(animations[0].GetComponent<SkeletonAnimation>()); break;
                case YELLOW_POTION:
                    yellowPotion.SetUp(animations[0].GetComponent<SkeletonAnimation>()); break;
                case BLUE_POTION:
                    bluePotion.SetUp(animations[0].GetComponent<SkeletonAnimation>()); break;
                case SNAIL_ENGINE:
                    snailEngine.SetUp(animations[0].GetComponent<SkeletonAnimation>()); break;
                case BANANA:
                    banana.SetUp(animations[0].GetComponent<SkeletonAnimation>(), animations[1].GetComponent<SkeletonAnimation>()); break;
                case MISSILE:
                    missile.SetUp(animations[0].GetComponent<SkeletonAnimation>(), animations[1].GetComponent<SkeletonAnimation>()); break;
                case TRACKING_MISSILE:
                    trackingMissile.SetUp(animations[0].GetComponent<SkeletonAnimation>(), animations[1].GetComponent<SkeletonAnimation>()); break;
                case LANE_CHANGE_DISABLED_SIGN:
                    laneChangeDisabledSign.SetUp(animations[0].GetComponent<SkeletonAnimation>(), animations[1].GetComponent<SkeletonAnimation>(), animations[2].GetComponent<SkeletonAnimation>()); break;
                case CHANGE_DISABLE_INDICATOR:
                    changeDisableIndicator.SetUp(animations[0].GetComponent<SkeletonAnimation>(), animations[1].GetComponent<SkeletonAnimation>(), animations[2].GetComponent<SkeletonAnimation>()); break;
                case GUERILLA_HEAVY_RAIN:
                    guerillaHeavyRain.SetUp(animations[0].GetComponent<SkeletonAnimation>(), animations[1].GetComponent<SkeletonAnimation>(), animations[2].GetComponent<SkeletonAnimation>(), animations[3].GetComponent<SkeletonAnimation>(), animations[4].GetComponent<SkeletonAnimation>()); break;
                case POISON_MUSHROOM:
                    poisonMushroom.SetUp(animations[0].GetComponent<SkeletonAnimation>(), animations[1].GetComponent<SkeletonAnimation>()); break;
                case SPIDER_NEST:
                    spiderNest.SetUp(animations[0].GetComponent<SkeletonAnimation>(), animations[1].GetComponent<SkeletonAnimation>()); break;
                case JUMP_SPRING:
                    jumpSpring.SetUp(animations[0].GetComponent<SkeletonAnimation>()); break;
                case BOOST_ITEM:
                    boostItem.SetUp(); break;
            }
        }
    }
}
