/*
 * Plain container of an id and three int or float lists, all starting empty.
 */
using System.Collections.Generic;

public class RailMaster
{
  public int id;
  public List<int> railList = new List<int>();
  public List<int> gimmickIdList = new List<int>();
  public List<float> gimmickPositionList = new List<float>();
}
