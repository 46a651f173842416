/*
 * Builds an endless scrolling road for a menu scene. Start lays out mapSize copies of one block
 * prefab end to end, builds their ground and sets the scene's car to drive on its own. Every
 * updateTime seconds, Update moves any block more than 300 units behind the car to the far end, so
 * the same few blocks keep reappearing ahead; the shared xOffset marks where the road currently
 * ends.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CR
{
    public class MenuMapGenerator : MonoBehaviour
    {
        public GameObject blockToSpawn;
        public int mapSize = 4;
        public bool loop = true;
        public float updateTime = 3f;
        public bool destroyInputMovement;

        private List<GameObject> listOfMaps = new List<GameObject>();
        /// <summary>
        /// Replaced in Start by an array with one entry per placed block.
        /// </summary>
        private float[] distances = new float[10];
        private float xOffset;
        /// <summary>
        /// Found in the scene at Start; it is not instantiated here.
        /// </summary>
        private GameObject car;
        private float timer;

        void Start()
        {
            distances = new float[mapSize];

            for (int i = 0; i < mapSize; i++)
            {
                GameObject block = Instantiate(blockToSpawn);
                PositionInstance(block, ref xOffset);
            }

            ZippyTerrain2D[] terrains = FindObjectsOfType<ZippyTerrain2D>();
            for (int i = 0; i < terrains.Length; ++i)
            {
                terrains[i].CreateGround();
            }

            if (car == null)
            {
                car = FindObjectOfType<WheelJointCarMovement>().gameObject;
            }
            // A failure while turning on automatic driving or removing MoveCarInput is caught and
            // only logged.
            try
            {
                car.GetComponent<WheelJointCarMovement>().SetAutomaticDrive(true, 0.6f);
                if (destroyInputMovement) Destroy(car.GetComponentInChildren<MoveCarInput>());
            }
            catch
            {
                Debug.LogWarning("No input movement to destroy for carl vehicle");
            }

            Camera.main.GetComponent<FollowCameraCR>().SetCameraMenu();
           
        }

        void Update()
        {
            if (!loop)
                return;
            timer += Time.deltaTime;


            if (timer > updateTime)
            {
                // Past x 25000, the road scene is reloaded through a coroutine.
                if (car.transform.position.x > 25000)
                {
                    StartCoroutine(Tools.Scenes.ReloadRoadSceneCR(true));
                }

                for (int i = 0; i < distances.Length; i++)
                {
                    distances[i] = listOfMaps[i].transform.position.x - car.transform.position.x;

                    // Example: with the car at 1000, a block at 650 gives -350, so it is moved to
                    // xOffset.
                    if (distances[i] < -300f)
                    {
                        RepositionInstance(listOfMaps[i], ref xOffset);
                    }          
                }
                timer = 0f;
            }

        }

        /// <summary>
        /// Places a block at xOffest, then advances xOffest by the collider width of its first
        /// terrain or GroundWithHole child, building ZippyTerrain2D ground on the way; the block is
        /// then parented here and listed.
        /// </summary>
        private void PositionInstance(GameObject block, ref float xOffest)
        {
            block.transform.position = this.transform.position + new Vector3(xOffest, 0f, 0f);

            for (int i = 0; i < block.transform.childCount; i++)
            {
                Transform child = block.transform.GetChild(i);
                if (child.GetComponent<ZippyTerrain2D>() || child.GetComponent<TerrainPlatZippyless>())
                {
                    xOffest += child.GetComponent<Collider2D>().bounds.size.x;
                    if (child.GetComponent<ZippyTerrain2D>())
                        child.GetComponent<ZippyTerrain2D>().CreateGround();
                    break;
                }
                else if (child.gameObject.name == "GroundWithHole")
                {
                    xOffest += child.GetComponent<Collider2D>().bounds.size.x;
                    break;
                }
            }
            block.transform.SetParent(this.transform);
            listOfMaps.Add(block);
        }

        /// <summary>
        /// Moves a recycled block to the far end and advances xOffest the same way, without
        /// rebuilding ground.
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
                else if (go.transform.GetChild(i).gameObject.name == "GroundWithHole")
                {
                    xOffest += go.transform.GetChild(i).GetComponent<Collider2D>().bounds.size.x;
                    break;
                }
            }
            go.transform.SetParent(this.transform);
        }
    }
}
