using System;
using UnityEngine.UI;
using UnityEngine.Events;

namespace UnityEngine.Purchasing
{
    // A demo script helper to integrate with any visual store.
    // We suggest using your own instead.
    [AddComponentMenu("")] // Hide in the inspector; not meant to be added by developer.
    public class DemoInventory : MonoBehaviour
    {
        public void Fulfill(string productId)
        {
            // Only this exact id grants anything. Any other id, null included, is only logged.
            switch (productId)
            {
                case "100.gold.coins":
                    Debug.Log("You Got Money!");
                    break;
                default:
                    Debug.Log(String.Format("Unrecognized productId \"{0}\"", productId));
                    break;
            }
        }
    }
}
