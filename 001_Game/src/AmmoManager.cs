/*
 * Keeps the projectiles used in a race in two lists and hands out sequential ids to them. Boss
 * projectiles are pooled: Shoot reuses an inactive one with the same effect id and type, or builds
 * a new one from the boss's "ammo" effect asset. Skill projectiles come in as ready-made objects:
 * ShootSkill adds an Ammo component and tracks them until Remove drops them. Init clears both
 * lists and restarts ids at 1, so it belongs before each race's first shot. Lookups by id, by
 * owner, or for active boss shots read these same lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Game.Core.Data;

// 弾（エフェクト）管理
public class AmmoManager : MonoBehaviour
{
    /// <summary>
    /// Parent that unfixed projectiles are moved under so they stop following their shooter.
    /// </summary>
    [SerializeField]
    Transform gameParent;

    // スキル弾のプレハブ一覧
    [SerializeField]
    List<GameObject> skillAmmoPrefabs;

    // 弾メインリスト
    List<Ammo>  ammoList = new List<Ammo>();

    // 弾リスト(スキル用)一時的に表示するスキル用の弾達をリストにぶち込み、(スキルの発動まで)それを操作して表示、管理を行う
    List<Ammo> ammoSkillList = new List<Ammo>();

    // 弾ID（連番）
    int ammoIndex = 1;

    // use this
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    // レース情報でクリアして、弾を初期化
    public void Init(RaceController controller)
    {
        // 再生中の弾をクリア
        foreach (var ammo in ammoList)
        {
            // Only pooled boss projectiles are destroyed here; skill projectiles are just dropped
            // from their list below.
            Destroy(ammo.gameObject);
        }

        ammoList.Clear();
        ammoSkillList.Clear();

        // Ids restart per race, so an id is only unique within one race.
        ammoIndex = 1;
    }

    public void Remove(int id)
    {
        // Takes the skill projectile out of tracking without destroying or hiding its object.
        ammoSkillList.RemoveAll(a => a.id == id);
    }

    // 弾生成
    Ammo CreateBossAmmo()
    {
        GameObject ammoObj = null;

        // モンスターの番号で取得(直指定だとダメ)
        int monsterId = UserData.GetRaceData().bossViewId;

        // 弾生成
        var effect = AssetData.GetBossEffect<GameObject>(monsterId, "ammo");
        ammoObj = Utility.CreateGameObject( effect, gameParent);
        ammoObj.name = ammoObj.name + "_boss";

        if (ammoObj == null)
        {
            return null;
        }

        // 弾初期化
        var ammo = ammoObj.GetComponent<Ammo>();
        ammo.effectId = monsterId;
        ammo.type = Ammo.AmmoType.BOSS;
        // Created hidden so it sits in the pool as inactive until Shoot turns it on.
        ammoObj.SetActive(false);

        // Joining ammoList is what lets later Shoot calls find and reuse this object.
        ammoList.Add(ammo);

        return ammo;
    }

    // 弾生成
    public Ammo Shoot(int effectId, float speed, float limitTime, bool isFixed, Ammo.MoveType moveType, Ammo.AmmoType type, float dt, Transform parent, Vector3 shiftPosition, bool isHitClear, Character owner = null, Action<Player, Ammo> hitAction = null, Player followTarget = null, int lane = 0, int wavefromDirection = 0, float wavefromPeriod = 1.0f)
    {
        // bossタイプの弾の場合1つしかないのでそれをつかうようにする
        var ammo = ammoList.Find(i => i.gameObject.activeSelf == false && i.effectId == effectId && i.type == type);
        // Only BOSS type grows the pool on demand; any other type with no idle match makes Shoot
        // return null.
        if (ammo == null)
        {
            if (type == Ammo.AmmoType.BOSS)
            {
                ammo = CreateBossAmmo();
            }
        }

        if ( ammo == null)
        {
            return null;
        }

        // 生成位置をずらす
        ammo.transform.SetParent(parent);
        // Offset is the caller's shift plus the projectile's own base offset, measured in the
        // parent's local space.
        Utility.SetLocalPosition(ammo.transform, shiftPosition.x + ammo.baseX, shiftPosition.y + ammo.baseY);
        ammo.gameObject.SetActive(true);

        // The position was set under the given parent; moving it to gameParent keeps that world
        // position but stops it from moving with the parent afterwards.
        if ( !isFixed )
        {
            ammo.transform.SetParent(gameParent);
        }

        // 飛ばす
        ammo.Setup(ammoIndex, owner, speed, limitTime, moveType, isHitClear, dt, hitAction , null, followTarget, lane, null, wavefromPeriod, null, wavefromDirection);

        // Each successful shot takes the next id, e.g. the first shot after Init gets 1 and the
        // second gets 2.
        ammoIndex++;

        return ammo;
    }

    // 弾生成
   public Ammo ShootSkill(
        GameObject ammoObj, 
        Vector3 fromPosition, 
        float speed, 
        float limitTime,
        bool isFixed, 
        Ammo.MoveType moveType,
        Ammo.AmmoType type,
        float dt,
        Transform parent, 
        Vector3 shiftPosition, 
        bool isHitClear, 
        Character owner = null,
        Action<Player, Ammo> hitAction = null, 
        Player followTarget = null, 
        int lane = 0, 
        Action<Ammo> limitAction = null, 
        float period = 1.0f,
        string seName = null)
    {
        // Same placement steps as Shoot, but the object comes from the caller and is not pooled.
        ammoObj.transform.SetParent(parent);
        ammoObj.tag = "Ammo";

        // Effect 切る
        ammoObj.GetComponent<Effect> ().enabled = false;

        // 生成位置をずらす
        Utility.SetLocalPosition(ammoObj.transform, shiftPosition.x , shiftPosition.y);
        ammoObj.gameObject.SetActive(true);

        if (!isFixed)
        {
            ammoObj.transform.SetParent(gameParent);
        }

        // 飛ばす
        var ammo = ammoObj.AddComponent<Ammo>();
        // A fresh Ammo component is added on every call, and fromPosition and limitAction are
        // passed on, which Shoot leaves null.
        ammo.Setup(ammoIndex, owner, speed, limitTime, moveType, isHitClear, dt, hitAction, fromPosition,
            followTarget, lane, limitAction, period, seName);
        ammoSkillList.Add(ammo);

        ammoIndex++;

        return ammo;
    }
     
     /// <summary>
     /// Counts only boss projectiles whose objects are active in the hierarchy, so pooled idle ones
     /// are left out.
     /// </summary>
     public List<Ammo> GetBossAmmoList()
    {
        // forが面倒なので linqで(まさかforの方が早い...なんてことないよな)
        return ammoList.Where(ammo => ammo.gameObject.activeInHierarchy == true && ammo.type == Ammo.AmmoType.BOSS).ToList();
    }

    /// <summary>
    /// The type picks the list to search: BOSS looks in the pooled list and anything else in the
    /// skill list.
    /// </summary>
    public Ammo GetAmmo(int id, Ammo.AmmoType type)
    {
        // bossタイプは弾リストにある(こいつはボスの表示群とは別管理)
        if (type == Ammo.AmmoType.BOSS)
        {
            return ammoList.Find(a => a.id == id);
        }

        return ammoSkillList.Find(a => a.id == id);
    }

    /// <summary>
    /// Returns the first tracked skill projectile owned by this character, or null if it has none.
    /// </summary>
    public Ammo GetId(Character owner)
    {
        return ammoSkillList.Find(a => a.Owner == owner);
    }
}
