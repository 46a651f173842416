/*
 * Chooses which PNJ_Roadworks entry a level uses and owns the single car GameObject built from it.
 * Start runs the SetPNJ coroutine, which reuses the index stored in DataRoadworks or picks one at
 * random (only among entries with hasCache when the selected map needs it), writes the choice back
 * through SetPnjIndex, then builds or reuses the car via GetPNJ and hides it. Static helpers let
 * other scripts such as PNJFollowPlayer check for, register, place and deactivate that car;
 * pnjInfo and pnjGO are only set once the coroutine has finished.
 */
using System.Collections;
using System.Collections.Generic;
using CR.Managers;
using ELLEDEX;
using UnityEngine;

namespace CR
{

    public class PNJManagerRoadworks : Singleton<PNJManagerRoadworks>, ISoundLoader
    {
        [Header("PNJ Info")]
        public PNJ_Roadworks[] pnjs;


        [Header("Read Only")]
        public int pnjIndex = -1;

        
        [Header("Sounds")]
        public string onEndingJumpSound;

        public string onEndingTouchGroundSound;



        [HideInInspector]
        public SMSound onEventClip;

        [SerializeField] 
        List<int> carsWithCacheID = new List<int>();
        
        public PNJ_Roadworks pnjInfo;

        private GameObject pnjGO;

        private int pnjCacheID = -1;

        /// <summary>
        /// True only while an onEventClip exists and its Source is non-null.
        /// </summary>
        public static bool PlayingOnEventClip()
        {
            return Singleton<PNJManagerRoadworks>.Instance != null &&
                   Singleton<PNJManagerRoadworks>.Instance.onEventClip != null &&
                   Singleton<PNJManagerRoadworks>.Instance.onEventClip.Source != null;
        }
        
        public static bool PNJExists()
        {
            return Singleton<PNJManagerRoadworks>.Instance != null &&
                   Singleton<PNJManagerRoadworks>.Instance.pnjGO != null;
        }
        
        
         /// <summary>
         /// Holds at most one car: a different previously held GameObject is destroyed before the
         /// new one is stored, while passing the same one again keeps it.
         /// </summary>
         public static void SetPNJCar(GameObject go)
        {
            if (Singleton<PNJManagerRoadworks>.Instance != null)
            {
                if (Singleton<PNJManagerRoadworks>.Instance.pnjGO != null &&
                    Singleton<PNJManagerRoadworks>.Instance.pnjGO != go)
                {
                    Destroy(Singleton<PNJManagerRoadworks>.Instance.pnjGO);
                }

                Singleton<PNJManagerRoadworks>.Instance.pnjGO = go;
            }
        }

        /// <summary>
        /// Deactivating first parents the car to the manager, so destroying its earlier parent no
        /// longer destroys it, then zeroes body, motor and wheel speeds so a later GetPNJ starts it
        /// from rest.
        /// </summary>
        public static void SetPNJCarActive(bool active)
        {
            if (Singleton<PNJManagerRoadworks>.Instance != null &&
                Singleton<PNJManagerRoadworks>.Instance.pnjGO != null)
            {
                if (!active)
                {
                    Singleton<PNJManagerRoadworks>.Instance.pnjGO.transform.parent = Singleton<PNJManagerRoadworks>.Instance.transform;
                    var car = Singleton<PNJManagerRoadworks>.Instance.pnjGO.GetComponent<WheelJointCarMovement>();
                    car.SetAutomaticDrive(false, 0);
                    car.carRigidbody2D.velocity = Vector2.zero;
                    car.carRigidbody2D.angularVelocity = 0;
                    car.dirSpeed = 0;

                    for (int i = 0; i < car.wheelsMotors.Length; i++)
                    {
                        car.wheelsMotors[i].motorSpeed = 0;
                    }

                    for (int i = 0; i < car.wheels.Length; i++)
                    {
                        car.wheels[i].GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                        car.wheels[i].GetComponent<Rigidbody2D>().angularVelocity = 0;
                    }
                }
                Singleton<PNJManagerRoadworks>.Instance.pnjGO.SetActive(active);
            }
        }
        
