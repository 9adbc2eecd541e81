/*
 * Serializable row; [Multiline] gives text a multi-line Inspector field.
 */
using UnityEngine;

[System.Serializable]
public class ConversationMaster
{
  public int id;
  public int skip;
  [Multiline] public string text;
  public int face;
  public int position;
}
