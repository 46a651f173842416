using UnityEngine;
using UnityEngine.UI;

using ELLEDEX;
using ELLEDEX.Functions;
using Common.Utils;
using Common.Firebase;
using CR.Interfaces;
using MM.Constants;
using CR.Managers;

namespace CR
{

    /// <summary>
    /// This controls the game logic.
    /// </summary>
	public class LavamaticSceneController : MonoBehaviour, ISoundLoader
    {
        #region VARIABLES
        [Header("Car Values")]
        public Transform carPosition;
        public Collider2D[] carColliders;
        public Transform carToWash;

        [Header("Scene Tools")]
        public ShowerController shower;		
        public Rollcleaner rollCleaner;
        public Transform rollCleanerLimit;
        [SerializeField]
        Transform specialToolPos;
        [SerializeField]
        Button goBackButton;

        private Vector2 showerStartPosition;
        private Vector2 showerOutsideScreenPos;

        bool showerOutsideScreen, rollerOutsideScreen, carOutsideScreen;

        /// <summary>
        /// Car index used when the saved carID is -1.
        /// </summary>
        const int defaultIndex = 4; //if the data container returns for some reason -1

        /// <summary>
        /// Speed to reomve the rollcleaner from the game area
        /// </summary>
        [SerializeField]
        float rollCleanerTakeoutSpeed=5f;

		/// <summary>
		/// speed to place the shower on the position where you can use it
		/// </summary>
		[SerializeField]
		float showerStartPlacingSpeed=3f;

		/// <summary>
		/// speed to remove the shower from the game area
		/// </summary>
		[SerializeField]
		float showerLeavingPlacingSpeed=4f;

		/// <summary>
		/// distance in x axis to change the roll for the shower
		/// </summary>
		[SerializeField]
		float checkRollerDistanceFromLimit = .2f;

         public enum LavomaticState
        {
            dirtyCar,
            replacingTools,
            placingShower,
            showering,
            cleaned,
            endScene,
            waitEnd
        }
        /// <summary>
        /// The current step of the car wash, checked every frame in Update; it moves only forward,
        /// from dirtyCar to waitEnd.
        /// </summary>
        public LavamaticSceneController.LavomaticState lavomatic;

        [Header("Sounds")]
        public string rollerActiveSound;
        public string rollerOnCarSound;
        public string bubblesOnScreenSound;
        public string showerSound;
        #endregion

        #region MONOBEHAVIOUR

