/*
 * One debug gimmick entry with an id, a placement distance, a lane and a visibility flag.
 */
using UnityEngine;
using System;

// Unity内でInspectorに表示できるように、Serializableでマークしている
[Serializable]
public class DebugGimmickInfo
{
	public int id;

	// 爆弾の配置位置
	public float distance;

	// 配置する爆弾のレーン
	public int lane = 0;

	// 表示
	public bool enabled = true;

}
