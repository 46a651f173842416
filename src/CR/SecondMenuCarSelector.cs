/*
 * Runs a two-step vehicle and map selection menu and the animated hand-off to the next scene. A
 * tap first picks one of four vehicle panels, which bounce and drop away. Three televisions then
 * slide in, and a tap on one stores the map and starts a chain: carl rises, floats, is masked,
 * swaps to the chosen panel's car and lands, and the platform lifts before the scene loads.
 * Touches arrive through OnTouchBegan and OnTouchEnded, while the rest of the flow is carried by
 * coroutines and tween completion callbacks. panelSelected, televisionSelected and isInteractable
 * decide which step a tap belongs to, and tweensToCancel collects the tweens that CancelTweens
 * stops together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ELLEDEX;
using ELLEDEX.Interfaces;
using MM.Constants;
using CR.Managers;
using SVGImporter;

namespace CR
{
    public class SecondMenuCarSelector : MonoBehaviour, CR.Interfaces.IInteractable, ISoundLoader
    {
        /// <summary>
        /// modeVehicleEventName starts empty and is filled when a television is picked, from that
        /// television's per-car event names indexed by the chosen carID, then passed to the
        /// road-level analytics call.
        /// </summary>
        [Header("Firebase")]
        public string sceneEventName = "level_screen", modeVehicleEventName = string.Empty;

        /// <summary>
        /// One entry is played at random each time a group of panels or televisions starts moving;
        /// the whole array is loaded and unloaded with the other sounds.
        /// </summary>
        public string[] onPanelsMovingSound;
        [Header("Sounds")]
        public string onPanelTouchedSound = "Test", onCarlLiftingSound = "Test", onCarlTransformingSound = "Test", onCarlTransformedSound = "Test", onCarlFallsSound = "Test", onCarlTouchesGroundSound = "Test", onPlatformAscendsSound = "Test";

        /// <summary>
        /// panelSelectedName receives the tapped panel's object name when a playable panel is
        /// chosen.
        /// </summary>
        [Header("Panel Values")]
        public string panelSelectedName = "null";
        /// <summary>
        /// panelsPositioningTime is the duration of each panel's drop to local Y -6, and
        /// panelsWaitingTime is the pause after each drop; the comeback pair plays the same roles
        /// when the panels rise back.
        /// </summary>
        public float panelsPositioningTime = 1f;
        public float panelsWaitingTime = .25f, panelsComebackPositioningTime = 1f, panelsComebackWaitingTime = 0.25f;
        /// <summary>
        /// Spawned at the tapped panel's position when a selection starts; nothing in this class
        /// destroys it.
        /// </summary>
        public GameObject particlesWhenPanelSelected;

        [Header("Panels")]
        public Transform[] panelsPositions;

        /// <summary>
        /// postPositions[k] pairs with panelsPositions[k]: InitPanelsWithGameMode places a panel
        /// and its post at the same slot index, so both arrays need at least four entries.
        /// </summary>
        public Transform[] postPositions;
        /// <summary>
        /// Fixed panel set; the panels array always lists them in the order foreuse, bulldozer,
        /// pelleteuse, grue, whatever screen slot each one is placed in.
        /// </summary>
        public PanelSelector p_foreuse, p_bulldozer, p_pelleteuse, p_grue;
        private PanelSelector[] panels;

        /// <summary>
        /// televisionsPositioningTime and televisionsWaitingTime drive both the entry in
        /// ShowTelevisions and the exit after a television tap; the comeback pair is only used by
        /// GoBackToPanelChoice.
        /// </summary>
        [Header("Television Values")]
        public float televisionsPositioningTime = 1f;
        public float televisionsWaitingTime = .25f;
        public float televisionsComebackPositioningTime = .5f, televisionsComebackWaitingTime = .25f;
        [Header("Televisions")]
        public TelevisionSelector televisionLeft, televisionMiddle, televisionRight;

        /// <summary>
        /// carl is the object that is lifted, floated and dropped; defaultVehicle is hidden and the
        /// chosen panel's carAssigned is shown in its place during the swap.
        /// </summary>
        [Header("Carl")]
        public GameObject carl;
        public GameObject defaultVehicle;
        /// <summary>
        /// Raised 10 local units before the scene loads; platformNotInteractable is reparented
        /// under it just before, so it rises too.
        /// </summary>
        public GameObject platformParent;

        /// <summary>
        /// Scaled to zero in Start, grown to colorMaskerTargetScale over colorMaskerTime while carl
        /// floats, then set to 200 and shrunk back to zero when the car swap happens.
        /// </summary>
        public Transform carlColorMasker;
        public float colorMaskerTargetScale = 30f, colorMaskerTime = 2f;
        public GameObject carlTransformationParticles;
        /// <summary>
        /// Its position along the curve is driven from Update through curvePos while renderTrail is
        /// set.
        /// </summary>
        public FollowBezierCurveBasic lightningFollowCurve;
        public float curveSpeed = 2f;
        public Transform centerPosition;

        [Header("Manual Assignations Outside Prefab")]
        public Transform platformNotInteractable;

        /// <summary>
        /// A null cityButton is tolerated by Start, HideCityButton, ShowCityButton and
        /// MovePanelsDown, but ShowTelevisions and the non-minigame path of HideTelevisions
        /// dereference it. Its interactable state also serves as a stop signal for the panel and
        /// television entry coroutines.
        /// </summary>
        public RectTransform cityButton, goBackButton, mainMenuButton;
        /// <summary>
        /// Anchored X recorded in Start; ShowCityButton returns the button to it and HideCityButton
        /// moves it 160 past it.
        /// </summary>
        float startingXCityButton;

        /// <summary>
        /// Every tween added here is stopped, and the list emptied, by CancelTweens. Tweens never
        /// added, such as the platform lift, the drop back to the ground and the television scale
        /// loops, are unaffected by it.
        /// </summary>
        [Header("Stocked Tweens")]
        public List<LTDescr> tweensToCancel = new List<LTDescr>();

        //Hidden fields
        [Header("Read Only")]
        [SerializeField]
        private bool isInteractable = true;

        /// <summary>
        /// renderTrail gates the lightning curve in Update. isLoadingScene keeps FadeAndLoadScene
        /// to a single call, whether the load comes from the tap-to-skip check or from the platform
        /// lift.
        /// </summary>
        private bool renderTrail = false, isLoadingScene = false;
        /// <summary>
        /// skipSceneTimer counts seconds while taps are being counted and clears the count after 5
        /// s; curvePos is the 0.001 to 0.999 position on the lightning curve.
        /// </summary>
        private float skipSceneTimer = 0, curvePos = .001f;
        /// <summary>
        /// Taps landing within maxTouchDistanceToSkip of the previous one after both selections are
        /// made. Four such taps inside one 5 s window load the next scene early.
        /// </summary>
        private int numberOfTouches = 0;
        private float maxTouchDistanceToSkip = 5f;
        private Vector3 lastTouchPos;

        /// <summary>
        /// Holds CarlOnAir and is passed as the completion callback of LiftCarlCR's move tween.
        /// </summary>
        private Action onCompleteCallback;
        /// <summary>
        /// Captured after InitPanelsWithGameMode in Start; used as the landing point when the
        /// chosen panel has no carStartPos.
        /// </summary>
        private Vector3 carlStartPosition;

        /// <summary>
        /// Selection state. A null panel means the panel step is active. A set panel with a null
        /// television means the television step is active. With both set, the transformation is
        /// running and taps only count toward the skip.
        /// </summary>
        private PanelSelector panelSelected = null;
        private TelevisionSelector televisionSelected = null;

        public bool IsInteractable { get => isInteractable; set => isInteractable = value; }

        /// <summary>
        /// Counts the first Update calls; television start positions are captured on the eighth
        /// call, and only from the ninth does the rest of Update run.
        /// </summary>
        private int numUpdates;

        /// <summary>
        /// The idle pulse loops on the three televisions, kept apart from tweensToCancel so a bulk
        /// cancel does not stop them.
        /// </summary>
        private List<LTDescr> televisionScaleTweens = new List<LTDescr>();
        /// <summary>
        /// Each television's scale from the first time a loop was started, so a restart begins from
        /// the rest scale and not from a mid-pulse one.
        /// </summary>
        private Dictionary<GameObject, Vector3> televisionStartScales = new Dictionary<GameObject, Vector3>();

        private void Start()
        {
            Resources.UnloadUnusedAssets();
            if (DataRoadworks.Instance != null)
            {
                DataRoadworks.Instance.pnjIndex = -1;
            }

            curvePos = .001f;
            isInteractable = true;
            // Starts the colour masker at zero size so FillCarlWithColor grows it from nothing.
            carlColorMasker.localScale = Vectors.Zero;
            InitPanelsWithGameMode();
            carlStartPosition = carl.transform.position;
            if (cityButton != null)
            {
                // Must be read before any tween moves the button, because both city-button methods
                // position it relative to this value.
                startingXCityButton = cityButton.anchoredPosition.x;
            }
            Singleton<DataRoadworks>.Instance.ResetCamAndPlayerPos();
            numUpdates = 0;
            if (tweensToCancel == null)
            {
                tweensToCancel = new List<LTDescr>();
            }
        }

        private void Update()
        {
            // Calls with numUpdates 0 to 6 only increment the counter. The call that finds 7
            // stores the televisions' on-screen positions and pushes them off screen, then
            // returns.
            if (numUpdates <= 7)
            {
                if (numUpdates >= 7)
                {
                    ConsoleProDebug.LogToFilter("test", "Debug");
                    SetTelevisionStart(ref televisionLeft);
                    SetTelevisionStart(ref televisionMiddle);
                    SetTelevisionStart(ref televisionRight);
                }
                numUpdates++;
                return;
            }
            // The timer runs only while taps are being counted; passing 5 s clears both the count
            // and the timer.
            if (numberOfTouches > 0)
            {
                skipSceneTimer += Time.deltaTime;
                if (skipSceneTimer > 5f)
                {
                    numberOfTouches = 0;
                    skipSceneTimer = 0f;
                }
            }

            // Four or more counted taps fade straight into the next scene; isLoadingScene stops a
            // repeat call on later frames.
            if (numberOfTouches > 3 && !isLoadingScene)
            {
                Singleton<ScenesManager>.Instance.FadeAndLoadScene("Test");
                isLoadingScene = true;
            }

            if (renderTrail)
            {
                // Example with curveSpeed 2 at 50 frames per second: curvePos gains 0.04 per
                // frame, reaches 0.999 after about 25 frames and wraps to 0.001, so the lightning
                // travels the curve about twice per second.
                curvePos += Time.deltaTime * curveSpeed;
                curvePos = Mathf.Clamp(curvePos, .001f, .999f);
                if (curvePos >= .999f)
                {
                    curvePos = .001f;
                }

                lightningFollowCurve.position = curvePos;
            }
        }

        private void OnDestroy()
        {
            UnloadSounds();
        }

        #region Touch control

        /// <summary>
        /// Counts taps only once both a panel and a television are chosen, and only for touch ID 0;
        /// a touch blocked by the blocking canvas is ended at once. A tap within
        /// maxTouchDistanceToSkip of the previous one raises the count. A farther tap, or any tap
        /// while loading, resets it. The first comparison is against the zero vector.
        /// </summary>
        public void OnTouchBegan()
        {
            if (panelSelected != null && televisionSelected != null && CR.Interfaces.CCTouchInfo.GetCurrentTouchID(transform) == 0)
            {
                if (!Managers.BlockingCanvasRoadworksManager.ColliderIsAllowed())
                {
                    CR.Interfaces.CCTouchInfo.ForceTouchEnd(transform, false);
                    return;
                }
                float distance = Vector3.Distance(CR.Interfaces.CCTouchInfo.GetCurrentTouchPosition(transform, false), lastTouchPos);
                if (!isLoadingScene && distance < maxTouchDistanceToSkip)
                {
                    numberOfTouches++;
                }
                else
                {
                    numberOfTouches = 0;
                }

                lastTouchPos = CR.Interfaces.CCTouchInfo.GetCurrentTouchPosition(transform, false);
            }
        }

        public void OnTouchFixedUpdate()
        {
        }

        /// <summary>
        /// Drives both selection steps. With no panel chosen, the tap is tested against the panels;
        /// with a panel but no television, it is tested against the three televisions. Each
        /// successful pick clears isInteractable, and the coroutines set it again when their
        /// animation ends, so taps during motion are ignored.
        /// </summary>
        public void OnTouchEnded()
        {
            if (!isInteractable) return;

            if (!Managers.BlockingCanvasRoadworksManager.ColliderIsAllowed())
            {
                return;
            }

            if (panelSelected == null)
            {
                // Of all colliders under the touch, the last one in the returned array that has a
                // SpriteRenderer is kept, and it counts only if it is a panel's collider.
                Collider2D[] cols = Physics2D.OverlapPointAll(CR.Interfaces.CCTouchInfo.GetCurrentTouchPosition(transform, false));
                Collider2D col = null;
                for (int i = 0; i < cols.Length; i++)
                {
                    if (cols[i].GetComponent<SpriteRenderer>())
                    {
                        col = cols[i];
                    }
                }
                if (col == null)
                {
                    return;
                }
                for (int i = 0; i < panels.Length; i++)
                {
                    if (panels[i].col.Equals(col))
                    {
                        // Playable panels start the selection; unplayable ones open the
                        // full-version canvas and leave the selection empty.
                        if (panels[i].gameModeAvailable)
                        {
                            isInteractable = false;
                            panelSelected = panels[i];
                            panelSelectedName = panels[i].panel.name;
                            // carID later indexes each television's per-car sprites and event
                            // names, so each playable panel's carID must be a valid index there.
                            // lastCarID is only filled while it is still -1.
                            DataRoadworks.Instance.carID = panels[i].carID;
                            if (DataRoadworks.Instance.lastCarID == -1)
                            {
                                DataRoadworks.Instance.lastCarID = panels[i].carID;
                            }
                            SoundManager.PlaySound(onPanelTouchedSound);
                            // panelSelected must be set before this call, because MovePanelsDown
                            // reads it for the tapped panel's bounce and drop.
                            StartCoroutine(MovePanelsDown(col, panelsWaitingTime));
                        }
                        else
                        {
                            // Any exception from opening the canvas or logging is caught and
                            // logged, so the tap simply does nothing further.
                            try
                            {
                                UIManager.GetFullVersionTools.Open(false, UIManager.CanvasTween.fromBottom, -3000);
                                FirebaseAnalytics.LogEvent("click_getFullVersion_secondMenu_open");
                                Managers.GaManagerRoadworks.LogGoogleAnalytics("click_getFullVersion_secondMenu_open");
                            }
                            catch
                            {
                                Debug.LogError("something went wrong while retrieveng getfullversion canvas");
                            }
                        }
                    }
                }
            }
            // Because the panel branch above has just set panelSelected, this branch also runs on
            // the same tap. Unless that collider also belongs to a television, it returns at the
            // final else.
            if (televisionSelected == null && panelSelected != null)
            {
                Collider2D[] cols = Physics2D.OverlapPointAll(CR.Interfaces.CCTouchInfo.GetCurrentTouchPosition(transform, false));
                Collider2D col = null;
                for (int i = 0; i < cols.Length; i++)
                {
                    // SVG-rendered colliders count here too; again, the last matching collider in
                    // the array wins.
                    if (cols[i].GetComponent<SVGRenderer>() || cols[i].GetComponent<SpriteRenderer>())
                    {
                        col = cols[i];
                    }
                }
                if (col == null)
                {
                    Debug.Log("No collider touched");
                    return;
                }

                // Checked in the order right, left, middle; the first television whose collider
                // equals the touched one becomes the selection.
                if (televisionRight.col.Equals(col))
                {
                    televisionSelected = televisionRight;
                }
                else if (televisionLeft.col.Equals(col))
                {
                    televisionSelected = televisionLeft;
                }
                else if (televisionMiddle.col.Equals(col))
                {
                    televisionSelected = televisionMiddle;
                }
                else
                {
                    return;
                }

                // This lookup depends on the carID set in the panel step, which is why this branch
                // requires panelSelected.
                modeVehicleEventName = televisionSelected.firebaseCarEventsNames[DataRoadworks.Instance.carID];
                isInteractable = false;

                LeanTween.cancel(televisionSelected.television);
                // The pulse tween is stored in tweensToCancel so that later CancelTweens calls,
                // such as in LiftCarl, can stop it. The idle scale loops started in
                // ShowTelevisions are not stored in tweensToCancel; the LeanTween.cancel on the
                // television object just above is what stops them.
                tweensToCancel.Add(LeanTween.scale(televisionSelected.television, televisionSelected.television.transform.localScale * .8f, .25f).setEaseInOutSine().setLoopPingPong(1));

                // The random seed is restarted and mapID is set before the lift begins; lastMapID,
                // like lastCarID, is written only while it is still -1.
                Singleton<DataManager>.Instance.RestartRandomSeed(false);
                DataRoadworks.Instance.mapID = televisionSelected.mapID;
                if (DataRoadworks.Instance.lastMapID == -1)
                {
                    DataRoadworks.Instance.lastMapID = televisionSelected.mapID;
                }

                SoundManager.PlaySound(onPanelTouchedSound);
                Managers.GaManagerRoadworks.StartRoadLevel(modeVehicleEventName, LogEventCallback.Finished);
                Managers.GaManagerRoadworks.StartRoadMode(false, LogEventCallback.Finished);
                Managers.GaManagerRoadworks.SetCurrentScreen("road", ScreenTypeRoadworks.Game);
                FirebaseAnalytics.currentFirebaseScreen = "city";
                // With liftCarl true, the city button is hidden after the televisions leave, and
                // LiftCar starts the transformation sequence.
                StartCoroutine(HideTelevisions(true, televisionsPositioningTime, televisionsWaitingTime));
            }
        }

        #endregion Touch control

        /// <summary>
        /// Loads the same set, one for one, that UnloadSounds releases on destroy.
        /// </summary>
        public void LoadSounds()
        {
            SoundManager.LoadSound(onPanelTouchedSound);
            SoundManager.LoadSounds(onPanelsMovingSound);
            SoundManager.LoadSound(onCarlLiftingSound);
            SoundManager.LoadSound(onCarlFallsSound);
            SoundManager.LoadSound(onCarlTouchesGroundSound);
            SoundManager.LoadSound(onPlatformAscendsSound);
            SoundManager.LoadSound(onCarlTransformingSound);
            SoundManager.LoadSound(onCarlTransformedSound);
        }

        public void UnloadSounds()
        {
            SoundManager.UnloadSound(onPanelTouchedSound);
            SoundManager.UnloadSounds(onPanelsMovingSound);
            SoundManager.UnloadSound(onCarlLiftingSound);
            SoundManager.UnloadSound(onCarlFallsSound);
            SoundManager.UnloadSound(onCarlTouchesGroundSound);
            SoundManager.UnloadSound(onPlatformAscendsSound);
            SoundManager.UnloadSound(onCarlTransformingSound);
            SoundManager.UnloadSound(onCarlTransformedSound);
        }

        public bool KeepSounds()
        {
            return false;
        }

        /// <summary>
        /// Decides which vehicle panels are playable and lays them out. A panel is playable if the
        /// user is premium. The vehicle named by the free_vehicle preference, or grue when the key
        /// is absent, is playable regardless. With a DataRoadworks instance, the flags are written
        /// to its data first and copied back to the panels, so the stored data and the panels
        /// agree.
        /// </summary>
        public void InitPanelsWithGameMode()
        {
            string gameModeToFree = "grue";
            if (PlayerPrefs.HasKey("free_vehicle"))
            {
                gameModeToFree = PlayerPrefs.GetString("free_vehicle");
            }
            if (DataRoadworks.Instance == null)
            {
                p_grue.gameModeAvailable = DataRoadworks.IsPremiumUser;
                p_foreuse.gameModeAvailable = DataRoadworks.IsPremiumUser;
                p_bulldozer.gameModeAvailable = DataRoadworks.IsPremiumUser;
                p_pelleteuse.gameModeAvailable = DataRoadworks.IsPremiumUser;

                if (gameModeToFree == "grue")
                {
                    p_grue.gameModeAvailable = true;
                }
                if (gameModeToFree == "pelleteuse")
                {
                    p_pelleteuse.gameModeAvailable = true;
                }
                if (gameModeToFree == "foreuse")
                {
                    p_foreuse.gameModeAvailable = true;
                }
                if (gameModeToFree == "bulldozer")
                {
                    p_bulldozer.gameModeAvailable = true;
                }
            }
            else
            {
                DataRoadworks.Instance.data.gameMode_grue = DataRoadworks.IsPremiumUser;
                DataRoadworks.Instance.data.gameMode_foreuse = DataRoadworks.IsPremiumUser;
                DataRoadworks.Instance.data.gameMode_bulldozer = DataRoadworks.IsPremiumUser;
                DataRoadworks.Instance.data.gameMode_pelleteuse = DataRoadworks.IsPremiumUser;

                if (gameModeToFree == "grue")
                {
                    DataRoadworks.Instance.data.gameMode_grue = true;
                }
                if (gameModeToFree == "pelleteuse")
                {
                    DataRoadworks.Instance.data.gameMode_pelleteuse = true;
                }
                if (gameModeToFree == "foreuse")
                {
                    DataRoadworks.Instance.data.gameMode_foreuse = true;
                }
                if (gameModeToFree == "bulldozer")
                {
                    DataRoadworks.Instance.data.gameMode_bulldozer = true;
                }

                p_foreuse.gameModeAvailable = DataRoadworks.Instance.data.gameMode_foreuse;
                p_bulldozer.gameModeAvailable = DataRoadworks.Instance.data.gameMode_bulldozer;
                p_pelleteuse.gameModeAvailable = DataRoadworks.Instance.data.gameMode_pelleteuse;
                p_grue.gameModeAvailable = DataRoadworks.Instance.data.gameMode_grue;
            }

            // The free vehicle moves to slot 0 and the others are rearranged; for grue, or any
            // other value, no branch runs and the panels keep their scene positions. Example:
            // bulldozer puts bulldozer in slot 0, pelleteuse in 1, foreuse in 2 and grue in 3,
            // each post in the matching postPositions slot.
            if (gameModeToFree == "bulldozer")
            {
                p_foreuse.panel.transform.position = panelsPositions[2].position;
                p_bulldozer.panel.transform.position = panelsPositions[0].position;
                p_pelleteuse.panel.transform.position = panelsPositions[1].position;
                p_grue.panel.transform.position = panelsPositions[3].position;
                p_foreuse.post.transform.position = postPositions[2].position;
                p_bulldozer.post.transform.position = postPositions[0].position;
                p_pelleteuse.post.transform.position = postPositions[1].position;
                p_grue.post.transform.position = postPositions[3].position;
            }
            else if (gameModeToFree == "pelleteuse")
            {
                p_foreuse.panel.transform.position = panelsPositions[1].position;
                p_bulldozer.panel.transform.position = panelsPositions[3].position;
                p_pelleteuse.panel.transform.position = panelsPositions[0].position;
                p_grue.panel.transform.position = panelsPositions[2].position;
                p_foreuse.post.transform.position = postPositions[1].position;
                p_bulldozer.post.transform.position = postPositions[3].position;
                p_pelleteuse.post.transform.position = postPositions[0].position;
                p_grue.post.transform.position = postPositions[2].position;
            }
            else if (gameModeToFree == "foreuse")
            {
                p_foreuse.panel.transform.position = panelsPositions[0].position;
                p_bulldozer.panel.transform.position = panelsPositions[2].position;
                p_pelleteuse.panel.transform.position = panelsPositions[3].position;
                p_grue.panel.transform.position = panelsPositions[1].position;
                p_foreuse.post.transform.position = postPositions[0].position;
                p_bulldozer.post.transform.position = postPositions[2].position;
                p_pelleteuse.post.transform.position = postPositions[3].position;
                p_grue.post.transform.position = postPositions[1].position;
            }

            // The array order is fixed whatever the layout, and the move coroutines iterate it, so
            // panels drop and rise in this order and not in screen-slot order.
            panels = new PanelSelector[4];
            panels[0] = p_foreuse;
            panels[1] = p_bulldozer;
            panels[2] = p_pelleteuse;
            panels[3] = p_grue;

            for (int i = 0; i < panels.Length; i++)
            {
                // The rest scale stored here is what MovePanelsToStartPosition restores when it
                // resets each panel.
                if (panels[i].animator != null)
                {
                    panels[i].animator.SetStartingScale();
                }
                panels[i].Init(panels[i].gameModeAvailable);
            }
        }

        /// <summary>
        /// Starts the lift without going through the televisions. It stops every tracked tween and
        /// disables the back button before LiftCarlCR runs the same move and tilt as LiftCar,
        /// without its sound.
        /// </summary>
        public void LiftCarl()
        {
            CancelTweens();
            goBackButton.GetComponent<Button>().interactable = false;
            DebugManager.Log("called liftcarl");
            StartCoroutine(LiftCarlCR());
        }

        /// <summary>
        /// Skips the whole transformation: carID and mapID become -1 and the platform rises
        /// straight away. It is ignored while ScenesManager is missing or mid-fade, and the button
        /// is disabled so a second tap does nothing.
        /// </summary>
        public void LoadDefaultCarl(Button button)
        {
            if (Singleton<ScenesManager>.Instance == null || Singleton<ScenesManager>.Instance.IsFading)
            {
                return;
            }
            button.interactable = false;
            DataRoadworks.Instance.carID = -1;
            DataRoadworks.Instance.mapID = -1;
            LiftPlatformUp();
        }

        /// <summary>
        /// Runs as the tail of HideTelevisions after a television tap. After 0.2 s, carl moves to
        /// centerPosition and tilts 3.5 degrees below this object's Z angle over 1.5 s. Reaching
        /// the centre calls CarlOnAir, which chains FillCarlWithColor, ChangeCarlOnAir,
        /// ReturnCarlToGround and LiftPlatformUp through completion callbacks.
        /// </summary>
        public IEnumerator LiftCar()
        {
            goBackButton.GetComponent<Button>().interactable = false;
            DebugManager.Log("called liftcarl");
            yield return new WaitForSeconds(.2f);

            tweensToCancel.Add(LeanTween.move(carl, centerPosition.position, 1.5f).setEaseInOutSine().setOnComplete(CarlOnAir));
            tweensToCancel.Add(LeanTween.rotateZ(carl, transform.eulerAngles.z - 3.5f, 1.5f).setEaseInOutSine());

            SoundManager.PlaySound(onCarlLiftingSound);
        }

        /// <summary>
        /// Reverses the television step. The back button slides out, the main menu button returns
        /// after 1 s, and the televisions leave with the comeback timings; the panels then rise
        /// again inside HideTelevisions.
        /// </summary>
        public void GoBackToPanelChoice()
        {
            SetGoBackButton(false, 1f, 0);
            SetMainMenuButton(true, 1f, 1f);
            SoundManager.PlaySound("SFX/UI/UI_Return_02");
            StartCoroutine(HideTelevisions(false, televisionsComebackPositioningTime, televisionsComebackWaitingTime));
            ShowCityButton();
        }

        /// <summary>
        /// Leaves for the city with carID and mapID at -1. HideAll sends everything off screen, and
        /// the platform lift starts 0.75 s later through Invoke by method name, so renaming
        /// LiftPlatformUp breaks this call.
        /// </summary>
        public void GoToMinigamesCity()
        {
            DataRoadworks.Instance.mapID = -1;
            DataRoadworks.Instance.carID = -1;
            IsInteractable = false;
            FirebaseAnalytics.currentFirebaseScreen = "city";
            Managers.GaManagerRoadworks.StartRoadMode(true, LogEventCallback.Finished);
            Managers.GaManagerRoadworks.SetCurrentScreen("city", ScreenTypeRoadworks.Game);
            HideAll();
            Invoke("LiftPlatformUp", .75f);
        }

        #region localStuff

        /// <summary>
        /// Disabling the button also halts pending entry sequences, since MovePanelsDown and
        /// ShowTelevisions stop when they find it non-interactable.
        /// </summary>
        private void HideCityButton()
        {
            if (cityButton == null) return;
            cityButton.GetComponent<Button>().interactable = false;
            Tween.Launch(LeanTween.moveX(cityButton, startingXCityButton + 160, 1).setEaseInOutSine());
        }

        private void ShowCityButton()
        {
            if (cityButton == null) return;
            // The button is re-enabled through the callback passed with the tween, not at the
            // start of the move.
            Tween.Launch(LeanTween.moveX(cityButton, startingXCityButton, 1).setEaseInOutSine(), () => { cityButton.GetComponent<Button>().interactable = true; });
        }

        /// <summary>
        /// StopAllCoroutines runs before the new coroutines start, so any running panel, television
        /// or lift sequence ends and only the exit ones below continue. MovePanelsDown with a null
        /// collider drops all four panels and never shows the televisions.
        /// </summary>
        private void HideAll()
        {
            CancelTweens();
            StopAllCoroutines();
            SetGoBackButton(false, 0.5f, 0);
            SetMainMenuButton(false, 0.5f, 0);
            HideCityButton();
            StartCoroutine(MovePanelsDown(null, 0.2f));
            StartCoroutine(HideTelevisions(false, 0.7f, 0.15f, true));
        }

        /// <summary>
        /// Called once, from the eighth Update. The screen-space placement component is disabled
        /// before the positions are read, the current position becomes startPos, and the television
        /// is moved 15 units along its own up axis, which becomes outsidePos. Televisions therefore
        /// begin off screen until ShowTelevisions brings them in.
        /// </summary>
        private void SetTelevisionStart(ref TelevisionSelector television)
        {
            television.television.GetComponent<PlaceObjectInScreenSpaceCR>().enabled = false;
            television.startPos = television.television.transform.position;
            television.television.transform.position += television.television.transform.up * 15f;
            television.outsidePos = television.television.transform.position;
        }

        /// <summary>
        /// Completion callback of the lift move. It turns on the lightning trail and starts looping
        /// floats on X and Y, each lasting between 2 and 6 seconds (4 times 0.5 to 1.5), plus a
        /// tilt loop. It then begins FillCarlWithColor with a 1 s wait.
        /// </summary>
        private void CarlOnAir()
        {
            if (lightningFollowCurve != null)
            {
                lightningFollowCurve.GetComponent<TrailRenderer>().enabled = true;
                renderTrail = true;
            }
            float time = 4f,
                  amplitude = .3f;
            tweensToCancel.Add(LeanTween.moveLocalX(carl, carl.transform.localPosition.x - amplitude, time * UnityEngine.Random.Range(.5f, 1.5f)).setEaseInOutSine().setLoopPingPong(-1));
            tweensToCancel.Add(LeanTween.moveLocalY(carl, carl.transform.localPosition.y - amplitude, time * UnityEngine.Random.Range(.5f, 1.5f)).setEaseInOutSine().setLoopPingPong(-1));
            tweensToCancel.Add(LeanTween.rotateZ(carl, transform.eulerAngles.z + 3.5f, time).setLoopPingPong(-1).setEaseInOutSine());
            StartCoroutine(FillCarlWithColor(1.0f));
        }

        /// <summary>
        /// Completion callback of the masker growth, where the vehicle swap happens. The trail is
        /// detached and set to auto-destroy, and Update stops moving it. The masker jumps to 200
        /// and shrinks to zero over 1 s while the default vehicle is hidden and the chosen car
        /// shown; when the shrink ends, ReturnCarlToGround runs.
        /// </summary>
        private void ChangeCarlOnAir()
        {
            CancelTweens();
            carlColorMasker.transform.localScale = Vectors.One * 200f;
            if (lightningFollowCurve != null)
            {
                lightningFollowCurve.GetComponent<TrailRenderer>().autodestruct = true;
                renderTrail = false;
                lightningFollowCurve.transform.SetParent(null);
            }

            defaultVehicle.SetActive(false);
            if (carlTransformationParticles != null)
            {
                // Particles are placed at the centre with Z -4 and drawn on the Carl sorting layer
                // at order 101.
                GameObject obj = Instantiate(carlTransformationParticles);
                Vector3 pos = centerPosition.position;
                pos.z = -4f;
                obj.transform.position = pos;
                obj.GetComponent<Renderer>().sortingLayerName = "Carl";
                obj.GetComponent<Renderer>().sortingOrder = 101;
            }

            SoundManager.PlaySound(onCarlTransformedSound);
            // Needs panelSelected, so this sequence only follows the panel step, not
            // LoadDefaultCarl.
            panelSelected.carAssigned.SetActive(true);
            tweensToCancel.Add(LeanTween.scale(carlColorMasker.gameObject, Vectors.Zero, 1f).setEaseInExpo().setEaseInOutSine().setOnComplete(ReturnCarlToGround));
        }

        private void ReturnCarlToGround()
        {
            // Lands on the chosen panel's carStartPos if one is set, otherwise where carl stood at
            // Start.
            Vector3 pos = panelSelected.carStartPos != null ? panelSelected.carStartPos.position : carlStartPosition;

            SoundManager.PlaySoundWithDelay(onCarlTouchesGroundSound, .3f);
            // This move is not added to tweensToCancel, so the CancelTweens in the platform
            // coroutine cannot cut it short; when it ends, it calls LiftPlatformUp.
            LeanTween.move(carl, pos, 1.0f).setEaseInElastic().setEaseOutBounce().setOnComplete(LiftPlatformUp);
        }

        /// <summary>
        /// Shared by the end of the transformation, LoadDefaultCarl and GoToMinigamesCity. It
        /// resets disguiseID when DataRoadworks exists, then waits 1 s before the platform rises.
        /// </summary>
        private void LiftPlatformUp()
        {
            if (DataRoadworks.Instance != null)
            {
                DataRoadworks.Instance.disguiseID = 0;
            }

            StartCoroutine(LiftPlatformAfterTimeAndLoadNewScene(1.0f));
        }

        /// <summary>
        /// Shown means anchored X 20 and hidden means X -100. The button is enabled before it
        /// slides in and disabled before it slides out; SetMainMenuButton follows the same
        /// positions and order.
        /// </summary>
        private void SetGoBackButton(bool interactable, float tweenTime, float delay = 0)
        {
            if (interactable)
            {
                tweensToCancel.Add(LeanTween.moveX(goBackButton, 20, tweenTime).setEaseInOutSine().setDelay(delay));
                goBackButton.GetComponent<Button>().interactable = true;
            }
            else
            {
                goBackButton.GetComponent<Button>().interactable = false;
                tweensToCancel.Add(LeanTween.moveX(goBackButton, -100, tweenTime).setEaseInOutSine().setDelay(delay));
            }
        }

        private void SetMainMenuButton(bool interactable, float tweenTime, float delay = 0)
        {
            if (interactable)
            {
                tweensToCancel.Add(LeanTween.moveX(mainMenuButton, 20, tweenTime).setEaseInOutSine().setDelay(delay));
                mainMenuButton.GetComponent<Button>().interactable = true;
            }
            else
            {
                mainMenuButton.GetComponent<Button>().interactable = false;
                tweensToCancel.Add(LeanTween.moveX(mainMenuButton, -100, tweenTime).setEaseInOutSine().setDelay(delay));
            }
        }

        /// <summary>
        /// Cancels each tracked tween by id, skipping null entries and logging an ArgumentException
        /// without stopping the loop. It then clears the list, so tweens created afterwards start a
        /// fresh list.
        /// </summary>
        private void CancelTweens()
        {
            int tweensCount = tweensToCancel.Count;
            for (int i = 0; i < tweensCount; i++)
            {
                try
                {
                    if (tweensToCancel[i] != null)
                    {
                        LeanTween.cancel(tweensToCancel[i].id);
                    }
                }
                catch(ArgumentException e)
                {
                    Debug.LogError("Error while trying to cancel tween. Exception code: " + e.Message);
                }
            }
            tweensToCancel.Clear();
        }

        /// <summary>
        /// With a collider, the tapped panel bounces and the other panels drop to local Y -6, each
        /// followed by waitSeconds; then the selected panel drops and ShowTelevisions runs. With
        /// null, every panel drops in array order and nothing follows. The optional callback runs
        /// after the panel animator's CancelTween when the bounce completes.
        /// </summary>
        private IEnumerator MovePanelsDown(Collider2D touchCol, float waitSeconds, Action onCompleteCallback = null)
        {
            isInteractable = false;
            if (touchCol != null)
            {
                CancelTweens();
            }
            SetMainMenuButton(false, 2f, 0);
            WaitForSeconds wfs = new WaitForSeconds(waitSeconds);

            if (touchCol != null)
            {
                for (int i = 0; i < panels.Length; i++)
                {
                    if (panels[i].col.Equals(touchCol))
                    {
                        Action endAction = panelSelected.animator.CancelTween;
                        // Combining with a null callback leaves endAction as CancelTween alone.
                        endAction += onCompleteCallback;
                        tweensToCancel.Add(LeanTween.scale(panelSelected.panel, panelSelected.panel.transform.localScale * .75f, .2f).setLoopPingPong(1).setEaseInSine().setOnComplete(endAction));
                        if (touchCol != null && particlesWhenPanelSelected != null)
                        {
                            Instantiate(particlesWhenPanelSelected, panelSelected.panel.transform.position, Quaternion.identity);
                        }
                        // Example with waitSeconds 0.25: a 0.25 s pause after the bounce starts,
                        // then three drops 0.25 s apart, so the selected panel starts falling
                        // about 1 s after the tap.
                        yield return wfs;
                        break;
                    }
                }
            }

            SoundManager.PlayRandomSound(onPanelsMovingSound);

            for (int i = 0; i < panels.Length; i++)
            {
                if (touchCol == null || !panels[i].col.Equals(touchCol))
                {
                    tweensToCancel.Add(LeanTween.moveLocalY(panels[i].panel, -6f, panelsPositioningTime).setEaseInOutSine());
                    tweensToCancel.Add(LeanTween.moveLocalY(panels[i].post.gameObject, -6f, panelsPositioningTime).setEaseInOutSine());
                    yield return wfs;
                }
            }

            if (touchCol != null)
            {
                tweensToCancel.Add(LeanTween.moveLocalY(panelSelected.panel, -6f, panelsPositioningTime).setEaseInOutSine());
                tweensToCancel.Add(LeanTween.moveLocalY(panelSelected.post.gameObject, -6f, panelsPositioningTime).setEaseInOutSine());

                if (cityButton != null)
                {
                    Button cityB = cityButton.GetComponent<Button>();
                    // A disabled city button signals that the menu is being left, so the
                    // televisions are not shown.
                    if (!cityB.IsInteractable())
                    {
                        yield break;
                    }
                }

                yield return ShowTelevisions();
            }
        }

        /// <summary>
        /// Return path after GoBackToPanelChoice. It clears panelSelected and resets every panel
        /// animator to its stored rest scale, restarting the idle tween only on playable panels. It
        /// then raises each panel and post to startLocalPosition.y in turn, and taps are accepted
        /// again only after the last pause.
        /// </summary>
        private IEnumerator MovePanelsToStartPosition(float waitSeconds, Action onCompleteCallback = null)
        {
            isInteractable = false;
            panelSelected = null;
            SetGoBackButton(false, 1f);
            SetMainMenuButton(true, 1f, 1f);
            for (int i = 0; i < panels.Length; i++)
            {
                panels[i].animator.CancelTween();
                panels[i].animator.transform.localScale = panels[i].animator.startingScale;
                if (panels[i].gameModeAvailable) panels[i].animator.Tween();
            }
            WaitForSeconds wfs = new WaitForSeconds(waitSeconds);
            SoundManager.PlayRandomSound(onPanelsMovingSound);
            for (int i = 0; i < panels.Length; i++)
            {
                tweensToCancel.Add(LeanTween.moveLocalY(panels[i].panel, panels[i].startLocalPosition.y, panelsComebackPositioningTime).setEaseInOutSine());
                tweensToCancel.Add(LeanTween.moveLocalY(panels[i].post.gameObject, panels[i].startLocalPosition.y, panelsComebackPositioningTime).setEaseInOutSine());
                yield return wfs;
            }

            isInteractable = true;
        }

        /// <summary>
        /// Sets each television's screen sprite for the current carID and restarts the idle scale
        /// loops. It then slides the televisions to startPos in the order middle, right, left, and
        /// only the middle one plays a sound. After each pause it stops if the city button was
        /// disabled; otherwise taps are accepted at the end, which opens the television step.
        /// </summary>
        private IEnumerator ShowTelevisions()
        {
            SetGoBackButton(true, 2f);
            WaitForSeconds wfs = new WaitForSeconds(televisionsWaitingTime);

            Button cityB = cityButton.GetComponent<Button>();
            if (!cityB.IsInteractable())
            {
                yield break;
            }

            televisionLeft.screenSpriteRenderer.sprite = televisionLeft.screenSpritePerCarID[DataRoadworks.Instance.carID];
            televisionMiddle.screenSpriteRenderer.sprite = televisionMiddle.screenSpritePerCarID[DataRoadworks.Instance.carID];
            televisionRight.screenSpriteRenderer.sprite = televisionRight.screenSpritePerCarID[DataRoadworks.Instance.carID];

            RestartTelevisionScaleLoops();

            MoveTelevision(ref televisionMiddle, true, televisionsPositioningTime);
            yield return wfs;
            if (!cityB.IsInteractable())
            {
                yield break;
            }

            MoveTelevision(ref televisionRight, true, televisionsPositioningTime, false);
            yield return wfs;

            if (!cityB.IsInteractable())
            {
                yield break;
            }
            MoveTelevision(ref televisionLeft, true, televisionsPositioningTime, false);
            yield return wfs;

            if (!cityB.IsInteractable())
            {
                yield break;
            }

            isInteractable = true;
        }

        /// <summary>
        /// Cancels the previous loops first so loops never stack. Example: a television at rest
        /// scale 1 pulses between 1 and 0.9. If it is restarted at 0.95, the cached 1 is restored
        /// first, so the loop still runs 1 to 0.9 and not 0.95 to 0.855.
        /// </summary>
        private void RestartTelevisionScaleLoops()
        {
            for (int i = 0; i < televisionScaleTweens.Count; i++)
            {
                if (televisionScaleTweens[i] != null)
                {
                    LeanTween.cancel(televisionScaleTweens[i].id);
                }
            }
            televisionScaleTweens.Clear();
            foreach (GameObject tv in new GameObject[] { televisionLeft.television, televisionMiddle.television, televisionRight.television })
            {
                Vector3 scale;
                if (!televisionStartScales.TryGetValue(tv, out scale))
                {
                    scale = tv.transform.localScale;
                    televisionStartScales[tv] = scale;
                }
                tv.transform.localScale = scale;
                televisionScaleTweens.Add(LeanTween.scale(tv, scale * .9f, 1f).setEaseInOutSine().setLoopPingPong(-1));
            }
        }

        /// <summary>
        /// Slides in to startPos with an in-out ease, or out to outsidePos with an ease-in; both
        /// positions come from SetTelevisionStart, so this must not run before the eighth Update.
        /// </summary>
        private void MoveTelevision(ref TelevisionSelector tv, bool insideScreen, float positioningTime, bool playSound = true)
        {
            if (insideScreen)
            {
                tweensToCancel.Add(LeanTween.move(tv.television, tv.startPos, positioningTime).setEaseInOutSine());
            }
            else
            {
                tweensToCancel.Add(LeanTween.move(tv.television, tv.outsidePos, positioningTime).setEaseInSine());
            }

            if (playSound)
            {
                SoundManager.PlayRandomSound(onPanelsMovingSound);
            }
        }

        /// <summary>
        /// Non-selected televisions leave first, in the order middle, right, left, with a pause
        /// after each, and only the first to leave plays a sound; the selected one leaves last.
        /// Televisions are compared by GameObject name, so the three need distinct names.
        /// </summary>
        IEnumerator HideTelevisions(bool liftCarl, float positioningTime, float waitingTime, bool goesToMinigames = false)
        {
            if (!goesToMinigames)
            {
                cityButton.GetComponent<Button>().interactable = false;
            }

            WaitForSeconds wfs = new WaitForSeconds(waitingTime);
            // With no television chosen, left is treated as the selected one, so middle and right
            // leave in the loop and left leaves last; each still moves exactly once.
            if (!liftCarl)
            {
                televisionSelected = televisionLeft;
            }
            else if (!goesToMinigames)
            {
                SetGoBackButton(false, 2f);
            }
            if (!goesToMinigames)
            {
                yield return wfs;
                bool playSound = true;
                if (!televisionMiddle.television.name.Equals(televisionSelected.television.name))
                {
                    MoveTelevision(ref televisionMiddle, false, positioningTime, playSound);
                    playSound = false;
                    yield return wfs;
                }

                if (!televisionRight.television.name.Equals(televisionSelected.television.name))
                {
                    MoveTelevision(ref televisionRight, false, positioningTime, playSound);
                    playSound = false;
                    yield return wfs;
                }

                if (!televisionLeft.television.name.Equals(televisionSelected.television.name))
                {
                    MoveTelevision(ref televisionLeft, false, positioningTime, false);
                    yield return wfs;
                }

                MoveTelevision(ref televisionSelected, false, positioningTime, false);

                // On the lift path both selections are set, so further taps only count toward the
                // skip; on the return path, MovePanelsToStartPosition clears the flag again at
                // once.
                isInteractable = true;
            }
            else
            {
                // Minigame exit: all three televisions leave without name checks, and the
                // coroutine ends here, skipping both the lift and the panel return.
                MoveTelevision(ref televisionMiddle, false, positioningTime);
                yield return wfs;
                MoveTelevision(ref televisionRight, false, positioningTime, false);
                yield return wfs;
                MoveTelevision(ref televisionLeft, false, positioningTime, false);
                yield break;
            }

            if (liftCarl)
            {
                HideCityButton();
                yield return LiftCar();
            }
            else
            {
                // Cleared before the panels return; MovePanelsToStartPosition clears
                // panelSelected, so the next tap is handled as a panel choice.
                televisionSelected = null;

                yield return MovePanelsToStartPosition(panelsComebackWaitingTime);
            }
        }

        /// <summary>
        /// Same 0.2 s delay, move and tilt as LiftCar, but the completion goes through
        /// onCompleteCallback and no lift sound plays.
        /// </summary>
        private IEnumerator LiftCarlCR()
        {
            yield return new WaitForSeconds(.2f);

            onCompleteCallback = CarlOnAir;

            tweensToCancel.Add(LeanTween.move(carl, centerPosition.position, 1.5f).setEaseInOutSine().setOnComplete(onCompleteCallback));
            tweensToCancel.Add(LeanTween.rotateZ(carl, transform.eulerAngles.z - 3.5f, 1.5f).setEaseInOutSine());
        }

        /// <summary>
        /// After the frame ends, CancelTweens stops every tracked tween, including the loops
        /// CarlOnAir just added. It then starts a 0.6 s tilt loop, a 4 s X loop and a single 0.5
        /// rise on Y over 3 s. After waitingTime, the masker grows to colorMaskerTargetScale over
        /// colorMaskerTime, and ChangeCarlOnAir runs when it ends.
        /// </summary>
        private IEnumerator FillCarlWithColor(float waitingTime)
        {
            yield return new WaitForEndOfFrame();
            if (tweensToCancel == null)
            {
                tweensToCancel = new List<LTDescr>();
            }
            CancelTweens();
            tweensToCancel.Add(LeanTween.rotateZ(carl, carl.transform.eulerAngles.z + 3.5f, .6f).setLoopPingPong(-1).setEaseInOutSine());
            tweensToCancel.Add(LeanTween.moveLocalX(carl, carl.transform.localPosition.x - .3f, 4).setEaseInOutSine().setLoopPingPong(-1));
            tweensToCancel.Add(LeanTween.moveLocalY(carl, carl.transform.localPosition.y + .5f, 3).setEaseInOutSine());
            yield return new WaitForSeconds(waitingTime);
            tweensToCancel.Add(LeanTween.scale(carlColorMasker.gameObject, Vectors.One * colorMaskerTargetScale, colorMaskerTime).setOnComplete(ChangeCarlOnAir));
            yield return null;
        }

        /// <summary>
        /// Waits the given time and stops tracked tweens, then reparents platformNotInteractable
        /// under the platform so it rises with it. The platform moves to local Y 10 over 6 s, and
        /// the next scene loads 2 s into the lift unless the tap skip already started a load.
        /// </summary>
        private IEnumerator LiftPlatformAfterTimeAndLoadNewScene(float time)
        {
            yield return new WaitForSeconds(time);

            CancelTweens();

            platformNotInteractable.parent = platformParent.transform;
            SoundManager.PlaySound(onPlatformAscendsSound);
            LeanTween.moveLocalY(platformParent, 10f, 6f).setEaseInSine();

            yield return new WaitForSeconds(2f);

            if (!isLoadingScene)
            {
                Singleton<ScenesManager>.Instance.FadeAndLoadScene("Test");
                isLoadingScene = true;
            }
        }

        #endregion localStuff
    }
}
