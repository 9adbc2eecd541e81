/*
 * Spawns the shared card effect prefab from CommonScene under this object on start, but only if
 * both the scene and its prefab exist.
 */
using UnityEngine;

/// <summary>
/// 共通カードエフェクト
/// </summary>
public class EventCommonEffect : MonoBehaviour
{
    void Start()
    {
        this.SetEffect();
    }

    void Update()
    {
    }

    private void SetEffect()
    {
        CommonScene commonScene = CommonScene.GetInstance();

        if (null == commonScene)
        {
            return;
        }
        
        GameObject prefab = commonScene.GetEffectPrefab();
        // A scene without an effect prefab adds nothing.
        if (null == prefab)
        {
            return;
        }

        // エフェクトの生成
        Utility.CreateGameObject(prefab, transform);
    }
}
