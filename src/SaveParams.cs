/*
 * Holds session state that outlives scenes: the chosen car and map, saved positions, the random
 * state that PNJManager reuses, and which game modes are open. OnAwake fixes the frame rate, draws
 * a new seed and sets the modes from the premium flag in PlayerPrefs. RestartSaveParams clears the
 * selections and reseeds for a new session. GetCar finds the player car even when there is no
 * current instance, by searching the objects persisted through DontDestroyExtension.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SavedData
{
    public bool gameMode_bulldozer = false;
    public bool gameMode_pelleteuse = false;
    public bool gameMode_grue = false;
    public bool gameMode_foreuse = true;
}
public class SaveParams : Singleton<SaveParams>
{
    public int carID = 0, disguiseID = 0;
    public SavedData data;
    public string[] carNames;
    public string defaultCarName;
    public WheelJointCarMovement selectedCar;
    [HideInInspector] public RoadworksSettingsScriptableObject gameData;
    /// <summary>
    /// Captured by RestartRandomSeed and restored by PNJManager before each of its draws.
    /// </summary>
    public Random.State randomSeed;
    public string currentMinigamePath;
    public bool useCustomSeed = false;
    public int customSeed = 0;

    private FollowCamera followCamera;
    public FollowCamera FollowCamera
    {
        get
        {
            return followCamera;
        }
        set
        {
            followCamera = value;
        }
    }

    public int mapID = -1;
    public Vector3 carPos = Vector3.zero, cameraPos = Vector3.zero;

    public bool firstEnteredMinigame = false;

    public int lastCarID = -1;

    public int lastMapID = -1;

    //Gestion achat premium
    public static bool IsPremiumUser
    {
        get
        {
            // GetInt returns 0 for a missing key, so premium stays off until premium_user is
            // stored as 1.
            return PlayerPrefs.GetInt("premium_user") == 1 ? true : false;
        }
    }
    public static WheelJointCarMovement GetCar()
    {
        if (Instance == null || Instance.selectedCar == null)
        {
            // Fallback: the first persisted object that carries a SaveParams with a selected car
            // wins.
            List<GameObject> savedObjects = DontDestroyExtension.GetSavedObjects();
            for (int i = 0; i < savedObjects.Count; i++)
            {
                SaveParams sp = savedObjects[i].GetComponent<SaveParams>();
                if (sp != null && sp.selectedCar != null)
                {
                    return sp.selectedCar;
                }
            }

            return null;
        }
        return Instance.selectedCar;
    }

    public static bool PlayerIsCollider(Collider2D col)
    {
        if (col.gameObject.layer == LayerMask.NameToLayer("CarBody") || col.gameObject.layer.Equals(LayerMask.NameToLayer("PNJ")))
        {
            // A collider counts only if it is on the CarBody or PNJ layer and its root is the
            // player car's transform.
            WheelJointCarMovement car = GetCar();
            return car != null && col.transform.root.Equals(car.transform);
        }

        return false;
    }

    public static void RestartSaveParams()
    {
        if (Instance != null)
        {
            // A carID of -1 means no car is chosen; InstantiateCar needs a valid index into
            // carNames before it is called.
            Instance.carID = -1;
            Instance.mapID = -1;
            Instance.disguiseID = 0;
            Instance.carPos = Vector3.zero;
            Instance.cameraPos = Vector3.zero;
            Instance.RestartRandomSeed();
            Instance.firstEnteredMinigame = false;
        }
    }

    public static GameObject InstantiateCar()
    {
        return Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/Drivables/" + Instance.carNames[Instance.carID]));
    }

    public void SetApplicationForTypeOfUser()
    {
        if (IsPremiumUser == true)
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

    public void RestartRandomSeed()
    {
        if (useCustomSeed)
        {
            UnityEngine.Random.InitState(customSeed);
        }
        else
        {
            // Integer Range excludes 255, so the seed is between 0 and 254.
            UnityEngine.Random.InitState(UnityEngine.Random.Range(0, 255));
        }
        // The state is saved right after seeding, so restoring it later repeats the same sequence.
        randomSeed = Random.state;
    }

    #region singleton methods    
    protected override void OnAwake()
    {
        Application.targetFrameRate = 60;
        RestartRandomSeed();
        lastCarID = -1;
        lastMapID = -1;
        currentMinigamePath = string.Empty;
        gameData = Resources.Load<RoadworksSettingsScriptableObject>("RoadworksSettings");
        SetApplicationForTypeOfUser();
    }
    #endregion

    void SetCarAndCamPos()
    {
        FollowCamera camera = GameObject.FindObjectOfType<FollowCamera>();
        if (camera == null)
        {
            return;
        }
        selectedCar = camera.carScript;
        // Zero coordinates, as left by RestartSaveParams, mean there is nothing to restore.
        if ((camera != null) && (cameraPos.x != 0) && (carPos.y != 0))//on retablie la posiion de la caméra, puis celle de la voiture
        {
            camera.transform.position = cameraPos;
            camera.target.position = carPos;
        }
    }
}
