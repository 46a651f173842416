/*
 * Builds a side-scrolling road level at scene start. It first picks a map entry from the car and
 * map ids held in the DataRoadworks singleton, then instantiates start, middle and end block
 * prefabs in a row. Each placed block moves a shared x offset forward by the width of its first
 * ground child's collider, so the next block begins where the previous one ends. Normal maps also
 * pick a minigame block based on premium status and the last visit. The entry with map id -1
 * instead lays out a fixed list of blocks, which Update keeps recycling around the car to make an
 * endless loop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ELLEDEX;
using UnityEngine.SceneManagement;
using Tools.LD;
using CR.Managers;
using Scene = UnityEngine.SceneManagement;

namespace CR
{
    public class MapGenerator2 : MonoBehaviour
    {
        [Header("References and IDs")]
        public GameObject car;
        /// <summary>
        /// Start point for the car when no saved position is stored; its x also seeds lastTickPos.
        /// </summary>
        public Transform carStartPosition;
        public int selectedCarID;
        public int selectedMapID;
        /// <summary>
        /// Relative prefab paths, each loaded as "Prefabs/" + path; one start entry and one end
        /// entry are drawn at random per level.
        /// </summary>
        public string[] startBlocksPath;
        /// <summary>
        /// Middle road paths, kept as a List because with dontRepeatBlocks each drawn entry is
        /// removed, so later Road slots draw from what remains.
        /// </summary>
        public List<string> roadBlocksPath;
        public string[] endBlocksPath;
        public int[] genericEventsPositions;
        /// <summary>
        /// Candidate minigame blocks; free users get the last entry not flagged premium, and
        /// premium users get a random or resumed one.
        /// </summary>
        public MinigamePossibilities[] genericMinigamePossibilities;
        [Header("Maps")]
        public MapType[] maps;
        /// <summary>
        /// Map used when the stored map id is -1, which is also forced when the car id is -1; its
        /// blocks loop endlessly.
        /// </summary>
        public MapType cityWithGamesMap;
        public ParalaxLayer frontBackgroundGenerator;
        public float upOffset;
        /// <summary>
        /// Parallax paths swapped into frontBackgroundGenerator for the looping map.
        /// </summary>
        public string[] specialCityBackgroundsFront;
        /// <summary>
        /// Car x at the previous Update check, compared with the current x to tell forward from
        /// backward motion.
        /// </summary>
        private float lastTickPos;

        [Header("Road Blocks")]
        public bool dontRepeatBlocks = true;
        [HideInInspector]
        public GameObject endBlock;
        /// <summary>
        /// Every placed block in placement order; UpdateBlocks indexes it in step with distances,
        /// so both must have the same length.
        /// </summary>
        private List<GameObject> listOfMaps = new List<GameObject>();
        private MapType selectedMap;
        public MapType SelectedMap { get { return selectedMap; } }
        /// <summary>
        /// Running x distance from this transform where the next block goes; it grows as blocks are
        /// appended and shrinks when one is moved to the front.
        /// </summary>
        private float xOffset;
        /// <summary>
        /// Next entry of eventBlocksPath to use when events are placed in fixed order.
        /// </summary>
        private int eventIndex;
        private MinigamePossibilities freeMinigame;
        /// <summary>
        /// Keeps Update checking every frame until timer passes 2 seconds after loading.
        /// </summary>
        private bool isFirstUpdate = true;
        private float timer;
        private float[] distances;
        [SerializeField]
        private float blocksSize;

        /// <summary>
        /// The parallax path swap waits until the data singleton exists, running now or through its
        /// initialization event; it is skipped when no parallax generator is assigned.
        /// </summary>
        private void Awake()
        {
            if (frontBackgroundGenerator == null)
                return;
            if (Singleton<DataRoadworks>.Instance != null)
            {
                OnDataInitParallaxCallback();
            }
            else
                Singleton<DataRoadworks>.OnInitializedSingleton += OnDataInitParallaxCallback;
        }

        /// <summary>
        /// Runs as a coroutine so the car can be repositioned one frame after it is created. The
        /// map must be resolved before blocks are built, and all blocks must exist before terrains
        /// build ground and the car is spawned.
        /// </summary>
        IEnumerator Start()
        {
            // Reset on each load; set back to true below only for the looping map.
            Singleton<DataRoadworks>.Instance.isMinigameMap = false;
            selectedCarID = Singleton<DataRoadworks>.Instance.carID;
            selectedMapID = Singleton<DataRoadworks>.Instance.mapID;
            FollowCameraCR followCam = Camera.main.GetComponent<FollowCameraCR>();
            if(followCam == null)
            {
                followCam = FindObjectOfType<FollowCameraCR>();
            }

            // A car id of -1 forces the looping city map regardless of the stored map id.
            if (Singleton<DataRoadworks>.Instance != null && Singleton<DataRoadworks>.Instance.carID == -1)
                Singleton<DataRoadworks>.Instance.mapID = -1;

            if (Singleton<DataRoadworks>.Instance.mapID.Equals(-1))
            {
                selectedMap = cityWithGamesMap;
                Singleton<DataRoadworks>.Instance.isMinigameMap = true;
            }

            else
            {
                // The first entry matching both ids wins; later duplicates are ignored.
                for (int i = 0; i < maps.Length; ++i)
                {
                    if (selectedCarID == maps[i].carID && selectedMapID == maps[i].mapID)
                    {
                        selectedMap = maps[i];
                        break;
                    }
                }
            }
            // The retry loop below matches the fallback car id and a random map id, taking the
            // first configured map that fits.
            if (selectedMap == null)
            {
                Debug.LogError("mapID or carID was not valid or empty, setting car automatically");
                Singleton<DataRoadworks>.Instance.mapID = DataManager.GetRandomRange(0, 4);
                Singleton<DataRoadworks>.Instance.carID = 3;
                selectedCarID = Singleton<DataRoadworks>.Instance.carID;
                selectedMapID = Singleton<DataRoadworks>.Instance.mapID;
                
                for (int i = 0; i < maps.Length; ++i)
                {
                    if (selectedCarID == maps[i].carID && selectedMapID == maps[i].mapID)
                    {
                        selectedMap = maps[i];
                        break;
                    }
                }
                // If even the fallback pair matches no entry in maps, the application quits and
                // the coroutine ends.
                if (selectedMap == null)
                {
                    Debug.LogError("Something really really bad happened. Quitting Application");
                    Application.Quit();
                    yield break;
                }
            }


            // The layout branch follows the chosen entry's own mapID, not the stored id, so any
            // entry carrying -1 gets the looping layout.
            bool isNormalMap = selectedMap.mapID != -1;
            if (isNormalMap)
            {
                int index = 0;
                // The loop keeps overwriting, so the last non-premium candidate wins, and index
                // records its position for minigamePositions below. If none exists, freeMinigame
                // stays null and the Pizza default is used.
                if (!DataRoadworks.IsPremiumUser)
                {
                    for (int i = 0; i < genericMinigamePossibilities.Length; i++)
                    {
                        if (!genericMinigamePossibilities[i].isPremiumVersion)
                        {
                            freeMinigame = genericMinigamePossibilities[i];
                            index = i;
                        }
                    }
                }

                MinigamePossibilities minigame = DataRoadworks.IsPremiumUser ? null : freeMinigame;

                if (DataRoadworks.IsPremiumUser)
                {
                    Debug.Log("coming back from minigame: " + Singleton<DataRoadworks>.Instance.firstEnteredMinigame);
                    // With no remembered minigame, one is drawn at random and remembered; an empty
                    // candidate array leaves minigame null.
                    if (string.IsNullOrEmpty(Singleton<DataRoadworks>.Instance.currentMinigamePath))
                    {
                        index = DataManager.GetRandomRange(0, genericMinigamePossibilities.Length);
                        minigame = (genericMinigamePossibilities.Length > 0) ? genericMinigamePossibilities[index] : null;
                        if (minigame != null)
                            Singleton<DataRoadworks>.Instance.currentMinigamePath = minigame.blockPath;
                    }
                    else if (Singleton<DataRoadworks>.Instance.firstEnteredMinigame)
                    {
                        // When firstEnteredMinigame is set, the remembered path is looked up so
                        // the same minigame is reused; if the path is no longer listed, minigame
                        // stays null and Pizza is used.
                        for (int i = 0; i < genericMinigamePossibilities.Length; i++)
                        {
                            if (genericMinigamePossibilities[i].blockPath.Equals(Singleton<DataRoadworks>.Instance.currentMinigamePath))
                            {
                                index = i;
                                minigame = genericMinigamePossibilities[i];
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Otherwise the draw is random, but if it repeats the remembered path it
                        // steps to the next entry, wrapping to 0. Example: with 3 candidates, a
                        // repeat at index 2 becomes 3 and wraps to 0.
                        index = DataManager.GetRandomRange(0, genericMinigamePossibilities.Length);
                        if (Singleton<DataRoadworks>.Instance.currentMinigamePath == genericMinigamePossibilities[index].blockPath)
                        {
                            if (index >= genericMinigamePossibilities.Length)
                            {
                                index = 0;
                            }
                            else
                            {
                                index++;
                            }

                            if (index >= genericMinigamePossibilities.Length)
                            {
                                index = 0;
                            }
                        }
                        minigame = genericMinigamePossibilities[index];
                    }

                }

                if (minigame != null)
                {
                    // Maps with their own choice place the minigame at minigamePositions[index],
                    // pairing candidates with positions by index; an index past the end leaves
                    // mapPosition unchanged.
                    if (!selectedMap.useGenericMinigamesChoice)
                    {
                        if (selectedMap.minigamePositions.Length != genericMinigamePossibilities.Length)
                        {
                            Debug.LogWarning("Be careful, minigames positions and minigames possibilities should have the same length");
                        }
                        if (index < selectedMap.minigamePositions.Length)
                            minigame.mapPosition = selectedMap.minigamePositions[index];
                    }

                }
                else
                {
                    Debug.LogWarning("Something went wrong selecting a minigame. Assigning pizza by default");
                    // Default pizza block built in code, with map position 1 and not premium.
                    minigame = new MinigamePossibilities(1, "Prefabs/LD/Minigames/Pizza", false);
                }

                // Stored so the next load can avoid a repeat or resume the same minigame.
                if (minigame != null)
                    Singleton<DataRoadworks>.Instance.currentMinigamePath = minigame.blockPath;

                Singleton<DataRoadworks>.Instance.lastMapID = Singleton<DataRoadworks>.Instance.mapID;
                Singleton<DataRoadworks>.Instance.lastCarID = Singleton<DataRoadworks>.Instance.carID;

                int randomNumberRoad = DataManager.GetRandomRange(0, startBlocksPath.Length);
                GameObject roadToInt = null;

                // Any exception from the path lookup or the load falls back to a fixed start
                // prefab path; the other slots below follow the same pattern.
                try
                {
                    NotImplementedLogs.Log("Change for new system!");
                    roadToInt = Instantiate(ResourcesManager.Load<GameObject>("Prefabs/" + startBlocksPath[randomNumberRoad], AssetBundleInfo.TYPE.PREFABS), this.transform.position, Quaternion.identity) as GameObject;
                }
                catch
                {
                    roadToInt = Instantiate(ResourcesManager.Load<GameObject>("Prefabs/LD/Road/LD_Fin_1", AssetBundleInfo.TYPE.PREFABS), this.transform.position, Quaternion.identity) as GameObject;
                }
                // The start block sits at offset 0 and pushes xOffset forward by its ground width.
                PositionInstance(ref roadToInt, ref xOffset);

                eventIndex = 0;
                // Places one block per MapBlock entry, in order; each case instantiates at this
                // transform, and PositionInstance then moves the block to the current offset.
                for (int i = 0; i < selectedMap.mapBlocks.Length; i++)
                {

                    roadToInt = null;
                    switch (selectedMap.mapBlocks[i])
                    {
                        case MapType.MapBlock.Road:
                            randomNumberRoad = DataManager.GetRandomRange(0, roadBlocksPath.Count);
                            try
                            {
                                roadToInt = Instantiate(ResourcesManager.Load<GameObject>("Prefabs/" + roadBlocksPath[randomNumberRoad], AssetBundleInfo.TYPE.PREFABS), this.transform.position, Quaternion.identity) as GameObject;
                            }
                            catch
                            {
                                roadToInt = Instantiate(ResourcesManager.Load<GameObject>("Prefabs/LD/Road/LD_Sol_plat_1", AssetBundleInfo.TYPE.PREFABS), this.transform.position, Quaternion.identity) as GameObject;
                            }
                            // Removing the drawn path stops later Road slots from repeating it;
                            // whenever a drawn index is invalid, the indexer throws and the
                            // fallback prefab is used.
                            if (dontRepeatBlocks && randomNumberRoad < roadBlocksPath.Count)
                                roadBlocksPath.Remove(roadBlocksPath[randomNumberRoad]);

                            PositionInstance(ref roadToInt, ref xOffset);
                            break;
                        case MapType.MapBlock.Event:
                            // Random order removes each used path, so each event appears once; the
                            // removals change the MapType entry's own list.
                            if (selectedMap.randomEventOrder)
                            {
                                randomNumberRoad = DataManager.GetRandomRange(0, selectedMap.eventBlocksPath.Count);
                                try
                                {
                                    roadToInt = Instantiate(ResourcesManager.Load<GameObject>("Prefabs/" + selectedMap.eventBlocksPath[randomNumberRoad], AssetBundleInfo.TYPE.PREFABS), this.transform.position, Quaternion.identity) as GameObject;
                                }
                                catch
                                {
                                    roadToInt = Instantiate(ResourcesManager.Load<GameObject>("Prefabs/LD/Road/LD_Sol_plat_1", AssetBundleInfo.TYPE.PREFABS), this.transform.position, Quaternion.identity) as GameObject;
                                }

                                if (roadToInt != null)
                                {
                                    if (randomNumberRoad < selectedMap.eventBlocksPath.Count)
                                        selectedMap.eventBlocksPath.Remove(selectedMap.eventBlocksPath[randomNumberRoad]);
                                    PositionInstance(ref roadToInt, ref xOffset);
                                }
                            }
                            else
                            {
                                // Fixed order walks eventBlocksPath by eventIndex; when the index
                                // runs past the list, the indexer throws and the fallback prefab
                                // is placed, and eventIndex still advances.
                                try
                                {
                                    roadToInt = Instantiate(ResourcesManager.Load<GameObject>("Prefabs/" + selectedMap.eventBlocksPath[eventIndex], AssetBundleInfo.TYPE.PREFABS), this.transform.position, Quaternion.identity) as GameObject;
                                }
                                catch
                                {
                                    roadToInt = Instantiate(ResourcesManager.Load<GameObject>("Prefabs/LD/Road/LD_Sol_plat_1", AssetBundleInfo.TYPE.PREFABS), this.transform.position, Quaternion.identity) as GameObject;
                                }

                                if (roadToInt != null)
                                {
                                    PositionInstance(ref roadToInt, ref xOffset);
                                    eventIndex++;
                                }
                            }
                            break;
                        case MapType.MapBlock.Minigame:
                            try
                            {
                                // minigame is not null here, because a missing pick was replaced
                                // by the Pizza default above.
                                roadToInt = Instantiate(ResourcesManager.Load<GameObject>("Prefabs/" + minigame.blockPath, AssetBundleInfo.TYPE.PREFABS), this.transform.position, Quaternion.identity) as GameObject;
                            }
                            catch
                            {
                                roadToInt = Instantiate(ResourcesManager.Load<GameObject>("Prefabs/LD/Minigames/Pizza", AssetBundleInfo.TYPE.PREFABS), this.transform.position, Quaternion.identity) as GameObject;

                            }
                            if (roadToInt != null)
                            {
                                PositionInstance(ref roadToInt, ref xOffset);
                            }
                            break;
                        case MapType.MapBlock.Paintshop:
                            // The paint shop block is placed only for premium users.
                            if (DataRoadworks.IsPremiumUser)
                            {
                                roadToInt = Instantiate(ResourcesManager.Load<GameObject>("Prefabs/LD/Minigames/Paintshop", AssetBundleInfo.TYPE.PREFABS), this.transform.position, Quaternion.identity) as GameObject;
                            }
                            else
                            {
                                // Free users get a road block in place of the paint shop, drawn
                                // from the remaining road paths.
                                randomNumberRoad = DataManager.GetRandomRange(0, roadBlocksPath.Count);
                                roadToInt = Instantiate(ResourcesManager.Load<GameObject>("Prefabs/" + roadBlocksPath[randomNumberRoad], AssetBundleInfo.TYPE.PREFABS), this.transform.position, Quaternion.identity) as GameObject;

                            }
                            if (roadToInt != null)
                            {
                                PositionInstance(ref roadToInt, ref xOffset);
                            }
                            break;
                    }
                }
                //Finish block instance
                randomNumberRoad = DataManager.GetRandomRange(0, endBlocksPath.Length);
                try
                {
                    roadToInt = Instantiate(ResourcesManager.Load<GameObject>("Prefabs/" + endBlocksPath[randomNumberRoad], AssetBundleInfo.TYPE.PREFABS), this.transform.position, Quaternion.identity) as GameObject;
                }
                catch
                {
                    roadToInt = Instantiate(ResourcesManager.Load<GameObject>("Prefabs/LD/Road/LD_Fin_1", AssetBundleInfo.TYPE.PREFABS), this.transform.position, Quaternion.identity) as GameObject;

                }
                PositionInstance(ref roadToInt, ref xOffset);
                // Keeps the finish block reachable from other components.
                endBlock = roadToInt;
            }
            else
            {
                // Places every cityWithGamesMap event block once, in list order, and adds each
                // one's ground width to blocksSize; distances gets one slot per block so
                // UpdateBlocks can walk listOfMaps by the same index.
                Singleton<DataRoadworks>.Instance.isMinigameMap = true;
                distances = new float[cityWithGamesMap.eventBlocksPath.Count];
                GameObject roadToInt = null;
                
                for (int i = 0; i < cityWithGamesMap.eventBlocksPath.Count; i++)
                {
                    try
                    {
                        roadToInt = Instantiate(ResourcesManager.Load<GameObject>("Prefabs/" + cityWithGamesMap.eventBlocksPath[i], AssetBundleInfo.TYPE.PREFABS), this.transform.position, Quaternion.identity) as GameObject;
                        // Only the first child carrying either terrain type counts toward
                        // blocksSize.
                        for (int j = 0; j < roadToInt.transform.childCount; j++)
                        {
                            if (roadToInt.transform.GetChild(j).GetComponent<ZippyTerrain2D>() || roadToInt.transform.GetChild(j).GetComponent<TerrainPlatZippyless>())
                            {
                                blocksSize += roadToInt.transform.GetChild(j).GetComponent<Collider2D>().bounds.size.x;
                                break;
                            }
                        }
                    }
                    catch
                    {
                        roadToInt = Instantiate(ResourcesManager.Load<GameObject>("Prefabs/LD/Road/LD_Sol_plat_1", AssetBundleInfo.TYPE.PREFABS), this.transform.position, Quaternion.identity) as GameObject;

                        for (int j = 0; j < roadToInt.transform.childCount; j++)
                        {
                            if (roadToInt.transform.GetChild(j).GetComponent<ZippyTerrain2D>() || roadToInt.transform.GetChild(j).GetComponent<TerrainPlatZippyless>())
                            {
                                blocksSize += roadToInt.transform.GetChild(j).GetComponent<Collider2D>().bounds.size.x;
                                break;
                            }
                        }

                    }
                    PositionInstance(ref roadToInt, ref xOffset);
                }
            }

            // Ground is built for every ZippyTerrain2D in the scene once all blocks exist,
            // including any that were already in the scene.
            ZippyTerrain2D[] terrains = FindObjectsOfType<ZippyTerrain2D>();
            for (int i = 0; i < terrains.Length; ++i)
            {
                terrains[i].CreateGround();
            }

            var car = DataRoadworks.InstantiateCar();
            if (car == null)
            {
                // If instantiation returns null, the car already in the scene is used.
                car = FindObjectOfType<WheelJointCarMovement>().gameObject;
            }

            if (Singleton<DataRoadworks>.Instance == null)
            {
                Singleton<DataRoadworks>.Instance.selectedCar = car.GetComponent<WheelJointCarMovement>();
                Singleton<DataRoadworks>.OnInitializedSingleton += () => {
                    Singleton<DataRoadworks>.Instance.selectedCar = car.GetComponent<WheelJointCarMovement>();
                };
            }
            else
            {
                Singleton<DataRoadworks>.Instance.selectedCar = car.GetComponent<WheelJointCarMovement>();
            }
            // Later overwritten on the looping map, where direction tracking matters.
            lastTickPos = carStartPosition.position.x;
            followCam.SetCar(car.transform);
            this.car = car;
            // Waits one frame before moving the car to its start or saved position.
            yield return null;
            // A stored carPos equal to Constants.Vectors.Zero counts as no saved position, so the
            // start marker is used.
            var pos = Singleton<DataRoadworks>.Instance.carPos == Constants.Vectors.Zero ? carStartPosition.position : Singleton<DataRoadworks>.Instance.carPos;
            // On the looping map the car is nudged 2 units forward, and timer is primed to 2 so
            // the first Update check runs at once and ends the first-update phase. lastTickPos is
            // set just behind the car's position at this moment.
            if (Singleton<DataRoadworks>.Instance.isMinigameMap)
            {
                pos.x += 2f;
                timer = 2f;
                lastTickPos = car.transform.position.x - 0.01f;
            }
            car.transform.position = pos;
        }

        /// <summary>
        /// Only the looping map recycles blocks. Checks run every frame during the first-update
        /// phase, then about once per second.
        /// </summary>
        private void Update()
        {
            if (!Singleton<DataRoadworks>.Instance.isMinigameMap)
                return;
            if (car == null)
                return;

            timer += Time.deltaTime;


            if (timer > 1f || isFirstUpdate)
            {
                // Past x 25000, the active scene is reloaded by its build index.
                if (car.transform.position.x > 25000)
                {
                    SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
                }

                // Direction is judged from DataRoadworks.GetCar, not from the local car field,
                // against the x recorded at the last check.
                bool isGoingForward = DataRoadworks.GetCar().transform.position.x > lastTickPos;
                UpdateBlocks(isGoingForward);
                // During the first phase, lastTickPos and timer are not reset, so each frame
                // compares against the initial lastTickPos until timer passes 2.
                if (isFirstUpdate)
                {
                    if (timer > 2f)
                    {
                        isFirstUpdate = false;
                    }
                }
                else
                {
                    lastTickPos = DataRoadworks.GetCar().transform.position.x;
                    timer = 0f;
                }
            }

        }

        /// <summary>
        /// Moving forward, a block more than 90 units behind the car is moved to the far end at
        /// xOffset. Moving backward, a block more than 90 units ahead is shifted back by
        /// blocksSize. Example: with the car at x 200, a block at 100 gives -100, so it is moved
        /// forward.
        /// </summary>
        private void UpdateBlocks(bool isGoingForward)
        {
            for (int i = 0; i < distances.Length; i++)
            {
                distances[i] = listOfMaps[i].transform.position.x - car.transform.position.x;
                if (isGoingForward)
                {
                    if (distances[i] < -90f)
                    {
                        RepositionInstance(listOfMaps[i], ref xOffset);
                    }
                }
                else
                {
                    if (distances[i] > 90f)
                    {
                        RepositionInstanceAtFirst(listOfMaps[i], ref xOffset);
                    }
                }
            }
        }

        /// <summary>
        /// Swaps in the special front parallax paths when either stored id is -1, the same
        /// condition that selects the looping map in Start.
        /// </summary>
        private void OnDataInitParallaxCallback()
        {
            if (Singleton<DataRoadworks>.Instance.mapID == -1 || Singleton<DataRoadworks>.Instance.carID == -1)
            {
                frontBackgroundGenerator.parallaxObjectsPath = specialCityBackgroundsFront;
            }
        }

        /// <summary>
        /// Places a new block at xOffest from this transform, then advances xOffest by the collider
        /// width of its first child with a ZippyTerrain2D, a TerrainPlatZippyless or the name
        /// GroundWithHole. A ZippyTerrain2D child is set to resolution 1 and builds its ground
        /// before its width is read. Without such a child the offset does not move, and the next
        /// block overlaps this one.
        /// </summary>
        private void PositionInstance(ref GameObject go, ref float xOffest)
        {
            go.transform.position = this.transform.position + new Vector3(xOffest, 0f, 0f);

            for (int i = 0; i < go.transform.childCount; i++)
            {
                ZippyTerrain2D terrain = go.transform.GetChild(i).GetComponent<ZippyTerrain2D>();
                if (terrain)
                {
                    terrain.resolution = 1;
                    terrain.CreateGround();
                    xOffest += go.transform.GetChild(i).GetComponent<Collider2D>().bounds.size.x;
                    break;
                }
                else
                {
                    if (go.transform.GetChild(i).GetComponent<TerrainPlatZippyless>())
                    {
                        xOffest += go.transform.GetChild(i).GetComponent<Collider2D>().bounds.size.x;                        
                        break;
                    }
                    else if (go.transform.GetChild(i).name.Equals("GroundWithHole", System.StringComparison.Ordinal))
                    {
                        xOffest += go.transform.GetChild(i).GetComponent<Collider2D>().bounds.size.x;
                        break;
                    }
                }
            }

            go.transform.SetParent(this.transform);
            listOfMaps.Add(go);
        }

        /// <summary>
        /// Moves a recycled block to the current far end and advances xOffest by its width, so the
        /// offset stays at the end of the road; only the two terrain types count here.
        /// </summary>
        private void RepositionInstance(GameObject go, ref float xOffest)
        {
            go.transform.position = this.transform.position + new Vector3(xOffest, 0f, 0f);

            for (int i = 0; i < go.transform.childCount; i++)
            {
                if (go.transform.GetChild(i).GetComponent<ZippyTerrain2D>() || go.transform.GetChild(i).GetComponent<TerrainPlatZippyless>())
                {
                    xOffest += go.transform.GetChild(i).GetComponent<Collider2D>().bounds.size.x;
                    break;
                }
            }

            go.transform.SetParent(this.transform);
        }

        /// <summary>
        /// Shifts a block back by the whole loop length and pulls xOffest back by its width, so the
        /// far end moves back too. Example: three blocks of width 30 give blocksSize 90; the block
        /// at 60 moves to -30, and xOffest goes from 90 to 60.
        /// </summary>
        private void RepositionInstanceAtFirst(GameObject go, ref float xOffest)
        {
            go.transform.position -= new Vector3(blocksSize, 0, 0);

            for (int i = 0; i < go.transform.childCount; i++)
            {
                if (go.transform.GetChild(i).GetComponent<ZippyTerrain2D>() || go.transform.GetChild(i).GetComponent<TerrainPlatZippyless>())
                {
                    xOffest -= go.transform.GetChild(i).GetComponent<Collider2D>().bounds.size.x;
                    break;
                }
            }

            go.transform.SetParent(this.transform);
        }

    }

    /// <summary>
    /// Inspector record for one map: the car and map id pair that selects it, plus its block
    /// layout.
    /// </summary>
    [System.Serializable]
    public class MapType
    {
        /// <summary>
        /// Kinds of slot in mapBlocks, each handled by one case of the layout loop in
        /// MapGenerator2.Start.
        /// </summary>
        public enum MapBlock
        {
            Road,
            Minigame,
            Event,
            Paintshop
        }

        public string name;
        public int carID;
        public int mapID;
        /// <summary>
        /// Slot order for normal maps, placed between a random start block and a random end block.
        /// </summary>
        public MapBlock[] mapBlocks;
        /// <summary>
        /// Event block paths: used up when randomEventOrder is set, read in order otherwise, and
        /// the whole layout for the looping map.
        /// </summary>
        public List<string> eventBlocksPath;
        public int[] eventBlocksPositions;
        [Tooltip("the minigame block will overwrite the current block by a minigame of the same mapIndex")]
        public int[] minigamePositions;

        public bool needsLiquidCam;
        public bool needsPNJWithCache = true;
        public bool dontRepeatBlocks = true;
        public bool randomEventOrder = true;
        public bool useGenericEventPositions = true; //Just in case we need to make some exception
        public bool useGenericMinigamesChoice = true; //Just in case we need to make some exception
    }

    /// <summary>
    /// One candidate minigame block: its prefab path, whether it needs premium, and a map position
    /// that Start may overwrite.
    /// </summary>
    [System.Serializable]
    public class MinigamePossibilities
    {
        public string blockPath;
        public bool isPremiumVersion;
        public int mapPosition = 1;

        public MinigamePossibilities(int mapPosition, string path, bool isPremiumVersion)
        {
            this.mapPosition = mapPosition;
            this.blockPath = path;
            this.isPremiumVersion = isPremiumVersion;
        }
    }
}
