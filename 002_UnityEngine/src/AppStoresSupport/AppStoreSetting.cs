using UnityEngine;

namespace AppStoresSupport
{
    /// <summary>
    /// Serializable, so Unity can save and edit these fields.
    /// </summary>
    [System.Serializable]
    public class AppStoreSetting
    {
        public bool IsTestMode;
        public string AppID = string.Empty;
        public string AppKey = string.Empty;
    }
}
