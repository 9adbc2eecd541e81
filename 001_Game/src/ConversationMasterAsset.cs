/*
 * Unity ScriptableObject asset that holds ConversationMaster rows; data starts empty, never null.
 */
using UnityEngine;
using System.Collections.Generic;

public class ConversationMasterAsset : ScriptableObject
{
  public List<ConversationMaster> data = new List<ConversationMaster>();
}
