/*
 * Runs an endless menu road. Start spawns mapSize copies of blockToSpawn edge to edge, builds the
 * ZippyTerrain2D ground and puts the scene's car on automatic drive. Then, every updateTime
 * seconds, Update moves any block more than 300 units behind the car to the end of the row, and
 * once the car passes x 25000 it loads the title screen through CCScenesManager.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class MenuMapGenerator : MonoBehaviour {
    #region public members

    public GameObject blockToSpawn;
    public bool destroyInputMovement;
    public int mapSize = 4;

    public bool loop = true;
    public float updateTime = 3;

    #endregion

    #region private members

    float xOffset;
    private List<GameObject> listOfMaps = new List<GameObject>();
    GameObject car;
    /// <summary>
    /// Replaced in Start by an array of mapSize entries; entry i tracks listOfMaps[i].
    /// </summary>
    private float[] distances = new float[10];
    private float timer;
    #endregion

    void Start() {
        // initiaize distances
        distances = new float[mapSize];



        #region spawn 
        GameObject go;

        for (int i = 0; i < mapSize; i++) {
            go = Instantiate(blockToSpawn);
            PositionInstance(go, ref xOffset);

        }
        #endregion

        ZippyTerrain2D[] z2Ds = FindObjectsOfType<ZippyTerrain2D>();
        for (int i = 0; i < z2Ds.Length; i++) {
            z2Ds[i].CreateGround();
        }

        #region spawn car
        if (car == null) {
            car = FindObjectOfType<WheelJointCarMovement>().gameObject;
        }
        try {
            // Sets automatic drive at 0.6; a missing component throws, and the catch only logs a
            // warning.
            car.GetComponent<WheelJointCarMovement>().SetAutomaticDrive(true, 0.6f);
            if (destroyInputMovement) {
                Destroy(car.GetComponentInChildren<MoveCarInput>());
            }
        } catch {
            Debug.LogWarning("No input movement to destroy for carl vehicle");
        }
        #endregion
        Camera.main.GetComponent<FollowCamera>().SetCameraMenu();
    }

    void Update() {
        if (!loop) {
            return;
        }
        timer += Time.deltaTime;
        if (timer > updateTime) {
            if (car.transform.position.x > 25000) {
                Singleton<CCScenesManager>.Instance.FadeAndLoadScene(CCScenesManager.SceneName_TitleScreen);
            }
            // Checks the first mapSize blocks, which are all the blocks Start spawned.
            for (int i = 0; i < distances.Length; i++) {
                distances[i] = listOfMaps[i].transform.position.x - car.transform.position.x;
                if (distances[i] < -300) {
                    RepositionInstance(listOfMaps[i], ref xOffset);
                }
            }
            timer = 0;
        }
    }

    void PositionInstance(GameObject block, ref float xOffest) {
        block.transform.position = transform.position + new Vector3(xOffest, 0, 0);

        foreach (Transform child in block.transform) {
            if (child.GetComponent<ZippyTerrain2D>()) {
                xOffest += child.GetComponent<Collider2D>().bounds.size.x;
                break;
            } else if (child.gameObject.name == "GroundWithHole") {
                xOffest += child.GetComponent<Collider2D>().bounds.size.x;
                break;
            }
        }
        block.transform.SetParent(transform);
        listOfMaps.Add(block);
    }

    /// <summary>
    /// Same placement as PositionInstance, but the block is not added to listOfMaps again. xOffset
    /// keeps growing, so a recycled block goes after the farthest one: with four blocks 50 wide,
    /// xOffset is 200, and block 0 at x 0, left behind by a car at 310, moves to 200 and the offset
    /// becomes 250.
    /// </summary>
    void RepositionInstance(GameObject go, ref float xOffest) {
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

    }
}
