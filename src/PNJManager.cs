/*
 * Chooses which character car appears and spawns it from Resources, with or without its cover
 * shown. RestartManager lists the cars that have a cover. When SaveParams exists, it restores the
 * saved random state before drawing a car index and a covered index, so the same seed always gives
 * the same picks. GeneratePNJ makes the same draws for any index still at -1 and swaps in the
 * covered pick when the current map asks for one. InstantiatePNJCar then loads the prefab, scales,
 * places and parents it, and switches the cover parts on or off.
 */
using System.Collections.Generic;
using UnityEngine;

public class PNJManager : Singleton<PNJManager>
{
    /// <summary>
    /// Indices into pnjs of the entries whose hasCache is set; RestartManager rebuilds this list.
    /// </summary>
    [SerializeField]
    private List<int> carsWithCacheID = new List<int>();

    public PNJ[] pnjs = null;
    public int pnjID = -1;      //-1 veut dire premiere initialisation non effectué
    /// <summary>
    /// Index drawn for the covered car; -1 until it is drawn, like pnjID.
    /// </summary>
    private int pnjCacheID = -1;
    

    #region singleton methods    
    protected override void OnAwake()
    {
        RestartManager();
    }
    #endregion

    /// <summary>
    /// Reset PNJ ID to restart picking a new random car name
    /// </summary>
    public void RestartManager()
    {
        pnjID = -1;
        pnjCacheID = -1;


        if (carsWithCacheID == null)
        {
            carsWithCacheID = new List<int>();
        }
        else
        {
            carsWithCacheID.Clear();
        }

        // Example: with hasCache set on entries 1 and 3 of four, the list becomes [1, 3].
        for (int i = 0; i < Instance.pnjs.Length; i++)
        {
            if (Instance.pnjs[i].hasCache) carsWithCacheID.Add(i);
        }

        if (carsWithCacheID.Count <= 0)
        {
            Debug.LogError("There are no cars with cache. Check to have at least one with it");
        }

        if (SaveParams.Instance != null)
        {
            // Restoring the saved state first makes both draws repeat for the same seed. Integer
            // Random.Range excludes its upper bound, so four cars give 0 to 3.
            Random.state = SaveParams.Instance.randomSeed;
            pnjID = Random.Range(0, pnjs.Length);
            pnjCacheID = carsWithCacheID[Random.Range(0, carsWithCacheID.Count)];
        }
    }

    /// <summary>
    /// Arg : set transform for instanciation + set true to instanciate a car with cache and vice versa
    /// </summary>
    public static GameObject GeneratePNJ(Transform transform, bool withCache, float scaleMultiplier = 1.0f, Transform carWithRemorquePos = null)
    {
        if (Instance == null)
        {
            Debug.LogError("No PNJ Manager Instance in game");
            return null;
        }

        if (SaveParams.Instance != null)
        {
            // Resetting the state again here means draws made here follow the same sequence as
            // those made from this seed in RestartManager.
            Random.state = SaveParams.Instance.randomSeed;

            if (Instance.pnjID == -1)
            {
                Instance.pnjID = Random.Range(0, Instance.pnjs.Length);
            }

            if (Instance.pnjCacheID == -1)
            {
                Instance.pnjCacheID = Instance.carsWithCacheID[Random.Range(0, Instance.carsWithCacheID.Count)];
            }
        }

        // A covered car is the default when no MapGenerator2 or no selected map is found.
        bool needsCache = true;

        MapGenerator2 generator = (MapGenerator2)FindObjectOfType(typeof(MapGenerator2));

        if (generator != null && generator.SelectedMap != null)
        {
            needsCache = generator.SelectedMap.needsPNJWithCache;
        }

        if (needsCache)
        {
            // Replaces the car choice, so on maps that need a cover the covered pick wins.
            Instance.pnjID = Instance.pnjCacheID;
        }

        return Instance.InstantiatePNJCar(transform, withCache, scaleMultiplier, carWithRemorquePos);
    }

    private GameObject InstantiatePNJCar(Transform transform, bool withCache, float scaleMultiplier, Transform carWithRemorquePos = null)
    {
        int generatedCarID = Instance.pnjID;

        // A request for a cover on a car that has none falls back to entry 0.
        if (withCache)
        {
            if (Instance.pnjs[Instance.pnjID].hasCache == false)
            {
                generatedCarID = 0;
            }
        }

        float multiplier = scaleMultiplier * Instance.pnjs[generatedCarID].carSize;
        GameObject pnjCar = null;

        try
        {
            // If the load returns null, Instantiate throws, and the catch spawns the fixed
            // fallback prefab instead.
            pnjCar = Instantiate(Resources.Load<GameObject>("Prefabs/PNJ/" + Instance.pnjs[generatedCarID].carName), transform.position, Quaternion.identity);
        }
        catch
        {
            pnjCar = Instantiate(Resources.Load<GameObject>("Prefabs/PNJ/Tom_Remorque"), transform.position, Quaternion.identity);
        }

        // A negative scaleMultiplier gives a negative multiplier; negating it for y keeps the car
        // upright and mirrors only x. For example, -1 × 1.3 gives (-1.3, 1.3, 1).
        pnjCar.transform.localScale = (scaleMultiplier >= 0) ? new Vector3(multiplier, multiplier, 1.0f) : new Vector3(multiplier, -multiplier, 1.0f);
        // The trailer spawn point is used only when one is given and the spawned entry has a
        // trailer.
        pnjCar.transform.position = carWithRemorquePos != null && Instance.pnjs[generatedCarID].carWithRemorque ? carWithRemorquePos.position : transform.position;
        // Parenting after placing keeps the world position just set.
        pnjCar.transform.parent = transform;

        try
        {
            pnjCar.GetComponent<WheelJointCarMovement>().AssignPNJInfo(Instance.pnjs[generatedCarID]);
        }
        catch
        {
            Debug.LogWarning("info from pnj could not be assigned, check why");
        }

        // Cars without a cover have no cover parts to toggle.
        if (Instance.pnjs[generatedCarID].hasCache == false)
        {
            return pnjCar;
        }


        if (Instance.pnjs[generatedCarID].carWithRemorque)
        {
            try
            {
                // For trailer cars the cover is the Remorque child, which is shown only when
                // withCache is true.
                pnjCar.transform.Find("Remorque").gameObject.SetActive(withCache);
            }
            catch
            {
                Debug.LogError("Remorque gameObject couldn't be retrieved from PNJ car " + pnjCar.name);
            }
        }
        else
        {
            try
            {
                // Cache terre is optional. The Cache sprite under Body is expected, and if it is
                // missing the error is logged.
                if (pnjCar.transform.Find("Body").Find("Cache terre") != null)
                {
                    pnjCar.transform.Find("Body").Find("Cache terre").GetComponent<SpriteRenderer>().enabled = withCache;
                }

                pnjCar.transform.Find("Body").Find("Cache").GetComponent<SpriteRenderer>().enabled = withCache;
            }
            catch
            {
                Debug.LogError("Cache gameObject couldn't be retrieved from PNJ car " + pnjCar.name);
            }
        }

        return pnjCar;
    }
}
