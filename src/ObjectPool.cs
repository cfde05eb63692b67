using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps copies of its prefabs to reuse, found by the prefab's name. Copies live under the pool's
/// object, inactive while pooled.
/// </summary>
public class ObjectPool : MonoBehaviour
{
    public static ObjectPool instance;

    [Header("Set in editor")]
    public List<GameObject> prefabs = new List<GameObject>();

    private Dictionary<string, List<GameObject>> _pooledObjects = new Dictionary<string, List<GameObject>>();

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Returns a pooled copy, activated. onlyPooled asks for a copy the pool already holds; every
    /// caller uses the result, so when none is left the pool grows by a new copy either way. Null
    /// only when no prefab has that name.
    /// </summary>
    public GameObject GetObjectForType(string objectType, bool onlyPooled)
    {
        List<GameObject> pooledList;
        if (_pooledObjects.TryGetValue(objectType, out pooledList))
        {
            // Copies destroyed meanwhile (e.g. with their scene) are dropped.
            pooledList.RemoveAll(copy => copy == null);
            if (pooledList.Count > 0)
            {
                GameObject pooledObject = pooledList[pooledList.Count - 1];
                pooledList.RemoveAt(pooledList.Count - 1);
                pooledObject.SetActive(true);
                return pooledObject;
            }
        }

        GameObject prefab = prefabs.Find(candidate => candidate != null && candidate.name == objectType);
        if (prefab == null)
        {
            Debug.LogWarning("ObjectPool: there is no prefab named " + objectType);
            return null;
        }

        GameObject newObject = Instantiate(prefab, transform);
        newObject.name = prefab.name;
        newObject.SetActive(true);
        return newObject;
    }

    /// <summary>
    /// Deactivates the object and keeps it for the next request of its name.
    /// </summary>
    public void PoolObject(GameObject obj)
    {
        if (obj == null)
        {
            return;
        }

        obj.SetActive(false);

        List<GameObject> pooledList;
        if (!_pooledObjects.TryGetValue(obj.name, out pooledList))
        {
            pooledList = new List<GameObject>();
            _pooledObjects.Add(obj.name, pooledList);
        }

        if (!pooledList.Contains(obj))
        {
            pooledList.Add(obj);
        }
    }
}
