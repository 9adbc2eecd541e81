/// <summary>
/// Serializable row that holds an int id, a text string and an int dash value.
/// </summary>
[System.Serializable]
public class DashLevelTableMaster{
  public int id;
  public string text;
  public int dash;
}
