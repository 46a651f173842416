/*
 * Instantiates one randomly chosen platform prefab as a child of this object when it wakes. The
 * prefab comes from the big set on wider screens.
 */
using UnityEngine;
using EvraLio.Functions;

public class DestroyerPlatformRandomSelector : MonoBehaviour
{
    public GameObject[] platformPrefabs;
    public GameObject[] platformPrefabsBig;

    private void Awake()
    {
        // Aspect ratios above 1.55 pick from platformPrefabsBig, and anything at or below picks
        // from platformPrefabs. The chosen array must not be empty, since Random.Range(0, 0)
        // returns 0 and indexing an empty array throws.
        if(CCScreenInfo.GetAspectRatio() > 1.55f)
        {
            int rand = Random.Range(0, platformPrefabsBig.Length);
            Instantiate(platformPrefabsBig[rand], transform);
        }
        else
        {
            int rand = Random.Range(0, platformPrefabs.Length);
            Instantiate(platformPrefabs[rand], transform);
        }
    }
}
