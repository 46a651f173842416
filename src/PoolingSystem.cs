/*
 * Keeps a list of copies of one prefab under a shared parent so they can be reused instead of
 * created again. The constructor fills the list with initialSize inactive copies. Create activates
 * and returns the first inactive one, or instantiates a new one. Remove deactivates an object to
 * hand it back.
 */
using System.Collections.Generic;
using UnityEngine;

public class PoolingSystem {

    GameObject original;

    string objectName = "ObjectName";

    Transform objectParent;

    List<GameObject> pooledObjects = new List<GameObject>();

    public PoolingSystem(GameObject obj, int initialSize, string name, Transform parent) {

        original = obj;
        objectName = name;
        objectParent = parent;

        GameObject go = null;

        for (int i = 0; i < initialSize; i ++)
        {
            go = GameObject.Instantiate(original, Vector3.zero, Quaternion.identity);

            go.name = name;

            go.transform.parent = objectParent;

            go.SetActive (false);

            pooledObjects.Add(go);
        }
    }

    /// <summary>
    /// The object stays in the list. Only its parent, name and active state are reset, because
    /// Create finds free objects by activeInHierarchy.
    /// </summary>
    public void Remove(GameObject obj){
        obj.transform.parent = objectParent;

        obj.name = objectName;
        obj.SetActive (false);
    }

    public void RemoveFromList(GameObject obj) {
        pooledObjects.Remove(obj);
    }

    public GameObject Create()
    {
        for (int i = 0; i < pooledObjects.Count; i++)
        {
            // An entry whose object has been destroyed tests false and is dropped from the list.
            if (pooledObjects[i])
            {
                if (!pooledObjects[i].activeInHierarchy)
                {
                    pooledObjects[i].SetActive(true);

                    return pooledObjects[i];
                }
            }
            else
            {
                pooledObjects.RemoveAt (i);
            }
        }

        GameObject go = GameObject.Instantiate(original, Vector3.zero, Quaternion.identity);

        pooledObjects.Add(go);
        go.name = objectName;
        go.transform.parent = objectParent;

        return go;
    }
}
