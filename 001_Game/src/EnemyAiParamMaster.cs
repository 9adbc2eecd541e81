/// <summary>
/// Serializable row of float and int values keyed by a string id. The field names group them into
/// lane change, skill, character change, boost, gimmick, item, boss, treasure and start-dash
/// settings.
/// </summary>
[System.Serializable]
public class EnemyAiParamMaster
{
  public string id;
  public float laneChangeCond;
  public float UseSkillCond;
  public int CharaChangeBeforeCond;
  public float CharaChangeAfterCond;
  public float CharaChangeForcedCond;
  public float BoostCond;

  public int GimmickGet;
  public int GimmickAvoid;
  public int GimmickRange;
  public float GimmickTapInterval;

  public float UseItemCond;
  public float UseItemStartCond;

  public int AvoidBossRate;
  public int AvoidBossRange;

  public int TreasureRate;
  public int TreasureRange;

  public int StartDashRate;
}
