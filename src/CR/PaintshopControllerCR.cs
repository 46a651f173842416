/*
 * Runs the paint shop minigame. Start logs the level start and spawns the saved car at carPosition
 * with driving, lifting and touch disabled. It then reads the saved disguise ID and collects every
 * CarPainter in the scene. Painters call PlaceBrush and AllowPainters while the player picks a
 * colour. EndScene logs the pick and result, writes disguiseID back to DataRoadworks and sets the
 * car driving, after which Update waits for the car to leave the screen on the right and loads the
 * road scene once.
 */
using UnityEngine;
using ELLEDEX;
using MM.Constants;
using ELLEDEX.Interfaces;

namespace CR
{
    public class PaintshopControllerCR : MonoBehaviour, ISoundLoader
    {
        [Header("Main Params")]
        public int disguiseID;
        public float carSpeed = 0.75f;
        public Transform brush;
        public Transform carPosition;
        public Transform specialToolPos;
        public bool allowSelection;

        [Header("Sounds")]
        public string[] bucketSounds;
        [HideInInspector]
        public SMSound selectedSound;

        //Editor readonly helper variables
        [Header("Read Only")]
        public CarPainter selectedPainter;

        //Local Variables
        private WheelJointCarMovement carScript;

        private bool endScene = false;
        private bool endSceneWait = false;

        private float timer;

        private CarPainter[] painters;
        private Vector3 brushStartScale;

        // Use this for initialization
        void Start()
        {
            CR.Managers.GaManagerRoadworks.StartMinigameLevel("minigame_paintshop");

            if (CR.Managers.DataRoadworks.Instance != null)
            {
                InstantiateCar();
            }
            else
            {
                Debug.LogError("No SaveParams found");
            }

            // painters must be filled before AllowPainters, LoadSounds or UnloadSounds loop over
            // it.
            painters = FindObjectsOfType<CarPainter>();
            brushStartScale = brush.transform.localScale;
        }

        public void Update()
        {
            timer += Time.deltaTime;
            timer = Mathf.Min(timer, 1f);

            // The timer is capped at one second and never reset here, so selection turns on 0.6 s
            // after the scene starts and stays on.
            allowSelection = timer >= 0.6;

            if (!endScene)
            {
                return;
            }

            bool carOutOfScreen = false;
            // The threshold is the right screen edge plus half the car collider's width plus 0.1,
            // e.g. maxX 10 and extents 2 give 12.1, so the whole body is off screen first.
            float carX = ELLEDEX.Functions.ScreenInfo.maxX + carScript.GetComponentInChildren<PolygonCollider2D>().bounds.extents.x + 0.1f;
            if (carScript.transform.position.x > carX)
            {
                carOutOfScreen = true;
            }

            if (carOutOfScreen && !endSceneWait)
            {
                Tools.Scenes.LoadRoadScene();
                // endSceneWait keeps LoadRoadScene from being called again on later frames before
                // the scene changes.
                endSceneWait = true;
            }
        }

        private void OnDestroy()
        {
            UnloadSounds();
        }

        public void PlaceBrush(CarPainter painter)
        {
            if(painter.brushPosition)
            {
                brush.position = painter.brushPosition.position;
                brush.rotation = painter.brushPosition.rotation;
                brush.parent = painter.brushPosition;
            }
            // Assigning parent keeps the brush's world scale by rewriting localScale, so the
            // recorded local scale is put back after reparenting.
            brush.transform.localScale = brushStartScale;
        }

        public void AllowPainters(bool allow)
        {
            for (int i = 0; i < painters.Length; i++)
            {
                painters[i].IsInteractable = allow;
            }
        }

        private void InstantiateCar()
        {
            GameObject car = CR.Managers.DataRoadworks.InstantiateCar();
            carScript = car.GetComponent<WheelJointCarMovement>();
            carScript.allowLifting = false;
            carScript.IsInteractable = false;

            //disable car movement
            MoveCarInput input = car.GetComponentInChildren<MoveCarInput>();
            input.allowCarMovement = false;

            car.transform.SetParent(carPosition);

            // Cars with a negative carID get unit scale and a placement 5 units further along x;
            // others take carPosition's local scale.
            if(carScript.carID < 0)
            {
                PlaceObjectInScreenSpaceCR placeObjInScreenSpace = carPosition.GetComponent<PlaceObjectInScreenSpaceCR>();
                placeObjInScreenSpace.SetXPosition(placeObjInScreenSpace.GetXPosition() + 5f);
                car.transform.localScale = Vectors.One;                
            }
            else
            {
                car.transform.localScale = carPosition.localScale;
            }
            car.transform.position = carPosition.position;

            disguiseID = CR.Managers.DataRoadworks.Instance.disguiseID;

            if(carScript.carID == 2 && specialToolPos != null) //if it is the Destroyer
            {
                Tween.Launch(LeanTween.move(carScript.toolTransform.gameObject, specialToolPos.position, 1.2f).setEaseInOutSine().setDelay(0.8f));
            }
            else if(carScript.carID == 3 && carScript.additionalToolTransform != null) //if it is the Magnet
            {
                Tween.Launch(LeanTween.moveLocalX(carScript.additionalToolTransform.gameObject, 9.2f, 0.8f).setDelay(1f).setEaseInSine());
            }
        }

        public void EndScene(bool isFinished)
        {
            if(selectedPainter != null)
            {
                CR.Managers.GaManagerRoadworks.LogSelectedObject("paintshop", selectedPainter.firebaseName);
            }

            CR.Managers.GaManagerRoadworks.EndMinigameLevel(isFinished ? LogEventCallback.Complete : LogEventCallback.Fail);
            Singleton<CR.Managers.DataRoadworks>.Instance.disguiseID = disguiseID;
            // Update only starts checking the car's position once endScene is set here.
            carScript.SetAutomaticDrive(true, carSpeed);
            endScene = true;
        }

        #region ISoundLoader implementation
        public bool KeepSounds() { return false; }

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
            if(Application.isEditor)
            {
                return;
            }

            SoundManager.UnloadSounds(bucketSounds);
            for (int i = 0; i < painters.Length; i++)
            {
                SoundManager.UnloadSound(painters[i].selectedSound);
            }
        }
        #endregion ISoundLoader implementation
    }
}
