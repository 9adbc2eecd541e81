/*
 * Preloads and pools the effect objects used in a race. LoadEffect collects the nonzero skill
 * effect ids and aura effect ids of every racer of every player and queues them on an AssetLoader.
 * It waits for the load, then creates one inactive instance per id, plus a boss instance when the
 * race mode has a boss. CreateObject picks the prefab source by id and adds each instance to a
 * shared pool. GetEffect reuses an idle pooled instance or creates a new one, DeleteEffect returns
 * an object to the pool, and RemoveAll destroys the pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Core.Net;
using Game.Core.Data;
using UnityEngine.UI;

public class EffectManager : MonoBehaviour {
	public Transform effectRoot;
	/// <summary>
	/// Holds every instance CreateObject has made, whether active or idle; GetEffect searches it by
	/// id and inactivity.
	/// </summary>
	List<Effect> effectList = new List<Effect> ();
	AssetLoader loader = new AssetLoader();

    public void Init () {
		StartCoroutine (LoadEffect());
	}

	public IEnumerator LoadEffect()
	{
        var players = RaceScene.GetGameController().GetPlayers();
		// Ids to preload; zero means no effect, and skill ids are deduplicated through Contains.
		List<int> useSkillEffectNumList = new List<int>();

		foreach (var i in players)
		{
			foreach (var j in i.racerList)
			{
                // 通常スキル用エフェクト
                for (int k = 0; k < j.info.skill.effectId.Count; k++)
                {
                    int effectId = j.info.skill.effectId [k];
                    if (effectId == 0)
                        continue;
                    if (useSkillEffectNumList.Contains(effectId))
                        continue;
                    useSkillEffectNumList.Add (effectId);
                }
                // オーラスキル用エフェクト
                int auraEffectId = j.info.skill.auraEffectId;
				if (auraEffectId != 0) {
					useSkillEffectNumList.Add (auraEffectId);
				}
			}
		}

		loader = new AssetLoader ();

		foreach (var effectId in useSkillEffectNumList)
		{
			loader.AddEffectRequest (effectId);
		}

		// Waits for the loader coroutine so that CreateObject below can fetch the loaded prefabs.
		yield return StartCoroutine (loader.Load());


		// Warms the pool with one idle instance per id; for example, ids 5 and 7 give two pooled
		// objects, unless a prefab is missing.
		foreach (var effectId in useSkillEffectNumList)
		{
			//エフェクトの生成
			var go = CreateObject(effectId);
		}


		// A boss instance is created in single play with a boss, or in friend battles with a boss;
		// bossViewId matches the boss-view id check in CreateObject, so it gets the boss "hit"
		// asset.
		if (RaceScene.GetGameController().IsSingle () && UserData.GetRaceData().bossId > 0) {
			int bossId = UserData.GetRaceData().bossViewId;
			var go = CreateObject (bossId);
		} else {
			RaceData raceData = UserData.GetRaceData ();
			if (raceData.IsFriendBattle () || raceData.IsFriendChickenBattle ()) {
				if (UserData.GetRaceData().bossId > 0) {
					int bossId = UserData.GetRaceData().bossViewId;
					var go = CreateObject (bossId);
				}
			}
		}
	}

	GameObject CreateObject(int effectId) {
		int id = UserData.GetRaceData().bossViewId;
		GameObject clip = null;
		// The lane shadow id is checked first and always uses the boss "smoke" asset; only the
		// remaining ids go to the loader.
		if (effectId == BossMaster.LANE_SHADOW_EFFECT_ID) {
			clip = AssetData.GetBossEffect<GameObject>(id, "smoke");
		} else if (effectId == id) {
			clip = AssetData.GetBossEffect<GameObject>(id, "hit");
		} else {
			clip = loader.GetEffect<GameObject>(effectId);
		}

		// A missing prefab logs an error and yields null, which GetEffect passes on to its caller.
		if (clip == null)
		{
			Debug.LogError("effectId : " + effectId + " is null.");
			return null;
		}

		var go = Utility.CreateGameObject(clip, effectRoot);
		// Instances start inactive so that GetEffect's search treats them as free.
		go.SetActive (false);
		var e = go.GetComponent<Effect>();
		e.effectId = effectId;
		effectList.Add(e);
        return go;
    }

    public Effect GetEffect(int effectId, Transform targetTransform, int clipId, bool isLoop = false, bool isFront = true, bool isClear = true, System.Action endAct = null, bool setParent = true, System.Nullable<Vector3> forcedPos = null, bool isPudding = false, string clipName = "") {
        if (effectId == 0)
            return null;

		// A free instance is inactive in the hierarchy and has a matching id; when none exists,
		// the pool grows by one.
		var effect = effectList.FirstOrDefault(e=>!e.gameObject.activeInHierarchy && e.effectId == effectId);
		if (effect == null)
		{
			var g = CreateObject(effectId);
			if (g == null)
				return null;
			effect = g.GetComponent<Effect>();
		}
		 	
		effect.enabled =true;

        // Removes any Ammo component left on a reused object, so the instance is handed out
        // without it.
        if (effect.GetComponent<Ammo>())
        {
            Destroy(effect.GetComponent<Ammo>());
        }
		
		effect.gameObject.SetActive(true);
		effect.gameObject.tag = "Effect";
		effect.Init(targetTransform, clipId, isLoop, isFront, isClear, endAct, setParent, forcedPos, isPudding, clipName);
        return effect;
    }

	public GameObject GetEffectObj(int effectId) {
		return CreateObject (effectId);
	}

    public void DeleteEffect(GameObject obj) {
        // The object stays in the pool; deactivating makes it reusable, and reparenting moves it
        // back under effectRoot.
        obj.SetActive(false);
        obj.transform.SetParent(effectRoot);
    }

	public void RemoveAll() {
		// Destroys and empties the pool; later GetEffect calls create new instances.
		effectList.ForEach (e => {
			Destroy(e.gameObject);
		});
		effectList.Clear();
	}
}