        void Awake()
        {
			// In Awake so shower and roll cleaner are set before any Start reads them.
			AssignComponents ();
        }
        void Start()
        {
			//this needs to be checked here also because of new preload system
			ScreenInfo.Calculate();
		
			if (DataRoadworks.Instance == null)
            {
                Debug.LogError("no saveParams found for gameObject");
            }
		
            // Has to run before the shower setup, since it binds the roll cleaner to the chosen
            // car's dirt.
            PlaceProperCar();

            GaManagerRoadworks.StartMinigameLevel("minigame_carwash");

            showerStartPosition = (Vector2)shower.transform.position;
            showerOutsideScreenPos = (Vector2)shower.transform.position;
            //ypos is the top of screen, the max distance of the shower when it doesnt touch the car, and the distance in height of the shower
            showerOutsideScreenPos.y = ScreenInfo.maxY + shower.maxDistance + shower.showerMover.GetComponentInChildren<SpriteRenderer>().bounds.extents.y*2f;
            shower.transform.position =showerOutsideScreenPos;
            showerOutsideScreen = true;
            shower.canUseTool = false;
           

            if (goBackButton == null)
                goBackButton = FindObjectOfType<LoadSceneOnClickCanvasCR>().GetComponent<Button>();

            
            int id = DataRoadworks.Instance.carID;

            // A carID of -1 is mapped to defaultIndex; any other value must be a valid index into
            // carColliders.
            if (id == -1)
            {
                id = defaultIndex;
            }
            //handle the endings of the cars
            if (carColliders[id].transform.Find("End") != null)
                rollCleanerLimit = carColliders[id].transform.Find("End");

            if (carColliders[id].transform.Find("Stars") != null)
                carColliders[id].transform.Find("Stars").gameObject.SetActive(false);
            //check if the car is the car with the button of navigation
            if (id == 2 && specialToolPos != null){
                var wheelJoint = carToWash.GetComponent<WheelJointCarMovement>();
                Tween.Launch(LeanTween.moveLocal (wheelJoint.toolTransform.gameObject, specialToolPos.localPosition, 1.2f).setEaseInOutSine().setDelay (0.8f));
            }
        }
        void Update()
        {
			// The state machine pauses during scene fades.
			if(ScenesManager.Instance != null && ScenesManager.Instance.IsFading)
			{
				return;
			}
            switch (lavomatic)
            {
                case LavomaticState.dirtyCar:
                    // The roll is done once it is within the threshold of the limit or past it to
                    // the left.
                    if (Mathf.Abs(rollCleaner.transform.position.x - rollCleanerLimit.transform.position.x) < checkRollerDistanceFromLimit ||
                       rollCleaner.transform.position.x < rollCleanerLimit.transform.position.x)
                    {
                        rollCleaner.canUseTool = false;
                        shower.canUseTool = false;
                        lavomatic = LavomaticState.replacingTools;
                    }
                    break;
                case LavomaticState.replacingTools:
                    

                    //give movement to the roll cleaner until it's outside the screen. not using inverseTransform over screenInfoMaxX because
                    //the collider of the orb at max x moves, so we just add half of it height when checking
                    float limit = ScreenInfo.maxX + rollCleaner.rollCollider.bounds.extents.x + 5f;
                    if (rollCleaner.transform.position.x < limit)
                    {
                        Vector2 pos = rollCleaner.transform.position;
                        pos.x += rollCleanerTakeoutSpeed * Time.deltaTime;

                        rollCleaner.transform.position = pos;
                    }
                    else
                    {
                        rollerOutsideScreen = true;
                    }

                    if(shower.transform.position.y>showerStartPosition.y)
                    {
                        // The shower only starts coming down after the roll has passed a third of
                        // the exit limit, so the two tools move one after the other.
                        if (rollCleaner.transform.position.x > limit / 3f)
                        {
                                Vector2 pos = shower.transform.position;
                                pos.y -= showerStartPlacingSpeed * Time.deltaTime;

                                shower.transform.position = pos;
                        }
                    }
                    else
                    {
                        // Snaps to the exact start point so overshoot from the last frame's step
                        // is removed.
                        shower.transform.position = (Vector3)showerStartPosition;
                        showerOutsideScreen = false;
                    }


                    // The shower becomes usable only once both tools have finished moving.
                    if(!showerOutsideScreen && rollerOutsideScreen)
                    {
                        shower.canUseTool = true;
                        shower.Tween();
                        lavomatic = LavomaticState.showering;
                    }
                    break;
                case LavomaticState.showering:

                    //to start shower only when car is at place and not while it's entering the screen. assign the touch to it
                    if (!shower.allowInteraction)
                        return;		
					
					//if it has no current touch, assign mouse to closest thing (only if it's not already taken)
                    if(CCTouchInfo.GetCurrentTouchInfo(shower.transform)==null)
                    {
                        // Gives the shower a finger already on screen within 100 units, so the
                        // player need not lift and touch again.
                        CCTouchInfo.AssignTouchAccordingToDistance(shower.transform,100f,true, false);
                    }

                    // The car counts as clean when no bubbles remain visible.
                    if (rollCleaner.visibleBubbles.Count <= 0)
                    {
						shower.canUseTool = false; //so it detaches from touch when also in shower
							
                        int id = DataRoadworks.Instance.carID;
                        if (id == -1)
                        {
                            id = defaultIndex;
                        }
                        //only if there are stars, otherwise do nothing but log gamelog
                        try{
                             carColliders[id].transform.Find("Stars").gameObject.SetActive(true);
                             
                        }catch(System.Exception){
                             Debug.Log("no stars to show when car cleaned");
                        }
                       

                        goBackButton.interactable=false;

                        Tween.Launch (LeanTween.moveX (goBackButton.GetComponent<RectTransform>(), -150, 1f).setEaseInCirc ());

                        lavomatic = LavomaticState.cleaned;
                    }
                    break;
                case LavomaticState.cleaned:
                    //remove shower from screen
                    if(shower.transform.position.y< showerOutsideScreenPos.y)
                    {
                        Vector2 pos = shower.transform.position;
                        pos.y += showerLeavingPlacingSpeed * Time.deltaTime;

                        shower.transform.position = pos;
                    }
                    else
                    {

                        showerOutsideScreen = true;
                    }

                    // The car drives off only after the shower has fully left.
                    if (!showerOutsideScreen)
                        break;


                    //move car to outside of screen on the right side
                    if (carToWash != null)
                    {
                      
                        WheelJointCarMovement wj = carToWash.GetComponent<WheelJointCarMovement>();
                        wj.SetAutomaticDrive(true, .8f);

                        //moveTo the right until it's out on the right side
                        float endOfScreenInWorldUnits = ScreenInfo.maxX + carToWash.GetComponentInChildren<PolygonCollider2D>().bounds.extents.x + .1f; //at maxX of the screen minus the collider by the extents to know the middle of it + a bit bigger to make sure is outside fully

                        if (carToWash.transform.position.x > endOfScreenInWorldUnits)
                        {

                            carOutsideScreen = true;

                            wj.brakeTime = .5f;
                            // Sets brake time to 0.5 and drive speed to 0 once the car is off
                            // screen.
                            wj.SetAutomaticDrive(true, 0f);
                        }
                    }

                    if(carOutsideScreen  && showerOutsideScreen)
                    {
                        //end touch to shower

                        GaManagerRoadworks.SetCurrentScreen("road", ScreenTypeRoadworks.Game);
                        if (CCTouchInfo.GetCurrentTouchInfo(shower.transform) != null)
                        {
                            // Ends the shower touch so it does not carry into the next scene.
                            CCTouchInfo.GetCurrentTouchInfo(shower.transform).ForceTouchEnd();
                        }

                        lavomatic = LavomaticState.endScene;
                    }
                    break;
                case LavomaticState.endScene:
                    // Runs once: the state moves to waitEnd straight after, so the scene load is
                    // not asked for again.
                    UnloadSounds();
                
                    GaManagerRoadworks.EndMinigameLevel(LogEventCallback.Finished);

                    Tools.Scenes.LoadRoadScene();
                    lavomatic = LavomaticState.waitEnd;
                    break;
                case LavomaticState.waitEnd:
                    break;
                default:
                    break;
            }

        }

