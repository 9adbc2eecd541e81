/*
 * Unity ScriptableObject asset that holds CommentaryMaster rows; data starts empty, never null.
 */
using UnityEngine;
using System.Collections.Generic;

public class CommentaryMasterAsset : ScriptableObject
{
  public List<CommentaryMaster> data = new List<CommentaryMaster>();
}
