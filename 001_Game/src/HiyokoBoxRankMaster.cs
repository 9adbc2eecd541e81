/// <summary>
/// One row with four per-rank int columns.
/// </summary>
[System.Serializable]
public class HiyokoBoxRankMaster
{
  public int rank_1;
  public int rank_2;
  public int rank_3;
  public int rank_4;
}
