/*
 * Runs the paint shop scene. On Awake it logs the minigame start, places the saved car at
 * carPosition with its own movement and interaction turned off, collects every CarPainter and
 * loads their sounds and the bucket sounds. Painters write the chosen disguiseID here and call
 * PlaceBrush and AllowPainters. EndScene saves that ID back to SaveParams, sets the car driving
 * and raises endScene. After that, Update loads the road scene once the car has left the right
 * side of the screen.
 */
using EvraLio.Functions;

using UnityEngine;

public class PaintshopController : MonoBehaviour
{
    #region Editor Vars
    [Header("Main Params")]
    public int disguiseID;

    public Transform brush;
    public Transform carPosition;
    public Transform specialToolPos;
    public bool allowSelection;

    [Header("Sounds")]
    public string[] bucketSounds;

    [Header("Read Only")]
    public CarPainter selectedPainter;
    #endregion

    #region Private Vars
    private WheelJointCarMovement carScript;
    private bool endScene;

    private float timer;

    private CarPainter[] painters;

    private Vector3 brushStartScale;
    #endregion

    #region Public Vars
    [HideInInspector]
    public SMSound selectedSound;

    public float carSpeed = 0.75f;
    #endregion

    #region Methods
    void Awake()
    {
        FirebaseManager.StartMinigameLevel("minigame_paintshop");

        if (Singleton<SaveParams>.Instance != null)
        {
            InstantiateCar();
        }
        else
        {
            Debug.LogError("No SaveParams found");
        }

        // Painters must be found before LoadSounds, which walks this array; OnDestroy unloads the
        // same set.
        painters = FindObjectsOfType<CarPainter>();

        brushStartScale = brush.transform.localScale;

        LoadSounds();
    }

    public void Update()
    {
        timer += Time.deltaTime;
        // The timer is capped at 1 and never reset here, so allowSelection turns true 0.6 s after
        // load and stays true.
        timer = Mathf.Min(timer, 1.0f);

        allowSelection = timer >= 0.6f;

        if (!endScene)
        {
            return;
        }

        bool endMovement = false;
        // The car counts as gone once its x passes the screen's right edge plus its collider's
        // half width plus 0.1; maxX 5 and half width 1.5 give 6.6. carScript is set only when
        // SaveParams existed at Awake.
        var targetPosX = CCScreenInfo.maxX + carScript.GetComponentInChildren<PolygonCollider2D>().bounds.extents.x + 0.1f;

        if (carScript.transform.position.x > targetPosX)
        {
            endMovement = true;
        }

        if (endMovement)
        {
            CCScenesManager.LoadRoadScene();
        }
    }

    void OnDestroy()
    {
        UnloadSounds();
    }

    public void PlaceBrush(CarPainter painter)
    {
        if (painter.brushPosition)
        {
            brush.position = painter.brushPosition.position;

            brush.rotation = painter.brushPosition.rotation;

            brush.parent = painter.brushPosition;
        }

        // Assigning parent keeps the brush's world scale, which changes its localScale under a
        // scaled parent; this line restores the scale recorded in Awake. Without a brushPosition,
        // only the scale is reset.
        brush.transform.localScale = brushStartScale;
    }

    public void AllowPainters(bool allow)
    {
        for (int i = 0; i < painters.Length; i++)
        {
            painters[i].IsInteractable = allow;
        }
    }

    void InstantiateCar()
    {
        GameObject selectedCar = SaveParams.InstantiateCar();
        carScript = selectedCar.GetComponent<WheelJointCarMovement>();
        carScript.allowLifting = false;
        carScript.IsInteractable = false;

        MoveCarInput input = selectedCar.GetComponentInChildren<MoveCarInput>();
        input.allowCarMovement = false;

        selectedCar.transform.position = carPosition.position;
        selectedCar.transform.SetParent(carPosition);
        selectedCar.transform.localScale = carPosition.localScale;

        // Starting from the saved disguise lets EndScene save it unchanged if no painter is
        // touched.
        disguiseID = Singleton<SaveParams>.Instance.disguiseID;

        //SPECIAL TOOL ID
        if (carScript.carID == 2 && specialToolPos != null)
        {
            CCTween.Launch(
                LeanTween.move(
                    carScript.toolTransform.gameObject,
                    specialToolPos.position,
                    1.2f)
                .setEaseInOutSine()
                .setDelay(0.8f), null);
        }

        //SPECIAL TOOL ID
        if (carScript.carID == 3 && carScript.additionalToolTransform != null)
        {
            CCTween.Launch(
                LeanTween.moveLocalX(carScript.additionalToolTransform.gameObject, 9.20f, 0.8f)
                .setDelay(1)
                .setEaseInSine(), null);
        }
    }

    public void EndScene(bool isFinished)
    {
        if (selectedPainter != null)
        {
            FirebaseManager.LogSelectedObject("paintshop", selectedPainter.firebaseName);
        }

        // isFinished picks the COMPLETE or EXIT callback for the end log.
        LogEventCallback callback = isFinished ? LogEventCallback.COMPLETE : LogEventCallback.EXIT;
        FirebaseManager.EndMinigameLevel(callback);

        //Save the disguise type
        Singleton<SaveParams>.Instance.disguiseID = disguiseID;

        carScript.SetAutomaticDrive(true, carSpeed);

        endScene = true;
    }

    public void LoadSounds()
    {
        SoundManager.LoadSounds(bucketSounds);

        for (int i = 0; i < painters.Length; i++)
        {
            SoundManager.LoadSound(painters[i].selectedSound);
        }
    }

    public void UnloadSounds()
    {
        SoundManager.UnloadSounds(bucketSounds);

        for (int i = 0; i < painters.Length; i++)
        {
            SoundManager.UnloadSound(painters[i].selectedSound);
        }
    }
    #endregion
}
