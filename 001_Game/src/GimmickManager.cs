using Base.Ui;
using Base.Util;
using Game.Core.Net;
using Game.Sound;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 障害物制御クラス
/// </summary>
public class GimmickManager : MonoBehaviour {

	/// <summary>
	/// 障害物プレハブリスト
	/// </summary>
	[SerializeField]
	private List<GimmickInfo> gimmickPrefabs = new List<GimmickInfo>(2);
	[Serializable]
	public class GimmickInfo
	{
		public int id;
		public GameObject prefab;
	};

	/// <summary>
	/// 障害物用ルート
	/// </summary>
	[SerializeField]
	private Transform objectRoot;

	/// <summary>
	/// 床障害物用ルート
	/// </summary>
	[SerializeField]
	private Transform floorRoot;

	/// <summary>
	/// レースコントローラー
	/// </summary>
	private GameController controller;

	/// <summary>
	/// 障害物インデックス
	/// </summary>
	private int gimmickIndex;

	/// <summary>
	/// 障害物リスト
	/// </summary>
	[NonSerialized]
	public List<Gimmick> gimmickList = new List<Gimmick>();

	/// <summary>
	/// 必要な障害物エフェクトIDリスト
	/// </summary>
	private List<int> productionIdList = new List<int>();

	/// <summary>
	/// アセットローダー
	/// </summary>
	private AssetLoader loader;

	/// <summary>
	/// 初期化メソッド
	/// </summary>
	/// <returns></returns>
	public IEnumerator Init(GameController controller)
	{
		loader = new AssetLoader();
		this.controller = controller;

		// Gimmicks from an earlier Init are destroyed first, so calling Init again rebuilds the
		// course instead of stacking copies.
		gimmickList.ForEach(g => Destroy(g.gameObject));
		gimmickList.Clear();
		// Cleared here because CreateGimmick adds effect IDs to this list and LoadAsset requests
		// one load for each entry.
		productionIdList.Clear();
		gimmickIndex = 0;
		// The three sources are not exclusive; with more than one enabled, their gimmicks are all
		// placed together.
		if (SaveData.GetInstance().enabledMasterGimmick)
		{
			SetMasterGimmick();
		}
		if (SaveData.GetInstance().enabledRandomGimmick)
		{
			SetRandormGimmick();
		}
		if (SaveData.GetInstance().enabledDebugGimmick)
		{
			SetDebugGimmick();
		}

		// Effects can only be attached after every gimmick exists, since LoadAsset reads the IDs
		// the gimmicks collected.
		yield return LoadAsset();
	}

	/// <summary>
	/// リソースを開放する
	/// </summary>
	public void Dispose()
	{
		// Safe to call more than once; after the first call the loader is null and is skipped.
		if (loader != null)
		{
			loader.Dispose();
			loader = null;
		}
	}
	
	/// <summary>
	/// クリア処理
	/// </summary>
	public void Clear()
	{
		foreach (Gimmick g in gimmickList)
		{
			g.Clear();
		}
	}

	/// <summary>
	/// マスター配置通りの障害物を設定する
	/// </summary>
	private void SetMasterGimmick()
	{
		Dictionary<int, StageGimmickMaster>.ValueCollection posistions = UserData.GetRaceData().stageGimmickMaster.Values;
		foreach (StageGimmickMaster position in posistions)
		{
			int id = position.gimmickId;
			// The master lane number counts from 1, while the ground and depth tables count from
			// 0.
			int lane = position.laneNum - 1;
			// This places each gimmick at the centre of its tile: tile 0 gives x 0.96, tile 3
			// gives 0.96 + 3 × 1.92 = 6.72.
			float x = 0.96f + ( position.position * 1.92f );

			Gimmick gimmickObj = CreateGimmick(id, lane, x, position.position);
			if (gimmickObj == null)
			{
				continue;
			}
			gimmickList.Add(gimmickObj);
		}
	}

