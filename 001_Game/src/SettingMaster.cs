/*
 * A string key/value setting row, plus a typed lookup into the settingMaster dictionary of the
 * MasterData singleton. Get<T> converts the stored string to T with a TypeDescriptor converter.
 * GetHomeBgValue reads one known key as a string.
 */
using UnityEngine;
using System.ComponentModel;
using System.Collections.Generic;

[System.Serializable]
public class SettingMaster
{
  public static readonly string KEY_CHANGE_HOME_BACKGROUND = "change_home_background";

  public SettingMaster(){ }
  
  public SettingMaster(string key, string value)
  {
    this.key = key;
    this.value = value;
  }
  
  public string key;
  public string value;
  
  /// <summary>
  /// A missing key returns default(T): null for string, 0 for int. With T = int, a stored "3"
  /// returns 3. A value the converter cannot parse makes ConvertFromString throw.
  /// </summary>
  public static T Get<T>(string key)
  {
    Dictionary<string, SettingMaster> master = MasterData.GetInstance().settingMaster;
    TypeConverter cv = TypeDescriptor.GetConverter(typeof(T));
    if (!master.ContainsKey(key)) return default(T);
    return (T)cv.ConvertFromString(master[key].value);
  }
  
  /// <summary>
  /// Returns null when the key is absent.
  /// </summary>
  public static string GetHomeBgValue()
  {
    return Get<string>(KEY_CHANGE_HOME_BACKGROUND);
  }
}