        protected void Start()
        {
            transform.position = new Vector3(-18000, 18000);
            StartCoroutine(SetPNJ());
        }

        IEnumerator SetPNJ()
        {
            if (Singleton<PNJManagerRoadworks>.Instance == null)
            {
                Debug.LogError("No PNJ Manager Instance in game");
                yield break;
            }

            // A stored index of 0 or more is reused; otherwise both fields are reset to -1 and a
            // random pick follows.
            if (Singleton<DataRoadworks>.Instance.pnjIndex >= 0)
            {
                pnjIndex = Singleton<DataRoadworks>.Instance.pnjIndex;
                pnjCacheID = Singleton<DataRoadworks>.Instance.pnjIndex;
            }
            else
            {
                pnjIndex = -1;
                pnjCacheID = -1;
            }
            
            // CHECK SI ON A BESOIN DUN CACHE OU PAS
            bool needsCacheAvailable = true;

            // Without a MapGenerator2 or a selected map, a cache is required by default.
            MapGenerator2 mapGen = FindObjectOfType<MapGenerator2>();
            if (mapGen != null && mapGen.SelectedMap != null)
            {
                needsCacheAvailable = mapGen.SelectedMap.needsPNJWithCache;
            }

            if (needsCacheAvailable)
            {
                // The list may be null here because a random pick sets it to null after use.
                if (carsWithCacheID == null)
                {
                    carsWithCacheID = new List<int>();
                }
                else
                {
                    carsWithCacheID.Clear();
                }
                
                // RECUPERATION DES INDEX LISTES DE CAR COMPATIBLE AVEC LE CACHE
                for (int i = 0; i < Singleton<PNJManagerRoadworks>.Instance.pnjs.Length; i++)
                {
                    // Example: with hasCache on entries 1 and 3 of four, the list becomes [1, 3].
                    if (Singleton<PNJManagerRoadworks>.Instance.pnjs[i].hasCache)
                    {
                        carsWithCacheID.Add(i);
                    }
                }

                // An empty list is only logged; the pick below then uses the raw random value as
                // the pnjs index.
                if (carsWithCacheID.Count <= 0)
                {
                    Debug.LogError("There are no cars with cache. Check to have at least one with it");
                }


                // SI ON A PAS RECU D INDEX
                if (pnjIndex == -1)
                {
                    // CONDITION QUI ATTEND LE DATA FROM SERVER POUR SAVOIR SI ON A UN CACHE OU PAS AVANT DE CHOISIR UN PNJ
                    yield return new WaitForSeconds(0.05f);

                    // CHOIX RANDOM DANS LA LISTE DES INDEX DE CARS PNJ QUI ONT LE CACHE
                    var randomChoice = DataManager.GetRandomRange(0, Singleton<PNJManagerRoadworks>.Instance.carsWithCacheID.Count);

                    // The random value indexes carsWithCacheID, so 1 with the list [1, 3] selects
                    // pnjs[3].
                    SetPnjIndex(carsWithCacheID.Count > 0 ? Singleton<PNJManagerRoadworks>.Instance.carsWithCacheID[randomChoice] : randomChoice);
                    
                    carsWithCacheID.Clear();
                    carsWithCacheID = null;
                }

                Singleton<PNJManagerRoadworks>.Instance.pnjCacheID = Singleton<PNJManagerRoadworks>.Instance.pnjIndex;
            }
            else
            {
                // SI ON A PAS RECU D INDEX
                if (pnjIndex == -1)
                {
                    // CONDITION QUI ATTEND LE DATA FROM SERVER POUR SAVOIR SI ON A UN CACHE OU PAS AVANT DE CHOISIR UN PNJ
                    yield return new WaitForSeconds(0.05f);

                    // Without a cache requirement any entry can be picked.
                    var randomChoice = DataManager.GetRandomRange(0, Singleton<PNJManagerRoadworks>.Instance.pnjs.Length);

                    SetPnjIndex(randomChoice);
                }
            }

            // InstantiatePNJCar may then switch pnjInfo to pnjs[0] when the chosen entry lacks a
            // required cache.
            pnjInfo = this.pnjs[Singleton<PNJManagerRoadworks>.Instance.pnjIndex];
            // GetPNJAndPlaceIt activates a reused car, so the car is hidden right after placement
            // until something activates it.
            pnjGO = PNJManagerRoadworks.GetPNJ(this.transform, needsCacheAvailable);
            pnjGO.SetActive(false);
        }

