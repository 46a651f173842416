/*
 * Instantiates one platform prefab, picked at random, as a child of this object on Awake. It picks
 * from the big set when the screen aspect ratio is above 1.55 and from the regular set otherwise.
 */
using UnityEngine;

namespace CR
{
    public class DestroyerPlatformRandomSelector : MonoBehaviour
    {
        public GameObject[] platformPrefabs;
        public GameObject[] platformPrefabsBig;

        private void Awake()
        {
            // Crappy way to find if we have to spawn the big platforms or not
            double ar = ELLEDEX.Functions.ScreenInfo.GetAspectRatio();
            if(ar > 1.55)
            {
                // The int overload of Random.Range excludes its upper bound, so any index from 0
                // to Length - 1 can come up. The array needs at least one entry.
                int index = Random.Range(0, platformPrefabsBig.Length);
                Instantiate(platformPrefabsBig[index], transform);
            }
            else
            {
                int index = Random.Range(0, platformPrefabs.Length);
                Instantiate(platformPrefabs[index], transform);
            }
        }
    }
}
