/*
 * Builds a level when the scene starts. It reads the car ID, map ID and random state from
 * SaveParams, picks the matching MapType (falling back to a default map or a random map for car 3)
 * and chooses a minigame block. It then instantiates start, middle and finish blocks from
 * Resources and lays them left to right along x through PositionInstance, which advances a shared
 * xOffset, so blocks must be positioned in spawn order. Finally it destroys any tagged player car,
 * creates a new one, registers it in SaveParams, moves it to the start position, hands it to the
 * follow camera and builds the ZippyTerrain2D ground.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapGenerator2 : MonoBehaviour {

    #region members
    /// <summary>
    /// Holds the finish block, which is the last block spawned and positioned in Start.
    /// </summary>
    [HideInInspector]
    public GameObject endBlock;
    [HeaderAttribute("References and IDs")]
    // references 
    public GameObject car;
    public Transform carStartPosition;
    public int selectedCarID;
    public int selectedMapID;

    // map building 
    public string[] startBlocksPath;
    /// <summary>
    /// This is a List so that picked road blocks can be removed when dontRepeatBlocks is set; each
    /// pick shrinks the pool.
    /// </summary>
    public List<string> roadBlocksPath;
    public string[] endBlocksPath;

    /// <summary>
    /// Slot indices that get event blocks when the selected map has useGenericEventPositions set.
    /// </summary>
    public int[] genericEventsPositions;
    public MinigamePossibilities[] genericMinigamePossibilities;
    /// <summary>
    /// Holds the last non-premium entry found for free users.
    /// </summary>
    MinigamePossibilities freeMinigame;

    [HeaderAttribute("Maps")]
    public MapType[] maps;
    public MapType defaultCarlMap;
    MapType selectedMap;
    public MapType SelectedMap {
        get { return selectedMap; }
    }

    // reposition
    float xOffset;
    private List<GameObject> listOfMaps = new List<GameObject>();
    
	[HeaderAttribute("Road Blocks")]
    public bool dontRepeatBlocks = true;

    /// <summary>
    /// Index of the next eventBlocksPath entry when events are placed in list order; it keeps
    /// counting across all event slots.
    /// </summary>
    int eventIndex;
    #endregion
    // Use this for initialization
    void Start() {

        #region init config
        SaveParams myCurrentSingleton;
        myCurrentSingleton = Singleton<SaveParams>.Instance == null ?
            GameObject.FindObjectOfType<SaveParams>() : Singleton<SaveParams>.Instance;

        // A carID of -1 selects defaultCarlMap below, so mapID is set to -1 to match.
        if (myCurrentSingleton.carID.Equals(-1)) {
            myCurrentSingleton.mapID = -1;
        }

        selectedCarID = myCurrentSingleton.carID;
        selectedMapID = myCurrentSingleton.mapID;

        // Restoring the saved random state makes every block, event and minigame pick below come
        // out the same for the same saved state.
        Random.state = myCurrentSingleton.randomSeed;

        // When the singleton was unset and the search found an object, that object is installed as
        // the singleton so the Singleton<SaveParams>.Instance calls below reach it.
        if (!myCurrentSingleton.Equals(Singleton<SaveParams>.Instance)) {
            Debug.LogWarning("Save params different than singleton. This should never happen. Trying to fix.");
            Singleton<SaveParams>.SetInstance(myCurrentSingleton);
        }

        FollowCamera myCamera = Camera.main.GetComponent<FollowCamera>();

        if (myCamera == null) {
            myCamera = GameObject.FindObjectOfType<FollowCamera>();
        }
        #endregion
        // reading selected map
        if (myCurrentSingleton.carID.Equals(-1)) {
            selectedMap = defaultCarlMap;
        } else {
            for (int i = 0; i < maps.Length; i++) {
                if (selectedCarID == maps[i].carID && selectedMapID == maps[i].mapID) {
                    selectedMap = maps[i];
                    break;
                }
            }
        }        

        // When no map matches, mapID gets a random value from 0 to 3 (the int overload excludes
        // 4), carID becomes 3, and the search runs again. If that also fails, the application
        // quits and nothing is built.
        if (selectedMap == null) {
            Debug.LogError("mapID or carID was not valid or empty, setting car automatically");
            Singleton<SaveParams>.Instance.mapID = Random.Range(0, 4);
            Singleton<SaveParams>.Instance.carID = 3;
            selectedCarID = Singleton<SaveParams>.Instance.carID;
            selectedMapID = Singleton<SaveParams>.Instance.mapID;
            for (int j = 0; j < maps.Length; j++) {
                if (selectedCarID == maps[j].carID && selectedMapID == maps[j].mapID) {
                    selectedMap = maps[j];
                    break;
                }
            }
            if (selectedMap == null) {
                Debug.LogError("Something really really bad happened. Quitting Application");
                Application.Quit();
                return;
            }
        }

        // Index into genericMinigamePossibilities, reused below to pick the matching
        // minigamePositions entry.
        int mapIndex = 0;


        // The loop has no break, so the last non-premium entry wins; with entries free, premium,
        // free, mapIndex ends at 2.
        if (!SaveParams.IsPremiumUser) {
            for (int i = 0; i < genericMinigamePossibilities.Length; i++) {
                if (!genericMinigamePossibilities[i].isPremiumVersion) {
                    freeMinigame = genericMinigamePossibilities[i];
                    mapIndex = i;
                }
            }
        }

        // Premium users start from null and choose below; free users get freeMinigame, which stays
        // null if every entry is premium.
        MinigamePossibilities minigameToSpawn = SaveParams.IsPremiumUser ? null : freeMinigame;
        if (SaveParams.IsPremiumUser) {
            Debug.Log("coming back from minigame: " + Singleton<SaveParams>.Instance.firstEnteredMinigame);
            // No stored minigame yet, so one is picked at random and its path is stored.
            if (string.IsNullOrEmpty(Singleton<SaveParams>.Instance.currentMinigamePath)) {
                mapIndex = Random.Range(0, genericMinigamePossibilities.Length);
                minigameToSpawn = genericMinigamePossibilities.Length > 0 ? genericMinigamePossibilities[mapIndex] : null;
                Singleton<SaveParams>.Instance.currentMinigamePath = minigameToSpawn != null ? minigameToSpawn.blockPath : null;
            } else {
                // On the first return, the stored path is looked up again; without a match
                // minigameToSpawn stays null and the pizza default applies.
                if (Singleton<SaveParams>.Instance.firstEnteredMinigame) {
                    for (int i = 0; i < genericMinigamePossibilities.Length; i++) {
                        if (genericMinigamePossibilities[i].blockPath.Equals(Singleton<SaveParams>.Instance.currentMinigamePath)) {
                            mapIndex = i;
                            minigameToSpawn = genericMinigamePossibilities[i];
                            break;
                        }
                    }
                } else {
                    // Otherwise the pick is random, but it steps to the next entry (wrapping to 0)
                    // when it equals the stored path. With three entries and a repeat at index 2,
                    // the choice becomes 0; a single entry wraps onto itself.
                    mapIndex = Random.Range(0, genericMinigamePossibilities.Length);
                    if (Singleton<SaveParams>.Instance.currentMinigamePath == genericMinigamePossibilities[mapIndex].blockPath) {
                        if (mapIndex == genericMinigamePossibilities.Length - 1) {
                            mapIndex = 0;
                        } else {
                            mapIndex = mapIndex + 1;
                        }
                        minigameToSpawn = genericMinigamePossibilities[mapIndex];
                    } else {
                        minigameToSpawn = genericMinigamePossibilities[mapIndex];
                    }
                }
            }

        }

        if (minigameToSpawn != null) {
            // With per-map placement, the slot comes from minigamePositions at the minigame's
            // index. Since minigameToSpawn refers to the array entry, this also changes
            // mapPosition on that entry.
            if (!selectedMap.useGenericMinigamesChoice) {
                if (selectedMap.minigamePositions.Length != genericMinigamePossibilities.Length) {
                    Debug.LogWarning("Be careful, minigames positions and minigames possibilities should have the same length");
                }
                if (mapIndex < selectedMap.minigamePositions.Length) {
                    minigameToSpawn.mapPosition = selectedMap.minigamePositions[mapIndex];
                }
            }
        } else {
            Debug.LogWarning("Something went wrong selecting a minigame. Assigning pizza by default");
            // Fallback minigame, placed at slot 1 and not premium-only.
            minigameToSpawn = new MinigamePossibilities(1, "Prefabs/LD/Minigames/Pizza", false);
        }

        // Stores the final choice, including the default, so the path checks above see it the next
        // time Start runs.
        Singleton<SaveParams>.Instance.currentMinigamePath = minigameToSpawn.blockPath;

        #region spawn map
        // update history
        Singleton<SaveParams>.Instance.lastMapID = Singleton<SaveParams>.Instance.mapID;
        Singleton<SaveParams>.Instance.lastCarID = Singleton<SaveParams>.Instance.carID;

        GameObject go;
        int randomChoice;

        // Start
        randomChoice = Random.Range(0, startBlocksPath.Length);
        // Instantiate throws when Resources.Load finds no prefab, and an empty path array gives an
        // out-of-range index. Either failure spawns the fixed finish block instead; the same
        // pattern guards every spawn below.
        try {
            go = Instantiate(Resources.Load<GameObject>("Prefabs/" + startBlocksPath[randomChoice]),
                    transform.position, Quaternion.identity) as GameObject;
        } catch {
            go = Instantiate(Resources.Load<GameObject>("Prefabs/LD/Road/LD_Fin_1"),
                    transform.position, Quaternion.identity) as GameObject;
        }

        // The start block goes at offset 0 and pushes xOffset forward by its width.
        PositionInstance(ref go, ref xOffset);

        int[] eventPositions = selectedMap.useGenericEventPositions ? genericEventsPositions : selectedMap.eventBlocksPositions;
        

        // A mismatch is only logged; generation continues.
        if (eventPositions.Length != selectedMap.eventBlocksPath.Count) {
            Debug.Log("block pieces != positions, please assign the same index to both");
        }

        eventIndex = 0;
        // Slot 0 holds the start block and slot mapSize - 1 the finish, so only the slots between
        // them are filled here; with mapSize 7 these are slots 1 to 5.
        for (int i = 1; i < selectedMap.mapSize - 1; i++) {

            go = null;

            bool eventCreated = false;

            // There is no break, so every entry equal to i spawns an event, and a duplicated
            // position puts two event blocks in a row.
            for (int j = 0; j < eventPositions.Length; j++) {
                if (eventPositions[j] == i) {
                    if (selectedMap.randomEventOrder) {
                        // Each picked event is removed, so no event repeats. Once the list is
                        // empty, Random.Range(0, 0) returns 0, the indexing throws, the platform
                        // fallback spawns and the guard below skips the removal.
                        randomChoice = Random.Range(0, selectedMap.eventBlocksPath.Count);
                        try {
                            go = Instantiate(Resources.Load<GameObject>("Prefabs/" + selectedMap.eventBlocksPath[randomChoice]),
                                    transform.position, Quaternion.identity) as GameObject;
                        } catch {
                            go = Instantiate(Resources.Load<GameObject>("Prefabs/LD/Road/LD_Sol_plat_1"),
                                    transform.position, Quaternion.identity) as GameObject;
                        }

                        if (randomChoice < selectedMap.eventBlocksPath.Count) {
                            selectedMap.eventBlocksPath.Remove(selectedMap.eventBlocksPath[randomChoice]);
                        }
                        PositionInstance(ref go, ref xOffset);
                        eventCreated = true;
                    } else {
                        // In-order mode uses entries 0, 1, 2 and so on across event slots; past
                        // the end of the list, the fallback platform spawns.
                        try {
                            go = Instantiate(Resources.Load<GameObject>("Prefabs/" + selectedMap.eventBlocksPath[eventIndex]),
                                    transform.position, Quaternion.identity) as GameObject;

                        } catch {
                            go = Instantiate(Resources.Load<GameObject>("Prefabs/LD/Road/LD_Sol_plat_1"),
                                    transform.position, Quaternion.identity) as GameObject;
                        }
                        eventIndex++;
                        PositionInstance(ref go, ref xOffset);
                        eventCreated = true;


                    }
                }
            }

            // Only slots without an event get a road block, optionally preceded by the minigame.
            if (!eventCreated) {
                if (minigameToSpawn != null) {
                    // The minigame block is added before the slot's road block instead of
                    // replacing it, so that slot yields two blocks and the level grows by one.
                    if (minigameToSpawn.mapPosition == i) {
                        try {
                            go = Instantiate(Resources.Load<GameObject>("Prefabs/" + minigameToSpawn.blockPath),
                                        transform.position, Quaternion.identity) as GameObject;
                        } catch {
                            go = Instantiate(Resources.Load<GameObject>("Prefabs/LD/Road/LD_Sol_plat_1"),
                                    transform.position, Quaternion.identity) as GameObject;
                        }
                        PositionInstance(ref go, ref xOffset);
                    }
                }

                randomChoice = Random.Range(0, roadBlocksPath.Count);
                try {
                    go = Instantiate(Resources.Load<GameObject>("Prefabs/" + roadBlocksPath[randomChoice]),
                        transform.position, Quaternion.identity) as GameObject;
                } catch {
                    go = Instantiate(Resources.Load<GameObject>("Prefabs/LD/Road/LD_Sol_plat_1"),
                        transform.position, Quaternion.identity) as GameObject;
                }
                // This reads the component's own dontRepeatBlocks, not the MapType flag; once the
                // pool is empty, the platform fallback spawns every time.
                if (dontRepeatBlocks && randomChoice < roadBlocksPath.Count) {
                    roadBlocksPath.Remove(roadBlocksPath[randomChoice]);
                }
                PositionInstance(ref go, ref xOffset);
            }
        }

        // Finish
        randomChoice = Random.Range(0, endBlocksPath.Length);
        try {
            go = Instantiate(Resources.Load<GameObject>("Prefabs/" + endBlocksPath[randomChoice]),
            transform.position, Quaternion.identity) as GameObject;
        } catch {
            go = Instantiate(Resources.Load<GameObject>("Prefabs/LD/Road/LD_Fin_1"),
            transform.position, Quaternion.identity) as GameObject;
        }
        PositionInstance(ref go, ref xOffset);

        endBlock = go;
        #endregion

        #region spawn car
        // destroy other car or follow send car  
        GameObject[] existingCars = GameObject.FindGameObjectsWithTag("Player Car");
        // Every object tagged Player Car is destroyed before the new car is created.
        foreach (var c in existingCars) {
            Destroy(c);
        }
        // Car ID -1 loads the default car prefab by name from Prefabs/Drivables; any other ID goes
        // through SaveParams.InstantiateCar.
        GameObject car = myCurrentSingleton.carID == -1 ? 
            Instantiate(Resources.Load<GameObject>("Prefabs/Drivables/" + myCurrentSingleton.defaultCarName)) : SaveParams.InstantiateCar();

        // If no car was produced, any WheelJointCarMovement found in the scene is used.
        if (car == null) {
            car = FindObjectOfType<WheelJointCarMovement>().gameObject;
        }

        // With no singleton yet, the car is set on the found SaveParams, and the same assignment
        // is queued on AfterInitCallback for the singleton.
        if (Singleton<SaveParams>.Instance == null) {
            myCurrentSingleton.selectedCar = car.GetComponent<WheelJointCarMovement>();
            Singleton<SaveParams>.AfterInitCallback += () => {
                Singleton<SaveParams>.Instance.selectedCar = car.GetComponent<WheelJointCarMovement>();
            };
        } else {
            Singleton<SaveParams>.Instance.selectedCar = car.GetComponent<WheelJointCarMovement>();
        }
        #endregion
        car.transform.position = carStartPosition.position;
        myCamera.SetCar(car.transform);
        this.car = car;
        // Ground is built only after every block is placed and parented, so each terrain is
        // created at its final position.
        ZippyTerrain2D[] z2Ds = FindObjectsOfType<ZippyTerrain2D>();
        for (int i = 0; i < z2Ds.Length; i++) {
            z2Ds[i].CreateGround();
        }
    }

    /// <summary>
    /// Places the block at this transform plus xOffest, then adds the collider width of its first
    /// child that has a ZippyTerrain2D or is named GroundWithHole; a block 20 wide placed at offset
    /// 40 moves the offset to 60. A block with neither child leaves the offset unchanged, so the
    /// next block starts at the same x.
    /// </summary>
    void PositionInstance(ref GameObject go, ref float xOffest) {
        go.transform.position = transform.position + new Vector3(xOffest, 0, 0);

        foreach (Transform child in go.transform) {
            if (child.GetComponent<ZippyTerrain2D>()) {
                xOffest += child.GetComponent<Collider2D>().bounds.size.x;
                break;
            } else if (child.gameObject.name == "GroundWithHole") {
                xOffest += child.GetComponent<Collider2D>().bounds.size.x;
                break;
            }
        }
        go.transform.SetParent(transform);
        listOfMaps.Add(go);
    }
}

/// <summary>
/// Inspector-set level for one carID and mapID pair: its event blocks and their slots, its length,
/// and whether the generic event positions and minigame choice apply.
/// </summary>
[System.Serializable]
public class MapType {
    public string name;
    public int carID;
    public int mapID;
    public List<string> eventBlocksPath;
    /// <summary>
    /// Total slot count, including the start and finish blocks.
    /// </summary>
    public int mapSize = 7;
    /// <summary>
    /// Event slot indices used when useGenericEventPositions is false.
    /// </summary>
    public int[] eventBlocksPositions;
    [Tooltip("the minigame block will overwrite the current block by a minigame of the same mapIndex")]
    public int[] minigamePositions;
    public bool needsPNJWithCache = true;
    public bool needsLiquidCam;
    public bool needsLiquidCamForeground;
    public bool dontRepeatBlocks = true;
    public bool randomEventOrder = true;
    public bool useGenericEventPositions = true;

    public bool useGenericMinigamesChoice = true;
}

/// <summary>
/// One minigame option: a block path under Prefabs/, whether only premium users get it, and the
/// middle slot it is inserted at.
/// </summary>
[System.Serializable]
public class MinigamePossibilities {
    public string blockPath;
    public bool isPremiumVersion;
    /// <summary>
    /// The default 1 is the first slot after the start block.
    /// </summary>
    public int mapPosition = 1;
    

    public MinigamePossibilities(int mapPosition, string path, bool isPremiumVersion) {
        this.mapPosition = mapPosition;
        this.blockPath = path;
        this.isPremiumVersion = isPremiumVersion;
    }
}
