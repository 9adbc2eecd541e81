/*
 * Prepares item effect instances for each player in a race. Init destroys objects from an earlier
 * run, collects each player's item manager, then runs LoadAsset. LoadAsset loads every distinct
 * positive animation id from the race item master once. Then, for each item and each manager, it
 * creates inactive copies under that manager's item object and passes the array to the manager's
 * SetUp.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Game.Core.Net;

namespace Race.Item {
	public class ItemCreator : MonoBehaviour {

		private List<ItemManager> itemManagers = new List<ItemManager> ();
		private List<GameObject> objs = new List<GameObject> ();

		public IEnumerator Init (List<Player> players) {
			if (objs != null) {
				foreach (GameObject g in objs) {
					Destroy(g);
				}
			}
			// Everything created earlier is destroyed first, so calling Init again doesn't leak
			// old instances.
			objs.Clear ();

			// プレイヤーのアイテムマネージャーを格納する
			itemManagers.Clear ();
			foreach (Player p in players) {
				itemManagers.Add(p.itemManager);
			}
			yield return LoadAsset ();
		}
		
		private IEnumerator LoadAsset () {
			AssetLoader loader = new AssetLoader ();

			List<int> productionIdList = new List<int> ();
			Dictionary<int, RaceItemMaster> raceItems = MasterData.GetInstance ().raceItemMaster;
			foreach (RaceItemMaster raceItemMaster in raceItems.Values) {
				for(int i = 0; i < raceItemMaster.animationIds.Length; i++) {
					int productionId = raceItemMaster.animationIds[i];
					// Ids of zero or below mean no animation. The list keeps each effect from
					// being requested twice.
					if(productionId > 0 && !productionIdList.Contains(productionId)) {
						productionIdList.Add(productionId);
						loader.AddEffectRequest(productionId);
					}	
				}
			}

			// ロード
			yield return StartCoroutine(loader.Load());

			// それぞれセットアップ
			foreach(RaceItemMaster raceItemMaster in raceItems.Values) {
				for(int j = 0; j < itemManagers.Count; j++) {
					string itemId = raceItemMaster.id.ToString();
					GameObject baseItemObject = itemManagers[j].GetItem(itemId);
					// The array lines up with animationIds. A slot stays null when its id is not
					// positive or its prefab failed to load.
					GameObject[] items = new GameObject[raceItemMaster.animationIds.Length];
					for(int i = 0; i < raceItemMaster.animationIds.Length; i++) {
						int productionId = raceItemMaster.animationIds[i];
						if(productionId > 0) {
							GameObject productionPrefab = loader.GetEffect<GameObject>(productionId);
							if(productionPrefab) {
								// Each player gets separate instances parented under that player's
								// own item object.
								items[i] = CreateObject(productionPrefab, productionId, baseItemObject.transform);
								objs.Add(items[i]);
							}
						}
					}

					itemManagers[j].SetUp(itemId, items);
				}

			}

			// The loader is disposed only after all instances exist, so every prefab is still
			// available while copies are made.
			loader.Dispose ();
		}

		/// <summary>
		/// The copy starts inactive with its Effect component disabled, which leaves it dormant
		/// until an item's Use activates it.
		/// </summary>
		private GameObject CreateObject(GameObject prefab, int effectId, Transform parent)
		{
			GameObject o = Utility.CreateGameObject (prefab, parent);
			o.SetActive(false);

			Effect effect = o.GetComponent<Effect>();
			effect.enabled = false;
			
			return o;
		}
	}
}
