// Stand-in for ExitGames.Client.Photon.Hashtable (Photon's property table): a dictionary whose
// indexer gives null for a missing key and whose enumeration yields DictionaryEntry.
using System.Collections;
using System.Collections.Generic;

namespace ExitGames.Client.Photon {
  public class Hashtable : Dictionary<object, object> {
    public new object this[object key] {
      get { object v; TryGetValue(key, out v); return v; }
      set { base[key] = value; }
    }

    public new IEnumerator<DictionaryEntry> GetEnumerator() {
      foreach (var kv in (Dictionary<object, object>)this) yield return new DictionaryEntry(kv.Key, kv.Value);
    }

    /// <summary>Sets each key of the given table here; a null value removes its key, as Photon's properties do.</summary>
    internal void Merge(Hashtable props) {
      if (props == null) return;
      foreach (var kv in new List<KeyValuePair<object, object>>(props)) {
        if (kv.Value == null) Remove(kv.Key); else base[kv.Key] = kv.Value;
      }
    }
  }
}
