/*
 * Moves the camera each physics step in one of three modes: following the player car, framing the
 * car's current event, or framing the end-of-level controller. While following, the orthographic
 * size eases between zoom and zoom + zoomAmplitude with car speed, and the position eases toward a
 * point offset from the car by a smoothed horizontal lead. That point is held within a height
 * above the ground and no further left than camMinPos. SetCar must assign target and carScript
 * first, because FixedUpdate does nothing without a target. Scene reload and load helpers, a tool
 * toggle and the liquid cameras' switches and tint sit alongside.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FollowCamera : MonoBehaviour
{

    public LayerMask CameraRaycastGroundLayer;

    public Transform target;
    public WheelJointCarMovement carScript;
    public Camera mainCam;
    public GameObject liquidCam;
    public GameObject liquidCamForeground;
    public GameObject camMinPos;

    public float followTime;

    public Vector3 fixedScreenOffset;

    public float inputFollowTime = 0.7f;
    public float carScreenPosAmplitude = 0.75f;

    /// <summary>
    /// Smoothed horizontal lead, as a fraction of screen width, subtracted from
    /// fixedScreenOffset.x; zeroed whenever an event or the ending takes over, so following
    /// restarts with no lead.
    /// </summary>
    float calculatedAmplitude;

    public bool useCustomCamAmplitude;
    public float customCamSize = 20f;

    float zoom;
    public float zoomTime;
    public float zoomAmplitude;
    float startzoom;

    Vector3 xVelocity;
    Vector3 yVelocity;
    float tVelocity;
    float zVelocity;


    public bool isInEnding;
    [SerializeField]
    private EndGameAnimationController endingController;
    public float mainMenuStartZoomBigRatio = 16f;
    public float mainMenuStartZoomSmallRatio = 12f;

    // Use this for initialization
    void Start()
    {
        mainCam = Camera.main;
        // Sizes are rescaled by 4:3 over the current aspect ratio; on a 16:9 screen (about 1.778)
        // a value of 12 becomes 12 × 1.3333 / 1.778 ≈ 9.
        zoom = zoom * 1.3333f / EvraLio.Functions.CCScreenInfo.GetAspectRatio();
        zoomAmplitude = zoomAmplitude * 1.3333f / EvraLio.Functions.CCScreenInfo.GetAspectRatio();
        mainCam.orthographicSize = zoom;
        
        if (camMinPos == null)
        {
            camMinPos = GameObject.Find("CamMinPos");
        }

        if (FindObjectOfType<MapGenerator2>() != null)
        {
            endingController = FindObjectOfType<MapGenerator2>().endBlock.GetComponentInChildren<EndGameAnimationController>();
        }
    }

    void FixedUpdate()
    {
        if (!target)
            return;

        // Follow mode runs when the car is not in the ending and either has no event or its event
        // is disabled; an enabled event gets the second branch and isInEnding the third.
        if ((!carScript.currentEvent && !isInEnding) || (carScript.currentEvent && !carScript.currentEvent.eventEnabled && !isInEnding))
        {
            if (!useCustomCamAmplitude)
            {
                var speed = Mathf.Abs(carScript.dirSpeed);
                // InverseLerp clamps to 0..1; with maxFwdSpeed 20 and dirSpeed -10, t = 0.5 and
                // the size eases toward zoom + zoomAmplitude / 2.
                var t = Mathf.InverseLerp(0f, Mathf.Abs(carScript.maxFwdSpeed), Mathf.Abs(speed));

                mainCam.orthographicSize = Mathf.SmoothDamp(mainCam.orthographicSize, Mathf.Lerp(zoom, zoom + zoomAmplitude, t), ref zVelocity, zoomTime);
            }
            else
            {
                mainCam.orthographicSize = Mathf.SmoothDamp(mainCam.orthographicSize, customCamSize, ref zVelocity, zoomTime);
            }

            float animationInput = inputFollowTime;
            // The lead follows the move direction; digging shrinks it to 80 percent and slowing to
            // 30 percent, and both ease it in over 0.5 seconds instead of inputFollowTime.
            float targetScreenPositionAmplitude = carScript.moveDir * carScreenPosAmplitude;
            if (carScript.isDigging)
            {
                targetScreenPositionAmplitude *= 0.8f;
                animationInput = 0.5f;
            }

            else if (carScript.isSlowed)
            {
                targetScreenPositionAmplitude *= 0.3f;
                animationInput = 0.5f;
            }

            calculatedAmplitude = Mathf.SmoothDamp(calculatedAmplitude, targetScreenPositionAmplitude, ref tVelocity, animationInput);
            float newScreenPosition = fixedScreenOffset.x;


            float carScreenPosition = newScreenPosition - calculatedAmplitude;
            Vector3 carWorldpos = Vector3.zero;
            // carWorldpos is the world point currently at the screen fraction given by the
            // lead-adjusted x and fixedScreenOffset.y; the target below is that point reflected
            // through the car.
            carWorldpos = Camera.main.ScreenToWorldPoint(new Vector3(mainCam.pixelWidth * carScreenPosition, mainCam.pixelHeight * fixedScreenOffset.y, 0f));

            Vector3 vectorAfterCar = carScript.transform.position + (carScript.transform.position - carWorldpos);

            float heightDif = carScript.isDigging ? 30f : 15f;

            RaycastHit2D hit = Physics2D.Raycast(target.position, -Vector2.up, 100, CameraRaycastGroundLayer);
            if (hit.collider != null)
            {
                // A ground hit within 100 units below the target caps the camera height at 15
                // units above the ground, 30 while digging; with no hit the height is not capped.
                vectorAfterCar = new Vector3(vectorAfterCar.x, Mathf.Clamp(vectorAfterCar.y, hit.point.y - 1000000, hit.point.y + heightDif), vectorAfterCar.z);
            }

            
            float finalFollowTime = followTime;
            if (carScript.isLifted)
                finalFollowTime *= 3;

            // A lifted car triples the follow time, so the camera trails it more slowly.
            Vector3 outpos = Vector3.SmoothDamp(transform.position, vectorAfterCar, ref yVelocity, finalFollowTime);
            outpos = new Vector3(outpos.x, outpos.y, transform.position.z);

            if (camMinPos != null)
            {
                outpos.x = Mathf.Max(outpos.x, camMinPos.transform.position.x);
            }

            transform.position = outpos;
        }
        else if (!isInEnding)
        {
            // zVelocity and yVelocity are shared by all three modes, so switching modes carries on
            // the current easing speed.
            mainCam.orthographicSize = Mathf.SmoothDamp(mainCam.orthographicSize, carScript.currentEvent.screenZoom, ref zVelocity, 0.65f);
            Vector3 outpos = Vector3.SmoothDamp(transform.position, carScript.currentEvent.screenPosTransform.position, ref yVelocity, 0.5f);
            outpos = new Vector3(outpos.x, outpos.y, transform.position.z);
            transform.position = outpos;

            calculatedAmplitude = 0;
        }
        else
        {
            mainCam.orthographicSize = Mathf.SmoothDamp(mainCam.orthographicSize, endingController.screenZoom, ref zVelocity, 0.65f);
            Vector3 outpos = Vector3.SmoothDamp(transform.position, endingController.screenPosTransform.position, ref yVelocity, 0.5f);
            outpos = new Vector3(outpos.x, outpos.y, transform.position.z);
            transform.position = outpos;

            calculatedAmplitude = 0;
        }

    }

    public void SetCar(Transform trg)
    {
        target = trg;
        carScript = target.GetComponent<WheelJointCarMovement>();
        carScript.SetIsPlayer(true);

        // Only a call made while zoom is zero records startzoom from the camera and snaps the
        // camera onto the target; every call then sets zoom to startzoom.
        if (zoom == 0)
        {
            startzoom = Camera.main.orthographicSize;
            transform.position = new Vector3(target.position.x, target.position.y, transform.position.z);
        }

        zoom = startzoom;
    }

    public void SetCameraMenu()
    {
        // A 16:9 screen (about 1.78) takes mainMenuStartZoomBigRatio; a 4:3 screen (about 1.33)
        // takes mainMenuStartZoomSmallRatio.
        if (EvraLio.Functions.CCScreenInfo.GetAspectRatio() > 1.55)
        {
            zoom = mainMenuStartZoomBigRatio;
        }
        else
        {
            zoom = mainMenuStartZoomSmallRatio;
        }
    }

    public void ChangeCar()
    {
        Singleton<SaveParams>.Instance.carID++;

        // carID cycles 0, 1, 2, 3 and back to 0 before the level is reloaded.
        if (Singleton<SaveParams>.Instance.carID > 3)
        {
            Singleton<SaveParams>.Instance.carID = 0;
        }
        RestartLevel();
    }

    public void RestartLevel()
    {
        if (Singleton<CCScenesManager>.Instance != null)
        {

            Singleton<CCScenesManager>.Instance.ReloadRoadScene();
        }
        else
        {
            SceneManager.LoadScene("Test");
        }
    }

    public void LoadLevel(string levelName, bool autoCarPos = true)
    {
        if (Singleton<CCScenesManager>.Instance != null)
        {
            //save car position as scene is reloaded
            if (Singleton<SaveParams>.Instance != null && autoCarPos)
            {
                Singleton<SaveParams>.Instance.carPos = carScript.transform.position;
                Singleton<SaveParams>.Instance.carPos.y += 1f;
                Singleton<SaveParams>.Instance.cameraPos = transform.position;
            }
            DebugManager.Log("Reloading RoadScene via CCScenesManager");
            Singleton<CCScenesManager>.Instance.FadeAndLoadScene(levelName);
        }
        else
        {
            SceneManager.LoadScene(levelName);
        }
    }

    //connected through string via gui
    public void ToolMode()
    {
        if (carScript.currentEvent == null)
        {
            return;
        }

        if (!carScript.isUsingTool) //start
        {
            carScript.currentEvent.ToolStart();
        }
        else
        {
            carScript.currentEvent.ToolInitiateStop();
        }
    }

    public void SetGroundCams(bool mainLiquidCam, bool secondLiquidCam)
    {
        liquidCam.SetActive(mainLiquidCam);
        liquidCamForeground.SetActive(secondLiquidCam);
    }

    public void SetGroundColor(Color color)
    {
        if (liquidCam.activeInHierarchy)
        {
            // Only active liquid cameras are tinted; Renderer.material works on that renderer's
            // own material instance.
            liquidCam.GetComponentInChildren<MeshRenderer>().material.SetColor("_Color", color);
        }
        if (liquidCamForeground.activeInHierarchy)
        {
            liquidCamForeground.GetComponentInChildren<MeshRenderer>().material.SetColor("_Color", color);
        }
    }

    
}