        private void OnDestroy()
        {
            UnloadSounds();
        }

        /// <summary>
        /// Storing the index in DataRoadworks lets the next run of SetPNJ reuse this car instead of
        /// picking again.
        /// </summary>
        public void SetPnjIndex(int index)
        {
            Singleton<PNJManagerRoadworks>.Instance.pnjIndex = index;
            Singleton<DataRoadworks>.Instance.pnjIndex = Singleton<PNJManagerRoadworks>.Instance.pnjIndex;
        }
        
        public void LoadSounds()
        {
            // Nothing loads until pnjInfo names a car; the entry's own sounds and both ending
            // sounds load together.
            if (pnjInfo == null || pnjInfo.carName == string.Empty)
            {
                return;
            }
            pnjInfo.LoadSounds();
            SoundManager.LoadSound(onEndingJumpSound);
            SoundManager.LoadSound(onEndingTouchGroundSound);
        }

        public void UnloadSounds()
        {
            if (pnjInfo == null || pnjInfo.carName == string.Empty)
            {
                return;
            }
            pnjInfo.UnloadSounds();
        }

        public bool KeepSounds()
        {
            return false;
        }

        /// <summary>
        /// Reuses the held car when there is one, else builds a new one; GetPNJ does not store the
        /// new object itself, the SetPNJ coroutine does.
        /// </summary>
        public static GameObject GetPNJ(Transform transformPos, bool withCache, float scaleMultiplier = 1f, Transform carWithRemorquePos = null)
        {
            if (Singleton<PNJManagerRoadworks>.Instance.pnjGO != null)
            {
                return Singleton<PNJManagerRoadworks>.Instance.GetPNJAndPlaceIt(transformPos, withCache, scaleMultiplier, carWithRemorquePos);
            }
            else
            {
                return Singleton<PNJManagerRoadworks>.Instance.InstantiatePNJCar(transformPos, withCache, scaleMultiplier, carWithRemorquePos);
            }
        }

        GameObject GetPNJAndPlaceIt(Transform transformPosition, bool withCache, float scaleMultiplier, Transform carWithRemorquePos)
        {
            if (pnjGO == null)
            {
                return null;
            }
            // A negative multiplier mirrors only x: -1 with carSize 1.3 gives (-1.3, 1.3, 1),
            // while 1 gives (1.3, 1.3, 1).
            float scaleFactor = scaleMultiplier * pnjInfo.carSize;
            var scale = scaleMultiplier >= 0 ? new Vector3(scaleFactor, scaleFactor, 1) : new Vector3(scaleFactor, -scaleFactor, 1);
            
            pnjGO.transform.localScale = scale;

            // The alternative position is used only when one is given and the current entry has
            // carWithRemorque; z is set to -0.5 either way.
            var pos = carWithRemorquePos != null && Singleton<PNJManagerRoadworks>.Instance.pnjInfo.carWithRemorque ? carWithRemorquePos.position : transformPosition.position;
            pos.z = -0.5f;

            pnjGO.transform.position = pos;
            
            pnjGO.transform.parent = transformPosition;
            pnjGO.GetComponent<Rigidbody2D>().isKinematic = false;

            if (withCache)
            {
                try
                {
                    // With no DynamicGroundMesh in the children the call throws; the catch logs
                    // and placement continues.
                    pnjGO.GetComponentInChildren<DynamicGroundMesh>().ResetGround();
                }
                catch
                {
                    Debug.Log("no dynamic ground mesh to reset");
                }
            }
            
            pnjGO.SetActive(true);
            return pnjGO;
        }

