/*
 * Fills the pool with numberToPopulate copies of the prefab at start. InstantiateObject then takes
 * objects from the pool and records them, and ReleaseObject returns a recorded object to the pool.
 * Only objects taken through this component can be released by it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityPooler;

public class PoolerPopulateObject : MonoBehaviour
{

    public GameObject prefab;
    public int numberToPopulate = 10;

    List<GameObject> _createdObjs = new List<GameObject>();

    private void Start()
    {
        GameObjectPool.PopulatePool(prefab, numberToPopulate);
    }

    public void InstantiateObject(Vector2 pos)
    {
        // create new Obj via pool
        var poppedBit = GameObjectPool.Get(prefab);
        poppedBit.transform.position = pos;

        // The pool can hand back an object that was used before, so the check keeps the list free
        // of duplicates.
        if (_createdObjs.Contains(poppedBit) == false)
        {
            _createdObjs.Add(poppedBit);
        }
    }

    public void ReleaseObject(GameObject obj)
    {
        // Only the first match is released and removed. The early return keeps the loop from
        // reading past the removed index.
        for (var j = 0; j < _createdObjs.Count; j++)
        {
            if (_createdObjs[j].Equals(obj))
            {
                GameObjectPool.Release(_createdObjs[j]);
                _createdObjs.RemoveAt(j);
                return;
            }
        }

        Debug.LogError("Not foung bubble");
    }
}
