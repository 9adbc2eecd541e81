/// <summary>
/// Serializable row pairing two rank numbers with a float rate.
/// </summary>
[System.Serializable]
public class SameLaneRateMaster
{
  public int rank_1;
  public int rank_2;
  public float rate;
}
