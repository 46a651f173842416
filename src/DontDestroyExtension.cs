/*
 * Wraps Object.DontDestroyOnLoad and keeps a static list of every GameObject persisted through it,
 * which SaveParams.GetCar searches. Entries leave the list only through RemoveFromDontDestroyList,
 * which Dontdestroyonload calls from OnDestroy. Objects persisted directly through the extension
 * stay listed until that call is made.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


/// <summary>
/// Allows us to use extension methods for dealing with DontDestroyOnLoads
/// </summary>
public static class DontDestroyExtension
{
    private static List<GameObject> savedObjects = new List<GameObject>();


    /// <summary>
    /// Makes this gameObject not be destroyed on load
    /// Note: onyl works if this is called from the main thread
    /// </summary>
    /// <param name="obj">this</param>
    public static void DontDestroyOnLoad(this GameObject obj)
    {
        // The Contains check keeps each object listed once, even if it is persisted twice.
        if (!savedObjects.Contains(obj))
        {
            savedObjects.Add(obj);
        }
        Object.DontDestroyOnLoad(obj);
    }

    /// <summary>
    /// Removes this gameObject from the dont destroy on load cache
    /// </summary>
    /// <param name="obj">this</param>
    public static bool RemoveFromDontDestroyList(this GameObject obj)
    {
        if (savedObjects.Contains(obj))
        {
            savedObjects.Remove(obj);
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Returns all GameObjects that have been persisted using the extension, 
    /// Results a copy of the internal cache, changes made to this won't be made to internal cache
    /// </summary>
    public static List<GameObject> GetSavedObjects()
    {
        // Returning a copy lets callers change or loop over the result while the list itself
        // changes.
        return new List<GameObject>(savedObjects);
    }

    /// <summary>
    /// Returns a cached version of the current given object
    /// If that object doesn't exist within the cache, returns null
    /// </summary>
    /// <param name="obj">this</param>
    public static GameObject GetSavedObject(this GameObject obj)
    {
        // Returns the listed entry equal to obj, which is obj itself, or null when obj isn't
        // listed.
        List<GameObject> cached = new List<GameObject>(savedObjects);
        for (int i = 0; i < cached.Count; i++)
        {
            if (cached[i].Equals(obj))
            {
                return cached[i];
            }
        }
        return null;
    }
}