        #endregion

        #region METHODS
        /// <summary>
        /// Allows the interaction of pizza ingredients if they are not on the up left corner of screen
        /// </summary>
        /// <param name="touchPos">Touch position.</param>
        public bool AllowInteraction(Vector3 touchPos)
        {
            Vector3 touchInPorcentage = ScreenInfo.GetScreenPositionInPorcentage(touchPos,true,false);
            // Blocks touches in the top-left corner, left of 10% and above 85%, where the back
            // button sits.
            bool allow = !(touchInPorcentage.x < 10f && touchInPorcentage.y > 85f);

            return allow;
        }

        public void LoadSounds()
        {
            SoundManager.LoadSound(rollerActiveSound);
            SoundManager.LoadSound(rollerOnCarSound);
            SoundManager.LoadSound(showerSound);
            SoundManager.LoadSound(bubblesOnScreenSound);
        }
        public void UnloadSounds()
        {
            SoundManager.UnloadSound(rollerActiveSound);
            SoundManager.UnloadSound(rollerOnCarSound);
            SoundManager.UnloadSound(showerSound);
            SoundManager.UnloadSound(bubblesOnScreenSound);
        }
        public bool KeepSounds()
        {
            // Sounds are not kept after the scene; UnloadSounds frees them at the end.
            return false;
        }


        void PlaceProperCar()
        {
            GameObject carPlaced = DataRoadworks.InstantiateCar();
            
            WheelJointCarMovement wj = carPlaced.GetComponent<WheelJointCarMovement>();
            wj.allowLifting = false;
            wj.IsInteractable = false;

            MoveCarInput mci = carPlaced.GetComponentInChildren<MoveCarInput>();
            mci.allowCarMovement = false;

            carPlaced.transform.position = carPosition.position;
            carPlaced.transform.SetParent(carPosition);
            // Placed at the anchor and then parented, with unit scale, so the car's size follows
            // the anchor.
            carPlaced.transform.localScale=Vectors.One;
            carToWash = carPlaced.transform;

            int id = DataRoadworks.Instance.carID;
            if (id == -1)
            {
                id = defaultIndex;
            }

            //destroy all cars that are not this one
            rollCleaner.carCollider = carColliders[id];
            // Needs a "Dirt" child on the chosen car collider; without it the sprite lookup on the
            // next line throws.
            rollCleaner.dirtParent = carColliders[id].transform.Find("Dirt");
            rollCleaner.dirtChildrenSprites = rollCleaner.dirtParent.GetComponentsInChildren<SpriteRenderer>();

            for (int i = 0; i < carColliders.Length; i++)
            {
                if (i != id)
                {
                    // Only the chosen car's collider is kept; all the rest are destroyed.
                    Destroy(carColliders[i].gameObject);
                }
            }

            rollCleaner.carCollider.transform.SetParent(carPlaced.transform);
            rollCleaner.carCollider.transform.localScale=Vectors.One;
            // The collider is moved onto the new car with no offset, so the roll cleaner's hit
            // area follows the car as it drives.
            rollCleaner.carCollider.transform.localPosition=Vectors.Zero;
        }

        /// <summary>
        /// Assigns the components.
        /// </summary>
		void AssignComponents(){
			// Looked up first under this object, then in the whole scene.
			if (!shower)
                shower = ComponentUtility.GetComponentInAll<ShowerController>(transform);

			if (!shower)
                shower = FindObjectOfType<ShowerController>();

			if (!rollCleaner)
                rollCleaner = ComponentUtility.GetComponentInAll<Rollcleaner>(transform);

			if (!rollCleaner)
                rollCleaner = FindObjectOfType<Rollcleaner>();
			
			if (!carPosition)
                carPosition = transform.Find("CarPosition");

			
			// Only logs; a car with an "End" child can still supply the limit in Start.
			if (rollCleanerLimit == null)
				Debug.LogError("Please assign a rollcleaner limit", gameObject);
		}
        #endregion
    }
}
