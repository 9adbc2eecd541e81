/*
 * Caches one UI character instance per character ID under characterParent. An instance is created
 * on the first Add, fetched with Get, and all of them are destroyed on Clear.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Gacha
{
    public class CharacterManager : MonoBehaviour
    {
        [SerializeField]
        private UnityEngine.Transform characterParent;

        private Dictionary<int, GameObject> characters = new Dictionary<int, GameObject>();

        public void Add(int id)
        {
            // A repeated ID is ignored, so each ID keeps its first instance.
            if (characters.ContainsKey(id))
            {
                return;
            }
            // characterParent is active while the prefab is instantiated and given a
            // DetailCharacter with its mask off, then deactivated again, so cached instances stay
            // hidden.
            characterParent.gameObject.SetActive(true);
            GameObject prefab = Game.Core.Data.AssetData.GetUiCharacter<GameObject>(id);
            GameObject instance = Utility.CreateGameObject(prefab, characterParent);
            Farm.DetailCharacter character = instance.AddComponent<Farm.DetailCharacter>();
            character.SetMask(false);
            characters.Add(id, instance);
            characterParent.gameObject.SetActive(false);
        }

        public GameObject Get(int id)
        {
            // An unknown ID returns null.
            if (!characters.ContainsKey(id))
            {
                return null;
            }
            return characters[id];
        }

        public void Clear()
        {
            foreach (GameObject gameObject in characters.Values)
            {
                Destroy(gameObject);
            }
            // Emptying the dictionary after the destroys lets the same IDs be added again.
            characters.Clear();
        }
    }
}
