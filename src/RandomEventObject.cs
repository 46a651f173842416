/*
 * Picks one event prefab at random on Start and instantiates it as a child with zero local
 * position, identity rotation and unit scale. The prefab comes either from the inspector array or
 * from Resources under "Prefabs/" by name. Empty lists do nothing, a null array entry is logged,
 * and a failed Resources load or instantiate is caught and logged as a warning.
 */
using UnityEngine;


public class RandomEventObject : MonoBehaviour
{
    public bool loadFromResources = false;
    public GameObject[] events;
    public string[] eventsFromResources;

    void Start()
    {
        if (loadFromResources)
        {
            if (eventsFromResources.Length <= 0)
            {
                return;
            }

            // Integer Random.Range excludes the upper bound, so every index from 0 to Length-1 can
            // be chosen.
            int curr = Random.Range(0, eventsFromResources.Length);

            try
            {
                GameObject newEvent = Instantiate(Resources.Load<GameObject>("Prefabs/" + eventsFromResources[curr]), this.transform);
                newEvent.transform.localPosition = Vector3.zero;
                newEvent.transform.localRotation = Quaternion.identity;
                newEvent.transform.localScale = Vector3.one;

            }
            catch
            {
                Debug.LogWarning("No event found in resouces");
            }
         }
        else
        {
            if (events.Length <= 0)
            {
                return;
            }

            int curr = Random.Range(0, events.Length);

            if (events[curr] != null)
            {
                GameObject newEvent = Instantiate(events[curr], this.transform);
                newEvent.transform.localPosition = Vector3.zero;
                newEvent.transform.localRotation = Quaternion.identity;
                newEvent.transform.localScale = Vector3.one;
            }
            else
            {
                Debug.Log("prefab event is empty or null");
            }
        }

    }
}
