/*
 * Holds the roadworks session state on one singleton: the chosen vehicle index, map and character
 * indices, saved car and camera positions, and which vehicle modes are enabled. InstantiateCar
 * turns carID into a prefab path, spawns it and registers the spawned car through SetPlayerCar,
 * which GetCar and PlayerIsCollider then read. OnAwake zeroes positions, loads the settings asset
 * and derives the mode flags from the premium preference. RestartSaveParams clears the selection
 * fields between sessions.
 */
using UnityEngine;
using ELLEDEX;

namespace CR.Managers
{
    /// <summary>
    /// Per-vehicle mode flags; the foreuse default of true is overwritten in OnAwake once
    /// SetApplicationForTypeOfUser assigns all four.
    /// </summary>
    [System.Serializable] public class SavedData
    {
        public bool gameMode_bulldozer;
        public bool gameMode_pelleteuse;
        public bool gameMode_grue;
        public bool gameMode_foreuse = true;
    }

    public class DataRoadworks : Singleton<DataRoadworks>
    {
        #region VARIABLES
        /// <summary>
        /// carID indexes carNames, and -1 makes InstantiateCar load the default minigame prefab
        /// instead.
        /// </summary>
        public int carID, disguiseID, disguiseIDtmp;
        public bool isMinigameMap;
        public SavedData data;
        public string defaultCarName;
        public WheelJointCarMovement selectedCar;

        public Random.State randomSeed;
        public string currentMinigamePath = string.Empty;
        public bool useCustomSeed = false;
        public int customSeed = 0;
        FollowCameraCR followCamera;
        public bool firstEnteredMinigame;

        #region ROADWORKS
        [HideInInspector] public RoadworksSettingsScriptableObject gameData;
        #endregion

        #region WOW
        public int mapID = -1;
        public int pnjIndex = -1;
        /// <summary>
        /// Order maps carID to prefab name, so carID 1 loads "Prefabs/Drivables/Bulldozer" and
        /// carID 0 loads "Prefabs/Drivables/Forreuse".
        /// </summary>
        public string[] carNames = new string[]
        {
            "Forreuse",
            "Bulldozer", 
            "Pelleteuse", 
            "Grue",
        };
        public Vector3 carPos = Vector3.zero;
        public Vector3 cameraPos = Vector3.zero;
        public int lastCarID = -1;
        public int lastMapID = -1;
        #endregion
        #endregion
        #region PROPERTIES
        public FollowCameraCR FollowCamera
        {
            get => followCamera;
            set => followCamera = value;
        }

        /// <summary>
        /// A stored "premium_user" of 1 or more means premium; a missing key reads as 0, so
        /// non-premium. The pref is read twice, once for the log.
        /// </summary>
        public static bool IsPremiumUser
        {
            get
            {
                Debug.Log("Is Premium User? " + (PlayerPrefs.GetInt("premium_user", 0) >= 1).ToString());
                return PlayerPrefs.GetInt("premium_user", 0) >= 1;
            }
        }
        #endregion
        #region METHODS

        /// <summary>
        /// Uses the instance's car when set; otherwise searches for any DataRoadworks with a car,
        /// then for the first WheelJointCarMovement flagged isPlayer, and returns null if neither
        /// is found.
        /// </summary>
        public static WheelJointCarMovement GetCar()
        {
            if (Instance == null || Instance.selectedCar == null)
            {
                DataRoadworks data = FindObjectOfType<DataRoadworks>();
                if (data != null && data.selectedCar != null)
                {
                    return data.selectedCar;
                }
                WheelJointCarMovement[] cars = FindObjectsOfType<WheelJointCarMovement>();
                for (int i = 0; i < cars.Length; i++)
                {
                    if (cars[i].isPlayer)
                    {
                        return cars[i];
                    }
                }
                return null;
            }
            return Instance.selectedCar;
        }
        public static bool PlayerIsCollider(Collider2D col)
        {
            // Only layers 9 and 18 count, and the collider's root transform must be the car's own
            // transform, so the car object must sit at the hierarchy root.
            return (col.gameObject.layer == 9 || col.gameObject.layer.Equals(18)) && GetCar() != null && col.transform.root.Equals(GetCar().transform);
        }

        /// <summary>
        /// disguiseID resets to 0 rather than -1, while lastCarID, lastMapID and disguiseIDtmp keep
        /// their values.
        /// </summary>
        public static void RestartSaveParams()
        {
            if (SoundManager.Instance != null)
            {
                SoundManager.Instance.UnloadAllSounds();
            }
            if (Instance != null)
            {
                Instance.carID = -1;
                Instance.mapID = -1;
                Instance.pnjIndex = -1;
                Instance.disguiseID = 0;
                Instance.carPos = CR.MM.Constants.Vectors.Zero;
                Instance.cameraPos = CR.MM.Constants.Vectors.Zero;
                Instance.firstEnteredMinigame = false;
            }
        }

        public static GameObject InstantiateCar()
        {
            // carID must be -1 or 0 to 3; a larger value indexes past carNames and throws.
            GameObject car = Instance == null || Instance.carID == -1 ? 
                Instantiate<GameObject>(ResourcesManager.Load<GameObject>("Prefabs/Drivables/Carl_Minigames",
                AssetBundleInfo.TYPE.PREFABS))
              : Instantiate<GameObject>(ResourcesManager.Load<GameObject>("Prefabs/Drivables/"
                + Instance.carNames[Instance.carID], AssetBundleInfo.TYPE.PREFABS));

            if (Instance != null)
            {
                Instance.SetPlayerCar(car.GetComponent<WheelJointCarMovement>());
            }
            else
            {
                // With no instance yet, registration is deferred to a handler that assigns the
                // same spawned car when OnInitializedSingleton is raised.
                OnInitializedSingleton += () =>
                {
                    Instance.SetPlayerCar(car.GetComponent<WheelJointCarMovement>());
                };
            }
            return car;
        }

        public void SetPlayerCar(WheelJointCarMovement playerCar)
        {
            selectedCar = playerCar;
        }

        /// <summary>
        /// Call this when you want to reset cam and player position values.
        /// </summary>
        public void ResetCamAndPlayerPos()
        {
            cameraPos = CR.MM.Constants.Vectors.Zero;
            carPos = CR.MM.Constants.Vectors.Zero;
        }

        public void SetApplicationForTypeOfUser()
        {
            // data must be non-null; non-premium users keep only the grue mode enabled.
            if (IsPremiumUser)
            {
                data.gameMode_grue = true;
                data.gameMode_foreuse = true;
                data.gameMode_bulldozer = true;
                data.gameMode_pelleteuse = true;
            }
            else
            {
                data.gameMode_grue = true;
                data.gameMode_foreuse = false;
                data.gameMode_bulldozer = false;
                data.gameMode_pelleteuse = false;
            }
        }
        #endregion
        #region DELEGATES

        protected override void OnAwake()
        {
            carPos = CR.MM.Constants.Vectors.Zero;
            cameraPos = CR.MM.Constants.Vectors.Zero;

            NotImplementedLogs.Log("Check how to load this! 'RoadworksSettings'");
            // Loaded from a Resources root asset named "RoadworksSettings"; gameData stays null if
            // no such asset exists.
            gameData = Resources.Load<RoadworksSettingsScriptableObject>("RoadworksSettings");

            Application.targetFrameRate = 60;
            lastCarID = -1;
            lastMapID = -1;
            pnjIndex = -1;
            currentMinigamePath = string.Empty;
            // Runs last, so the mode flags reflect the premium preference read at startup.
            SetApplicationForTypeOfUser();
        }
        #endregion
    }
}
