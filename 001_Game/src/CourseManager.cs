/*
 * Builds the course for the current race. InitCourse destroys the old decorations under
 * attributeRoot. When attribute lanes are enabled, it places one decoration per spot of each stage
 * lane entry. It then derives goalX from the race length, spreads the lane characters evenly up to
 * it, records checkpoints at 0, at each character and at the goal, and swaps in the background's
 * course sprites. GetCheckPointBlock and GetCheckPoints read what InitCourse leaves behind, so
 * call InitCourse first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Game.Core.Data;

/// <summary>
/// コース管理.
/// </summary>
public class CourseManager : MonoBehaviour
{
	/// <summary>
	/// 属性設置位置のZオフセット値
	/// </summary>
	private static readonly float attributeDy = -0.06f;

	/// <summary>
	/// コース.
	/// </summary>
	[SerializeField]
	private Transform course;

	/// <summary>
	/// ゴール.
	/// </summary>
	[SerializeField]
	private GameObject goal;

    /// <summary>
    /// 属性の親オブジェクト
    /// </summary>
    [SerializeField]
    private Transform attributeRoot;

    /// <summary>
    /// 属性装飾設置のリスト
    /// </summary>
    [SerializeField]
    private List<GameObject> attributes = new List<GameObject>(7);

	/// <summary>
	/// レーンのキャラ.
	/// </summary>
	[SerializeField]
	private List<GameObject> laneCharas = new List<GameObject>();
    
	/// <summary>
	/// ゴールの位置.
	/// </summary>
	[NonSerialized]
	public float goalX = 800f;

	/// <summary>
	/// チェックポイントの位置.
	/// ゴールとレーンは毎回0スタートのため、現状一緒.
	/// </summary>
	private List<float> checkPoints = new List<float>();

	private void Start()
	{
	}

	private void Update()
	{
	}

	/// <summary>
	/// コースを初期化.
	/// </summary>
	public void InitCourse()
	{
        //あらかじめくっついている属性装飾を削除
        foreach(Transform child in attributeRoot.transform)
        {
            // Destroy is deferred to the end of the frame, so removing children while iterating
            // attributeRoot does not disturb the enumeration.
            Destroy(child.gameObject);
        }

        Dictionary<int, StageLaneMaster> stageLaneMasterDictionary = UserData.GetRaceData().stageLaneMaster;
        //属性装飾の出力
        Sprite baseSprite = AssetData.Get<Sprite>(UserData.GetRaceData().bg, "boundary");
        foreach(KeyValuePair<int, StageLaneMaster> kvp in stageLaneMasterDictionary)
        {
            StageLaneMaster v = kvp.Value;
            // The save setting is checked per entry; when it is off every entry is skipped, but
            // the rest of InitCourse still runs.
            if(!SaveData.GetInstance().enabledAttributeLane)
                continue;
            int prefabIndex = v.laneId;
            // prefabIndex picks a prefab from attributes by index, so only 0 to 6 are used; the
            // 1-based laneNum becomes a 0-based laneCenterY index just below.
            if(prefabIndex < 0 || 7 <= prefabIndex)
                continue;
            //StageLaneMasterはマスタ上で1オリジンなので
            int lane = v.laneNum-1;
            int startPosition = v.startPosition;
            // Spots run from startPosition up to, not including, endPosition. Spot i goes to x =
            // i*1.92 + 0.96 (i = 3 gives 6.72) and z = -0.001*i - 0.0001*lane, so neighbouring
            // spots and lanes get slightly different depths; prefab index 3 gets no y offset.
            int endPosition =  v.endPosition;
            //尺がとれない場合は表示しません
            if(endPosition <= startPosition)
                continue;

            //指定したスポットを順に算出しながら装飾物を設置
            for(int i=startPosition;i<endPosition;i++)
            {
                //配置対象の装飾をとってくる
                GameObject go = Utility.CreateGameObject(attributes[prefabIndex], attributeRoot);
                //装飾のy位置はレーンの中心基準で計算、若干のオフセットを足す
                float y = GameController.laneCenterY[lane] + (prefabIndex == 3 ? 0.0f : attributeDy);
                //装飾物のx位置はポジションを0としたとき、半身ほど前方へいった位置になる
                Utility.SetLocalPosition(go.transform, ((i*1.92f)+0.96f), y, -0.001f*i + -0.0001f*lane);
                //有効な範囲の先頭だった場合は境界線を書く
                if(i == startPosition)
                {
                    // A range of a single spot (end = start + 1) gets both its left and right
                    // boundary on the same decoration.
                    ActiveBoundary(go.GetComponentInChildren<Attribute>().leftEdge, baseSprite);
                }
                //有効な範囲の終端だった場合は境界線を書く
                if(i == (endPosition-1))
                {
                    ActiveBoundary(go.GetComponentInChildren<Attribute>().rightEdge, baseSprite);
                }
            }
        }

		// goalX lies one spot past the length: (length + 1) * 1.92, so a length of 10 gives 21.12.
		float length = UserData.GetRaceData().length;

		checkPoints.Clear();
		checkPoints.Add(0);

		// 最後はゴール.
		goalX = ((length + 1) * 1.92f);

		// レーンのキャラ.
		for (var i = 0; i < laneCharas.Count; i++)
		{
			// Characters split 0..goalX into Count + 1 equal parts: with 3 characters and goalX
			// 21.12 they sit at 5.28, 10.56 and 15.84, and checkPoints becomes 0, 5.28, 10.56,
			// 15.84, 21.12; with no characters it is just 0 and goalX.
			var x = goalX * (i + 1) / (laneCharas.Count + 1);
			laneCharas[i].transform.SetLocalPositionX(x);
			checkPoints.Add(x);
		}

		// ゴール.
		checkPoints.Add(goalX);

		// コース画像.
		SetupImages();
	}

    void ActiveBoundary(GameObject edge, Sprite boundarySprite)
    {
        Transform t = edge.transform.Find("Boundary");
        if(t != null)
        {
            t.GetComponent<SpriteRenderer>().sprite = boundarySprite;
        }
        edge.SetActive(true);
    }

	/// <summary>
	/// ゴールの位置をセット.
	/// </summary>
	/// <param name="x">The x coordinate.</param>
	public void SetGoalPosition(float x)
	{
		goal.transform.SetLocalPositionX(x);
	}

	/// <summary>
	/// チェックポイントの位置からブロックを取得.
	/// </summary>
	/// <returns>The check point block.</returns>
	/// <param name="x">The x coordinate.</param>
	public int GetCheckPointBlock(float x)
	{
		// Counts the lane characters at or behind x, relying on laneCharas being in ascending x as
		// InitCourse places them: with characters at 5.28, 10.56 and 15.84, x = 12 or x = 10.56
		// gives 2, and any x past the last gives Count.
		var n = 0;
		foreach (var e in laneCharas)
		{
			if (x < e.transform.localPosition.x)
			{
				return n;
			}
			n++;
		}

		return n;
	}

	/// <summary>
	/// チェックポイントの位置をリスト化して取得.
	/// </summary>
	/// <returns>The check points.</returns>
	public List<float> GetCheckPoints()
	{
		return checkPoints;
	}

	/// <summary>
	/// コース画像の設定.
	/// </summary>
	private void SetupImages()
	{
		foreach (Transform child in course)
		{
			var lines = child.Find("Lanes");
			SetCourseImages(lines);
		}
	}

	/// <summary>
	/// コース画像の設定.
	/// </summary>
	/// <param name="lines">Lines.</param>
	private void SetCourseImages(Transform lines)
	{
		foreach (Transform child in lines)
		{
			// Fence and Cliff must match exactly, while any child whose name begins with Lane gets
			// the tile sprite; other children keep their sprites.
			if (child.name == "Fence")
			{
				SetSprites(child, "fence");
			}
			else if (child.name == "Cliff")
			{
				SetSprites(child, "clim");
			}
			else if (child.name.StartsWith("Lane"))
			{
				SetSprites(child, "tile");
			}
		}
	}

	/// <summary>
	/// コース画像の設定.
	/// </summary>
	/// <param name="spriteRoot">Sprite root.</param>
	/// <param name="assetName">Asset name.</param>
	private void SetSprites(Transform spriteRoot, string assetName)
	{
		var bg = UserData.GetRaceData().bg;
		var sprite = AssetData.Get<Sprite>(bg, assetName);
		foreach (
			var spriteRenderer
			in spriteRoot.gameObject.GetComponentsInChildren<SpriteRenderer>(true))
		{
			spriteRenderer.sprite = sprite;
		}
	}
}
