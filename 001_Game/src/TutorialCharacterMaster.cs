using UnityEngine;
using Game.Core.Data;

/// <summary>
/// Serializable so rows can live in TutorialCharacterMasterAsset; MasterData keys them by list
/// position, not by id.
/// </summary>
[System.Serializable]
public class TutorialCharacterMaster
{
	///ID
	public int id;
	///キャラクターID
	public int characterId;
	///属性
	public int attribute;
	///スピード
	public int speed;
	///ダッシュ
	public int dash;
	///スタミナ
	public int stamina;
	///体重
	public int weight;
}