	/// <summary>
	/// 障害物オブジェクトを生成します
	/// </summary>
	/// <param name="id"></param>
	/// <param name="lane"></param>
	/// <param name="x"></param>
	/// <param name="tileNum"></param>
	/// <returns></returns>
	private Gimmick CreateGimmick(int id, int lane, float x, int tileNum)
	{
		Dictionary<int, GimmickMaster> master = MasterData.GetInstance().gimmickMaster;
		if (!master.ContainsKey(id))
		{
			Debug.LogError("gimmick(" + id + ") master not found.");
			return null;
		}

		// Types 1 and 28 sit on the floor: they go under floorRoot and get z 0 in place of the
		// lane depth.
		bool isOnFloor = ( master[id].type == 1 ) || ( master[id].type == 28 );
		// Only type 24 uses the second prefab entry, so gimmickPrefabs needs at least two entries.
		int index = master[id].type == 24 ? 1 : 0;
		GimmickInfo gimmickInfo = gimmickPrefabs[index];
		if (gimmickInfo == null)
		{
			Debug.LogError("gimmick(" + master[id].id + ") prefab not found.");
			return null;
		}
		GameObject obj = Utility.CreateGameObject(gimmickInfo.prefab, isOnFloor ? floorRoot : objectRoot);
		float y = GameController.gimmickGroundY[lane];
		float z = isOnFloor ? 0 : GameController.gimmickZ[lane];

		// The master offset is scaled by 0.01, so a value of 50 raises the gimmick 0.5 units.
		Utility.SetLocalPosition(obj.transform, x, y + ( master[id].positionAddValue * 0.01f ), z);

		for ( int i = 0; i < master[id].productionIds.Length; i++ ) {
			int productionId = master[id].productionIds[i];
			// Zero and negative IDs mean no effect, and duplicates are skipped so that each effect
			// is loaded only once.
			if ( productionId > 0 && !productionIdList.Contains( productionId ) ) {
				productionIdList.Add( productionId );
			}
		}

		Gimmick gimmick = obj.GetComponent<Gimmick>();
		gimmick.Init(
			gimmickIndex,
			master[id].id,
			master[id].type,
			master[id].desirable,
			lane,
			master[id].param,
			master[id].time,
			master[id].productionIds,
			master[id].soundIds,
			tileNum);
		// Counts every gimmick created from all sources, so each gimmick gets its own sequential
		// index.
		gimmickIndex++;
		return gimmick;
	}

	/// <summary>
	/// ランダムに障害物をセットする
	/// </summary>
	private void SetRandormGimmick()
	{
		// The int overload of Range excludes its max, so this gives 30 to 99 gimmicks, IDs 1 to 6
		// and lanes 0 to 3.
		int gimmickCount = UnityEngine.Random.Range(30, 100);
		float goalX = controller.courseManager.goalX;
		for (int i = 0; i < gimmickCount; i++)
		{
			int randomId = UnityEngine.Random.Range(1, 7);
			int randomLane = UnityEngine.Random.Range(0, 4);
			// Both bounds are floats here, so x can be any value from 1 to goalX − 1.
			float randomX = UnityEngine.Random.Range(1, goalX - 1);
			Gimmick gimmick = CreateGimmick(randomId, randomLane, randomX, 0);
			if (gimmick == null)
			{
				continue;
			}
			gimmickList.Add(gimmick);
		}
	}

	/// <summary>
	/// デバッグ画面で設定した障害物設定リストに従ってセットする
	/// </summary>
	private void SetDebugGimmick()
	{
		foreach (DebugGimmickInfo info in SaveData.GetInstance().gimmickList)
		{
			if (!info.enabled)
			{
				continue;
			}

			int id = info.id;
			int lane = info.lane;
			// Converts the debug distance with the controller's factor and then divides by 100.
			float x = info.distance * controller.distanceConvValue / 100;
			Gimmick gimmick = CreateGimmick(id, lane, x, 0);
			if (gimmick == null)
			{
				continue;
			}
			gimmickList.Add(gimmick);
		}
	}

	/// <summary>
	/// アセットのロードを行います
	/// </summary>
	/// <returns></returns>
	private IEnumerator LoadAsset()
	{
		foreach ( int productionId in productionIdList ) {
			loader.AddEffectRequest( productionId );
		}

		// Effect prefabs can be read only after the whole load has finished.
		yield return StartCoroutine( loader.Load() );

		foreach ( Gimmick gimmick in gimmickList ) {
			Gimmick component = gimmick.GetComponent<Gimmick>();
			int[] ids = component.ProductionIds;
			for( int i = 0; i < ids.Length; i++ ) {
				int productionId = ids[i];
				if( productionId > 0 ) {
					GameObject prefab = loader.GetEffect<GameObject>( productionId );
					if( prefab ) {
						// The slot index i matches the position in ProductionIds, so each effect
						// lands in the slot its ID came from.
						component.SetEffect( i, CreateObject( prefab, productionId, component.transform ) );
					}
				}
			}
		}
	}

	/// <summary>
	/// エフェクトオブジェクトを作成する
	/// </summary>
	/// <param name="prefab"></param>
	/// <param name="effectId"></param>
	/// <param name="parent"></param>
	/// <returns></returns>
	private GameObject CreateObject( GameObject prefab, int effectId, Transform parent )
	{
		//エフェクトオブジェクトを生成
		GameObject instance = Utility.CreateGameObject( prefab, parent );

		//リソースのアクティブをオフに
		instance.SetActive( false );

		//エフェクトスクリプトを作る前にオフにしておく
		Effect effect = instance.GetComponent<Effect>();
		// The effect is created disabled and inactive, and stays hidden until the gimmick turns it
		// on.
		effect.enabled = false;

		instance.AddComponent<SkeletonAnimationCuller>();
		return instance;
	}

	/// <summary>
	/// Gimmickを取得します
	/// </summary>
	/// <param name="positionId"></param>
	/// <returns></returns>
	public Gimmick GetGimmick(int positionId)
	{
		return gimmickList.Find(g => g.positionId == positionId);
	}
}
