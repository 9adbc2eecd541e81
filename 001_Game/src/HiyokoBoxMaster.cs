using System.Collections.Generic;

/// <summary>
/// Box row whose rank list holds string key and value pairs, left unparsed.
/// </summary>
[System.Serializable]
public class HiyokoBoxMaster
{
  public int box_id;
  public int id;
  public List<StringKeyValuePair> rank = new List<StringKeyValuePair>();
}

/// <summary>
/// Serializable pair used instead of a dictionary.
/// </summary>
[System.Serializable]
public class StringKeyValuePair
{
  public string key;
  public string value;
}
