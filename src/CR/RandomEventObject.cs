/*
 * Spawns one randomly chosen event prefab as a child of this object at start, with its local
 * position, rotation and scale reset.
 */
using UnityEngine;

using ELLEDEX;

namespace CR
{
    public class RandomEventObject : MonoBehaviour
    {
        public bool loadFromResources;
        public GameObject[] events;
        public string[] eventsFromResources;

        private void Start()
        {
            if (loadFromResources)
            {
                if (eventsFromResources.Length <= 0) { return; }
                // Random.Range with ints excludes the upper bound, so each name is equally likely;
                // any exception from loading or instantiating is caught and only logged.
                var rnd = Random.Range(0, eventsFromResources.Length);
                try
                {
                    var obj = Instantiate(ResourcesManager.Load<GameObject>("Prefabs/" + eventsFromResources[rnd], AssetBundleInfo.TYPE.PREFABS), this.transform);
                    obj.transform.localPosition = Constants.Vectors.Zero;
                    obj.transform.localRotation = Constants.Quaternions.Identity;
                    obj.transform.localScale = Constants.Vectors.One;
                }
                catch { Debug.LogWarning("No event found in resouces"); }
            }
            else
            {
                // An empty array spawns nothing, and a null slot that gets picked only logs a
                // message.
                if (events.Length <= 0) { return; }
                var rnd = Random.Range(0, events.Length);
                if (events[rnd] != null)
                {
                    var obj = Instantiate(events[rnd], this.transform);
                    obj.transform.localPosition = Constants.Vectors.Zero;
                    obj.transform.localRotation = Constants.Quaternions.Identity;
                    obj.transform.localScale = Constants.Vectors.One;
                }
                else { Debug.Log("prefab event is empty or null"); }
            }
        }
    }
}
