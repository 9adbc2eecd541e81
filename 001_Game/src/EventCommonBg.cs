/*
 * Spawns the shared card background prefab from CommonScene as a child of this object when it
 * starts.
 */
using UnityEngine;

/// <summary>
/// 共通カード背景
/// </summary>
public class EventCommonBg : MonoBehaviour
{
    void Start()
    {
        this.SetBg();
    }

    void Update()
    {
    }

    private void SetBg()
    {
        CommonScene commonScene = CommonScene.GetInstance();
        
        // Without a CommonScene, nothing is created.
        if (null == commonScene)
        {
            return;
        }

        // 背景を生成
        GameObject prefab = CommonScene.GetInstance().GetCommonBgPrefab();
        Utility.CreateGameObject(prefab, transform);
    }
}
