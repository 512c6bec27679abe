using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;

namespace ChatsRevenge.Utils
{
    /// <summary>
    /// Custom IPunPrefabPool that registers and instantiates prefabs from one unified dictionary.
    /// </summary>
    public class CustomPrefabPool : MonoBehaviour, IPunPrefabPool
    {
        // Unified dictionary of registered prefabs.
        public static Dictionary<string, GameObject> prefabDict = new Dictionary<string, GameObject>();

        /// <summary>
        /// Registers a prefab if its name doesn't already exist in the dictionary.
        /// </summary>
        public static void RegisterPrefab(string itemName, GameObject prefab)
        {
            // The first registration wins, and later ones with the same name are ignored.
            if (!prefabDict.ContainsKey(itemName))
            {
                prefabDict[itemName] = prefab;
            }
        }

        /// <summary>
        /// Instantiates a registered prefab.
        /// </summary>
        public GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation)
        {
            GameObject prefab;
            if (prefabDict.TryGetValue(prefabId, out prefab))
            {
                // A plain Unity clone. This pool only creates the object, and it returns null for
                // unknown ids.
                return Object.Instantiate(prefab, position, rotation);
            }
            else
            {
                Debug.LogError("Prefab '" + prefabId + "' not found in CustomPrefabPool!");
                return null;
            }
        }

        /// <summary>
        /// Destroy method defined by the interface.
        /// </summary>
        public void Destroy(GameObject gameObject)
        {
            Object.Destroy(gameObject);
        }
    }
}