        GameObject InstantiatePNJCar(Transform transformPosition, bool withCache, float scaleMultiplier, Transform carWithRemorquePos = null)
        {
            var pnjCarIndex = Singleton<PNJManagerRoadworks>.Instance.pnjIndex;

            if (withCache)
            {
                // When a cache is required but the chosen entry lacks one, both the prefab and
                // pnjInfo fall back to pnjs[0].
                if (!Singleton<PNJManagerRoadworks>.Instance.pnjs[pnjCarIndex].hasCache)
                {
                    pnjInfo = pnjs[0];
                    pnjCarIndex = 0;
                }
            }

            float scaleFactor = scaleMultiplier * Singleton<PNJManagerRoadworks>.Instance.pnjs[pnjCarIndex].carSize;
             GameObject go = null;
            try{
                // Path is "Prefabs/PNJ/" plus carName; if loading or instantiating throws, a fixed
                // fallback prefab is used, while scale and flags still come from
                // pnjs[pnjCarIndex].
                go = Instantiate(ResourcesManager.Load<GameObject>("Prefabs/PNJ/" + Singleton<PNJManagerRoadworks>.Instance.pnjs[pnjCarIndex].carName, AssetBundleInfo.TYPE.PREFABS), transformPosition.position, Quaternion.identity);
            } catch {
                go = Instantiate(ResourcesManager.Load<GameObject>("Prefabs/PNJ/Tom_Remorque", AssetBundleInfo.TYPE.PREFABS), transformPosition.position, Quaternion.identity);
            }

            var scale = scaleMultiplier >= 0 ? new Vector3(scaleFactor, scaleFactor, 1) : new Vector3(scaleFactor, -scaleFactor, 1);
            go.transform.localScale = scale;

            // Uses the possibly substituted pnjCarIndex for the trailer check.
            var pos = carWithRemorquePos != null && Singleton<PNJManagerRoadworks>.Instance.pnjs[pnjCarIndex].carWithRemorque ? carWithRemorquePos.position : transformPosition.position;
            pos.z = -0.5f;

            go.transform.position = pos;

            go.transform.parent = transformPosition;


            // Entries without hasCache skip the cache visuals entirely.
            if (!Singleton<PNJManagerRoadworks>.Instance.pnjs[pnjCarIndex].hasCache)
                return go;

            
            // For carWithRemorque entries the "Remorque" child is shown only with withCache;
            // otherwise the sprites under Body are toggled, "Cache terre" only if present, and a
            // missing "Cache" is logged.
            if (Singleton<PNJManagerRoadworks>.Instance.pnjs[pnjCarIndex].carWithRemorque)
            {
                try
                {
                    go.transform.Find("Remorque").gameObject.SetActive(withCache);
                }
                catch
                {
                    Debug.LogError("Remorque gameObject couldn't be retrieved from PNJ car " + go.name);
                }
            }
            else
            {
                try
                {
                    if (go.transform.Find("Body").Find("Cache terre") != null)
                        go.transform.Find("Body").Find("Cache terre").GetComponent<SpriteRenderer>().enabled = withCache;
                    go.transform.Find("Body").Find("Cache").GetComponent<SpriteRenderer>().enabled = withCache;
                }
                catch
                {
                    Debug.LogError("Cache gameObject couldn't be retrieved from PNJ car " + go.name);
                }
            }
            return go;
        }
        
    }
}
