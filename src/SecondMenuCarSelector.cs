/*
 * Runs a menu where the player picks a vehicle and then a map, plays an animated sequence, and
 * then loads the next scene. A touch on one of four panels (OnTouchEnded) stores a car ID in
 * SaveParams and starts MovePanelsDown, which drops the panels and chains into ShowTelevisions. A
 * touch on one of three televisions stores a map ID and starts HideTelevisions. That chains
 * through LiftCar, CarlOnAir, FillCarlWithColor, ChangeCarlOnAir, ReturnCarlToGround and
 * LiftPlatformUp, each started by the previous step's coroutine or tween-completion callback. The
 * isInteractable flag blocks selection touches while steps run, and most tweens are recorded in
 * tweensToCancel so CancelTweens can stop them between steps. The go-back path runs
 * HideTelevisions in reverse mode and returns the panels to their recorded positions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EvraLio.Functions;
using EvraLio.Interfaces;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ELLEDEX;

public class SecondMenuCarSelector : MonoBehaviour, IInteractable
{
    [Header("Firebase")]
    public string sceneEventName = "level_screen";
    /// <summary>
    /// Filled in when a television is chosen, from that television's per-car name list indexed by
    /// the SaveParams carID, and passed to FirebaseManager.StartRoadLevel.
    /// </summary>
    public string modeVehicleEventName = string.Empty;

    [Header("Sounds")]
    public string onPanelTouchedSound = "Test";
    /// <summary>
    /// One entry is picked at random each time the panels or televisions move; these clips are
    /// loaded in LoadSounds and released in UnloadSounds along with the single-clip fields.
    /// </summary>
    public string[] onPanelsMovingSound;
    public string onCarlLiftingSound = "Test";
    public string onCarlTransformingSound = "Test";
    public string onCarlTransformedSound = "Test";
    public string onCarlFallsSound = "Test";
    public string onCarlTouchesGroundSound = "Test";
    public string onPlatformAscendsSound = "Test";

    [Header("Panel Values")]
    public GameObject particlesWhenPanelSelected;
    /// <summary>
    /// Set to the chosen panel GameObject's name on selection; MovePanelsToStartPosition clears
    /// panelSelected but leaves this name as it was.
    /// </summary>
    public string panelSelectedName = "null";
    public float panelsPositioningTime = 1f;
    /// <summary>
    /// Delay between successive panel drops; see MovePanelsDown for a timing example.
    /// </summary>
    public float panelsWaitingTime = 0.25f;
    public float panelsComebackPositioningTime = 1f;
    public float panelsComebackWaitingTime = 0.25f;
    public ShowHidePanel buyFullGamePanel;

    [Header("Panels")]
    public PanelSelector p_foreuse;
    public PanelSelector p_bulldozer;
    public PanelSelector p_pelleteuse;
    public PanelSelector p_grue;
    
    /// <summary>
    /// Filled by InitPanelsWithGameMode in the order foreuse, bulldozer, pelleteuse, grue, and that
    /// order decides which panel drops and rises first.
    /// </summary>
    PanelSelector[] panels;
    [Header("Television Values")]
    public float televisionsPositioningTime = 1f;
    public float televisionsWaitingTime = 0.25f;
    public float televisionsComebackPositioningTime = 0.5f;
    public float televisionsComebackWaitingTime = 0.25f;
    [Header("Televisions")]
    public TelevisionSelector televisionLeft;
    public TelevisionSelector televisionMiddle;
    public TelevisionSelector televisionRight;
    [Header("Carl")]
    public GameObject carl;
    public GameObject defaultVehicle;
    public GameObject platformParent;
    public Transform carlColorMasker;
    /// <summary>
    /// The masker starts at zero scale (Start), grows to this scale over colorMaskerTime in
    /// FillCarlWithColor, then ChangeCarlOnAir sets it to 200 and shrinks it back to zero.
    /// </summary>
    public float colorMaskerTargetScale = 30f;
    public float colorMaskerTime = 2f;
    public GameObject carlTransformationParticles;
    public FollowBezierCurve lightningFollowCurve;
    public Transform centerPosition;
    /// <summary>
    /// Holds CarlOnAir for LiftCarlCR's move tween; the coroutine parameters with the same name
    /// shadow this field.
    /// </summary>
    private Action onCompleteCallback;
    private Vector3 carlStartPosition;
    /// <summary>
    /// Normalized position of the lightning along its Bezier curve, kept between 0.001 and 0.999 by
    /// Update.
    /// </summary>
    private float curvePos = 0.001f;
    public float curveSpeed = 2f;
    /// <summary>
    /// True only from CarlOnAir until ChangeCarlOnAir, while the lightning travels its curve.
    /// </summary>
    private bool renderTrail;
    [Header("Stocked Tweens")]
    public List<LTDescr> tweensToCancel = new List<LTDescr>();
    [Header("Manual Assignations Outside Prefab")]
    public Transform platformNotInteractable;
    public RectTransform goBackButton;
    public RectTransform mainMenuButton;
    /// <summary>
    /// Set once a scene load has been requested, so neither the tap-to-skip path nor the platform
    /// coroutine asks for a second load.
    /// </summary>
    bool isLoadingScene = false;
    /// <summary>
    /// Tap-to-skip state: OnTouchBegan counts taps that land within maxTouchDistanceToSkip world
    /// units of the previous tap, and Update clears the count once skipSceneTimer passes 5 seconds.
    /// </summary>
    float skipSceneTimer = 0;
    int numberOfTouches = 0;
    float maxTouchDistanceToSkip = 5;
    Vector3 lastTouchPos;
    /// <summary>
    /// Null while the player is choosing a panel; set in OnTouchEnded and cleared by
    /// MovePanelsToStartPosition.
    /// </summary>
    PanelSelector panelSelected;
    /// <summary>
    /// Null while the player is choosing a map; set in OnTouchEnded, temporarily set to
    /// televisionLeft by HideTelevisions when going back, then cleared.
    /// </summary>
    TelevisionSelector televisionSelected;
    /// <summary>
    /// Cleared by each step that starts an animation and set again when that step ends;
    /// OnTouchEnded ignores touches while it is false.
    /// </summary>
    [SerializeField]
    private bool isInteractable = true;
    /// <summary>
    /// Update lets one full frame pass, captures the televisions' placement on the second frame,
    /// and only then does its regular work.
    /// </summary>
    bool firstUpdate = true;
    bool secondUpdate = false;
    /// <summary>
    /// Scale each television had when SetTelevisionStart ran; ResetTelevisionScale uses it to undo
    /// a half-finished breathing tween.
    /// </summary>
    private Dictionary<GameObject, Vector3> televisionStartScales = new Dictionary<GameObject, Vector3>();

    public bool IsInteractable { get { return isInteractable; } set { isInteractable = value; } }

    // Use this for initialization
    private void Start()
    {
        // Frees assets that are no longer referenced; the call returns an asynchronous operation
        // that is not awaited here.
        Resources.UnloadUnusedAssets();

        isInteractable = true;
        // Keeps the color masker invisible until FillCarlWithColor grows it.
        carlColorMasker.localScale = Vector3.zero;
        LoadSounds();
        InitPanelsWithGameMode();
        // Fallback landing spot for ReturnCarlToGround when the chosen panel has no carStartPos.
        carlStartPosition = carl.transform.position;

    }

    // Update is called once per frame
    private void Update()
    {
        if (firstUpdate)
        {
            secondUpdate = true;
            firstUpdate = false;
            return;
        }
        else if (secondUpdate)
        {
            // Captured on the second frame, after a frame has run, then each television is pushed
            // off-screen until ShowTelevisions brings it in.
            SetTelevisionStart(ref televisionLeft);
            SetTelevisionStart(ref televisionMiddle);
            SetTelevisionStart(ref televisionRight);
            secondUpdate = false;
            return;
        }

        // The 5-second window counts from when the tap count becomes non-zero; when it expires,
        // both the count and the timer restart from zero.
        if (numberOfTouches > 0)
        {
            skipSceneTimer += Time.deltaTime;
            if (skipSceneTimer > 5) { numberOfTouches = 0; skipSceneTimer = 0; }
        }

        // Once numberOfTouches reaches 4, the scene load is requested directly and the rest of the
        // Carl sequence is skipped; isLoadingScene stops a fifth tap or the platform coroutine
        // from requesting it again.
        if (numberOfTouches > 3 && !isLoadingScene)
        {
            Singleton<CCScenesManager>.Instance.FadeAndLoadScene("Test");
            isLoadingScene = true;
        }

        // Example with curveSpeed 2 at 60 frames per second: curvePos grows by about 0.033 per
        // frame, reaches 0.999 after about 30 frames and jumps back to 0.001, so the lightning
        // loops the curve about twice a second.
        if (renderTrail)
        {
            curvePos += Time.deltaTime * curveSpeed;
            curvePos = Mathf.Clamp(curvePos, 0.001f, 0.999f);
            if (curvePos >= 0.999f) curvePos = 0.001f;
            lightningFollowCurve.position = curvePos;
        }

    }

    private void OnDestroy()
    {
        // Releases the same clips that LoadSounds loaded, so a sound added to one list must be
        // added to the other.
        UnloadSounds();
    }

    /// <summary>
    /// Taps are counted only once both a panel and a television are chosen, which means during the
    /// Carl sequence, and only for touch ID 0.
    /// </summary>
    public void OnTouchBegan()
    {
        if (panelSelected == null || televisionSelected == null) return;
        int touchID = CCTouchInfo.GetCurrentTouchID(transform);
        if (touchID != 0) return;

        // lastTouchPos starts at the world origin, so a first tap more than 5 units from it only
        // sets the reference point; the following close taps then count 1, 2, 3, 4, and any far
        // tap resets the count to zero.
        float touchDistance = Vector3.Distance(CCTouchInfo.GetCurrentTouchPosition(transform, false), lastTouchPos);

        if (!isLoadingScene && touchDistance < maxTouchDistanceToSkip)
        {
            numberOfTouches++;
        }
        else
        {
            numberOfTouches = 0;
        }

        lastTouchPos = CCTouchInfo.GetCurrentTouchPosition(transform, false);
    }

    public void OnTouchFixedUpdate()
    {

    }

    /// <summary>
    /// Handles touch release in two stages: choosing a panel while panelSelected is null, then
    /// choosing a television once a panel is set.
    /// </summary>
    public void OnTouchEnded()
    {
        //Proceed for firebase when panel chosen
        if (!isInteractable) return;

        if (panelSelected == null)
        {
            // Of all colliders under the touch point, the last one in the returned array that
            // carries a SpriteRenderer is used; colliders without one are ignored.
            Collider2D[] colliders = Physics2D.OverlapPointAll(CCTouchInfo.GetCurrentTouchPosition(transform, false));
            Collider2D theCollider = null;

            for (int i = 0; i < colliders.Length; i++)
            {
                if (colliders[i].GetComponent<SpriteRenderer>()) theCollider = colliders[i];
            }

            if (theCollider == null) return;

            for (int i = 0; i < panels.Length; i++)
            {
                if (panels[i].col.Equals(theCollider))
                {
                    // Locked panels keep their collider enabled (see PanelSelector.Init), so
                    // touching one reaches this branch and opens the buy panel instead of
                    // selecting it.
                    if (panels[i].gameModeAvailable)
                    {
                        isInteractable = false;
                        panelSelected = panels[i];
                        panelSelectedName = panels[i].panel.name;

                        // lastCarID is written only while it is still -1, so it keeps the first
                        // car chosen and later choices leave it alone.
                        Singleton<SaveParams>.Instance.carID = panels[i].carID; 
                        if (Singleton<SaveParams>.Instance.lastCarID == -1) Singleton<SaveParams>.Instance.lastCarID = panels[i].carID;
                        SoundManager.PlaySound(onPanelTouchedSound);
                        StartCoroutine(MovePanelsDown(theCollider, panelsWaitingTime));
                    }
                    else if (buyFullGamePanel != null)
                    {
                        buyFullGamePanel.ShowPanel(buyFullGamePanel.panelToShow);
                    }
                }
            }
        }

        //Proceed for firebase when televisions chosen
        if (televisionSelected == null && panelSelected != null)
        {
            // This block also runs in the same call that just chose a panel, because panelSelected
            // is now set; it stops there unless the touch point also lies on a television
            // collider.
            Collider2D[] colliders = Physics2D.OverlapPointAll(CCTouchInfo.GetCurrentTouchPosition(transform, false));
            Collider2D theCollider = null;

            for (int i = 0; i < colliders.Length; i++)
            {
                if (colliders[i].GetComponent<SpriteRenderer>()) theCollider = colliders[i];
            }

            if (theCollider == null) { Debug.Log("No collider touched"); return; }

            // Televisions are matched in the order right, left, middle; a touch on anything else
            // leaves the selection unchanged.
            if (televisionRight.col.Equals(theCollider)) televisionSelected = televisionRight;
            else if (televisionLeft.col.Equals(theCollider)) televisionSelected = televisionLeft;
            else if (televisionMiddle.col.Equals(theCollider)) televisionSelected = televisionMiddle;
            else return;

            // firebaseCarEventsNames needs an entry for every carID that a panel can set.
            modeVehicleEventName = televisionSelected.firebaseCarEventsNames[Singleton<SaveParams>.Instance.carID];
            LeanTween.cancel(televisionSelected.television);
            // Stops the breathing loop that ShowTelevisions started and plays a single shrink to
            // 80% and back as touch feedback.
            tweensToCancel.Add(LeanTween.scale(televisionSelected.television, televisionSelected.television.transform.localScale * 0.8f, 0.25f).setEaseInOutSine().setLoopPingPong(1));

            isInteractable = false;
            Singleton<SaveParams>.Instance.mapID = televisionSelected.mapID;
            if (Singleton<SaveParams>.Instance.lastMapID == -1) Singleton<SaveParams>.Instance.lastMapID = televisionSelected.mapID;
            SoundManager.PlaySound(onPanelTouchedSound);

            FirebaseManager.StartRoadLevel(modeVehicleEventName, LogEventCallback.Finished);
            FirebaseManager.SetCurrentScreen("road", ScreenType.Game);
            // With liftCarl true, HideTelevisions sends the chosen television off last and then
            // lifts Carl.
            StartCoroutine(HideTelevisions(true, televisionsPositioningTime, televisionsWaitingTime));
        }
    }

    /// <summary>
    /// Without a SaveParams instance, availability is set directly; otherwise it is written into
    /// the save data first and read back. Both paths make grue always available and the other three
    /// available only for premium users.
    /// </summary>
    public void InitPanelsWithGameMode()
    {
        if (Singleton<SaveParams>.Instance == null)
        {
            p_grue.gameModeAvailable = true;
            p_foreuse.gameModeAvailable = SaveParams.IsPremiumUser;
            p_bulldozer.gameModeAvailable = SaveParams.IsPremiumUser;
            p_pelleteuse.gameModeAvailable = SaveParams.IsPremiumUser;
        }
        else
        {
            Singleton<SaveParams>.Instance.data.gameMode_grue = true;
            Singleton<SaveParams>.Instance.data.gameMode_foreuse = SaveParams.IsPremiumUser;
            Singleton<SaveParams>.Instance.data.gameMode_bulldozer = SaveParams.IsPremiumUser;
            Singleton<SaveParams>.Instance.data.gameMode_pelleteuse = SaveParams.IsPremiumUser;

            p_foreuse.gameModeAvailable = Singleton<SaveParams>.Instance.data.gameMode_foreuse;
            p_bulldozer.gameModeAvailable = Singleton<SaveParams>.Instance.data.gameMode_bulldozer;
            p_pelleteuse.gameModeAvailable = Singleton<SaveParams>.Instance.data.gameMode_pelleteuse;
            p_grue.gameModeAvailable = Singleton<SaveParams>.Instance.data.gameMode_grue;
        }
        // This array order fixes the order in which panels drop in MovePanelsDown and rise in
        // MovePanelsToStartPosition.
        panels = new PanelSelector[4];
        panels[0] = p_foreuse;
        panels[1] = p_bulldozer;
        panels[2] = p_pelleteuse;
        panels[3] = p_grue;

        for (int i = 0; i < panels.Length; i++)
        {
            // SetStartingScale runs only for panels whose animator is already set; Init may fill
            // in animator afterwards.
            if (panels[i].animator != null) panels[i].animator.SetStartingScale();
            panels[i].Init(panels[i].gameModeAvailable);
        }
    }

    /// <summary>
    /// Another way to start the lift: it cancels tracked tweens first and, unlike LiftCar, plays no
    /// lifting sound.
    /// </summary>
    public void LiftCarl()
    {
        CancelTweens();
        goBackButton.GetComponent<Button>().interactable = false;
        DebugManager.Log("called liftcarl");
        StartCoroutine(LiftCarlCR());
    }

    /// <summary>
    /// Skips the selection entirely. It does nothing while no scene manager exists or a fade is
    /// under way; otherwise it sets both IDs to -1 and goes straight to the platform rise and scene
    /// load.
    /// </summary>
    public void LoadDefaultCarl(Button button)
    {
        if (Singleton<CCScenesManager>.Instance == null || Singleton<CCScenesManager>.Instance.isFading) return;

        button.interactable = false;
        Singleton<SaveParams>.Instance.carID = -1;
        Singleton<SaveParams>.Instance.mapID = -1;
        LiftPlatformUp();
    }

    /// <summary>
    /// Run by HideTelevisions after the chosen television leaves. After 0.2 s, Carl moves to
    /// centerPosition over 1.5 s while tilting 3.5 degrees below this object's Z angle, and
    /// CarlOnAir starts on arrival.
    /// </summary>
    public IEnumerator LiftCar()
    {
        goBackButton.GetComponent<Button>().interactable = false;
        DebugManager.Log("called liftcarl");

        yield return new WaitForSeconds(0.2f);

        tweensToCancel.Add(LeanTween.move(carl, centerPosition.position, 1.5f).setEaseInOutSine().setOnComplete(CarlOnAir));
        tweensToCancel.Add(LeanTween.rotateZ(carl, transform.eulerAngles.z - 3.5f, 1.5f).setEaseInOutSine());

        SoundManager.PlaySound(onCarlLiftingSound);
    }

    /// <summary>
    /// Slides the go-back button out at once and the main menu button in after a 1 s delay, then
    /// sends all televisions off and brings the panels back.
    /// </summary>
    public void GoBackToPanelChoice()
    {
        SetGoBackButton(false, 1, 0);
        SetMainMenuButton(true, 1, 1);

        SoundManager.PlaySound("SFX/UI/UI_Return_02");

        StartCoroutine(HideTelevisions(false, televisionsComebackPositioningTime, televisionsComebackWaitingTime));
    }

    /// <summary>
    /// Records the on-screen positions and scale, then pushes the television and its post 10 units
    /// along their own up axis; that off-screen point becomes outsidePos, the target MoveTelevision
    /// uses when hiding. The PlaceObjectInScreenSpace components are turned off before the
    /// positions are read and changed.
    /// </summary>
    private void SetTelevisionStart(ref TelevisionSelector television)
    {
        television.television.GetComponent<PlaceObjectInScreenSpace>().enabled = false;
        television.post.GetComponent<PlaceObjectInScreenSpace>().enabled = false;

        television.startPos = television.television.transform.position;
        television.postStartPos = television.post.transform.position;
        televisionStartScales[television.television] = television.television.transform.localScale;

        television.television.transform.position += television.television.transform.up * 10f;
        television.post.transform.position += television.post.transform.up * 10f;

        television.outsidePos = television.television.transform.position;
        television.postOutsidePos = television.post.transform.position;
    }

    /// <summary>
    /// Stops every tween on the television and restores its recorded scale. Without this, a
    /// breathing tween cancelled partway (say at 0.95 of the start scale) would make the next 0.9
    /// target 0.855, shrinking the television on each visit; only televisions seen by
    /// SetTelevisionStart are restored.
    /// </summary>
    private void ResetTelevisionScale(GameObject tv)
    {
        LeanTween.cancel(tv);
        Vector3 scale;
        if (televisionStartScales.TryGetValue(tv, out scale)) tv.transform.localScale = scale;
    }

    /// <summary>
    /// Starts the lightning trail and a hovering loop whose durations fall between 2 and 6 seconds
    /// (4 times a random 0.5 to 1.5) with 0.3 units of drift, then begins the color fill.
    /// </summary>
    private void CarlOnAir()
    {
        if (lightningFollowCurve != null)
        {
            lightningFollowCurve.GetComponent<TrailRenderer>().enabled = true;
            GameObject lightningParticles = lightningFollowCurve.GetComponentInChildren<ParticleSystem>(true).gameObject;
            lightningParticles.SetActive(true);
            renderTrail = true;
        }

        float delta = 4;
        float amplitude = 0.3f;

        tweensToCancel.Add(LeanTween.moveLocalX(carl, carl.transform.localPosition.x - amplitude, delta * UnityEngine.Random.Range(0.5f, 1.5f)).setEaseInOutSine().setLoopPingPong(-1));
        tweensToCancel.Add(LeanTween.moveLocalY(carl, carl.transform.localPosition.y - amplitude, delta * UnityEngine.Random.Range(0.5f, 1.5f)).setEaseInOutSine().setLoopPingPong(-1));
        tweensToCancel.Add(LeanTween.rotateZ(carl, transform.eulerAngles.z + 3.5f, delta).setLoopPingPong(-1).setEaseInOutSine());
        // FillCarlWithColor cancels these hover tweens at the end of the frame and starts its own.
        StartCoroutine(FillCarlWithColor(1));

    }

    /// <summary>
    /// Runs when the masker reaches its target scale. It swaps the default vehicle for the chosen
    /// panel's car, sets the masker to 200 and shrinks it to zero over 1 s, and then
    /// ReturnCarlToGround runs.
    /// </summary>
    private void ChangeCarlOnAir()
    {
        CancelTweens();

        carlColorMasker.transform.localScale = Vector3.one * 200f;

        if (lightningFollowCurve != null)
        {
            // autodestruct lets Unity destroy the trail's GameObject once the trail has no points
            // left.
            lightningFollowCurve.GetComponent<TrailRenderer>().autodestruct = true;
            renderTrail = false;
        }

        defaultVehicle.SetActive(false);

        if (carlTransformationParticles != null)
        {
            GameObject particles = Instantiate(carlTransformationParticles);
            Vector3 pos = centerPosition.position;
            pos.z = -4;
            particles.transform.position = pos;
            particles.GetComponent<Renderer>().sortingLayerName = "Carl";
            particles.GetComponent<Renderer>().sortingOrder = 101;
        }
        SoundManager.PlaySound(onCarlTransformedSound);
        panelSelected.carAssigned.SetActive(true);
        tweensToCancel.Add(LeanTween.scale(carlColorMasker.gameObject, Vector3.zero, 1).setEaseInExpo().setEaseInOutSine().setOnComplete(ReturnCarlToGround));



    }

    /// <summary>
    /// Lands on the chosen panel's carStartPos when one is assigned, otherwise where Carl stood at
    /// Start. This move is not tracked in tweensToCancel, and the platform sequence begins when it
    /// completes.
    /// </summary>
    private void ReturnCarlToGround()
    {
        Vector3 returnPos = panelSelected.carStartPos != null ? panelSelected.carStartPos.position : carlStartPosition;
        SoundManager.PlaySoundWithDelay(onCarlTouchesGroundSound, 0.3f, true);
        LeanTween.move(carl, returnPos, 1).setEaseInElastic().setEaseOutBounce().setOnComplete(LiftPlatformUp);
    }

    /// <summary>
    /// Resets disguiseID when SaveParams exists and starts the platform rise after a 1 s wait.
    /// </summary>
    private void LiftPlatformUp()
    {
        if (Singleton<SaveParams>.Instance != null) Singleton<SaveParams>.Instance.disguiseID = 0;
        StartCoroutine(LiftPlatformAfterTimeAndLoadNewScene(1));
    }

    /// <summary>
    /// Slides the button to x 20 to show it or to x -100 to hide it. It becomes clickable as soon
    /// as it starts sliding in and stops being clickable before it slides out.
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

    /// <summary>
    /// Same show and hide behaviour as SetGoBackButton, for the main menu button.
    /// </summary>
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
    /// Cancels each recorded tween by ID and skips null entries, then empties the list so the next
    /// step starts with a fresh registry.
    /// </summary>
    private void CancelTweens()
    {
        for (int i = 0; i < tweensToCancel.Count; i++)
        {
            if (tweensToCancel[i] != null)
                LeanTween.cancel(tweensToCancel[i].id);
        }
        tweensToCancel.Clear();
    }

    #region Sounds
    /// <summary>
    /// Must stay paired with UnloadSounds, which OnDestroy calls.
    /// </summary>
    void LoadSounds()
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

    void UnloadSounds()
    {
        SoundManager.UnloadSound(onPanelTouchedSound, false);
        SoundManager.UnloadSounds(onPanelsMovingSound, false);
        SoundManager.UnloadSound(onCarlLiftingSound, false);
        SoundManager.UnloadSound(onCarlFallsSound, false);
        SoundManager.UnloadSound(onCarlTouchesGroundSound, false);
        SoundManager.UnloadSound(onPlatformAscendsSound, false);
        SoundManager.UnloadSound(onCarlTransformingSound, false);
        SoundManager.UnloadSound(onCarlTransformedSound, false);
    }
    #endregion

    #region Coroutines
    /// <summary>
    /// Pulses the touched panel to 75% scale and back, drops every other panel to local Y -6 one at
    /// a time with the chosen one last, then runs ShowTelevisions. Example with waitSeconds 0.25:
    /// the first other panel starts dropping 0.25 s after the touch, and the chosen panel starts at
    /// 1 s, after three more waits.
    /// </summary>
    IEnumerator MovePanelsDown(Collider2D touchCol, float waitSeconds, Action onCompleteCallback = null)
    {
        isInteractable = false;
        CancelTweens();
        SetMainMenuButton(false, 2, 0);

        for (int i = 0; i < panels.Length; i++)
        {
            if (panels[i].col.Equals(touchCol))
            {
                // When the pulse ends, endAction stops the panel's own beep animation and then
                // calls the optional callback.
                Action endAction = panelSelected.animator.CancelTween;
                endAction += onCompleteCallback;

                tweensToCancel.Add(LeanTween.scale(panelSelected.panel , panelSelected.panel.transform.localScale * 0.75f , 0.2f).setLoopPingPong(1).setEaseInSine().setOnComplete(endAction));
                if (particlesWhenPanelSelected != null)
                    Instantiate(particlesWhenPanelSelected, panelSelected.panel.transform.position , Quaternion.identity);

                yield return new WaitForSeconds(waitSeconds);
                break;
            }
        }
        
        SoundManager.PlayRandomSound(onPanelsMovingSound);
        for (int i = 0; i < panels.Length; i++)
        {
            // Panels are identified by collider, so the touched one is skipped here and dropped
            // after the loop.
            if (!panels[i].col.Equals(touchCol))
            {
                tweensToCancel.Add(LeanTween.moveLocalY(panels[i].panel, -6f, panelsPositioningTime).setEaseInOutSine());
                tweensToCancel.Add(LeanTween.moveLocalY(panels[i].post.gameObject, -6f, panelsPositioningTime).setEaseInOutSine());
                yield return new WaitForSeconds(waitSeconds);
            }
        }

        tweensToCancel.Add(LeanTween.moveLocalY(panelSelected.panel, -6f, panelsPositioningTime).setEaseInOutSine());
        tweensToCancel.Add(LeanTween.moveLocalY(panelSelected.post.gameObject, -6f, panelsPositioningTime).setEaseInOutSine());

        yield return ShowTelevisions();
    }

    /// <summary>
    /// Undoes MovePanelsDown. It clears the panel choice, resets every panel's scale, and restarts
    /// the beep only on available panels. It then raises each panel and post back to its recorded
    /// local Y one at a time and allows touches again after the last wait.
    /// </summary>
    IEnumerator MovePanelsToStartPosition(float waitSeconds, Action onCompleteCallback = null)
    {
        isInteractable = false;
        panelSelected = null;
        SetGoBackButton(false, 1, 0);
        SetMainMenuButton(true, 1, 1);

        for (int i = 0; i < panels.Length; i++)
        {
            panels[i].animator.CancelTween();
            panels[i].animator.transform.localScale = panels[i].animator.startingScale;
            if (panels[i].gameModeAvailable) panels[i].animator.Tween();
        }

        var wfs = new WaitForSeconds(waitSeconds);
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
    /// Sets each screen sprite for the chosen car, restarts the breathing loops from the recorded
    /// scale, and brings the televisions in middle, right, left, with only the middle move playing
    /// a sound. The breathing loops are not added to tweensToCancel, so they run until
    /// ResetTelevisionScale or a selection stops them.
    /// </summary>
    IEnumerator ShowTelevisions()
    {
        SetGoBackButton(true, 2, 0);
        var wfs = new WaitForSeconds(televisionsWaitingTime);
        // screenSpritePerCarID needs an entry for every carID that a panel can set.
        televisionLeft.screenSpriteRenderer.sprite = televisionLeft.screenSpritePerCarID[Singleton<SaveParams>.Instance.carID];
        televisionMiddle.screenSpriteRenderer.sprite = televisionMiddle.screenSpritePerCarID[Singleton<SaveParams>.Instance.carID];
        televisionRight.screenSpriteRenderer.sprite = televisionRight.screenSpritePerCarID[Singleton<SaveParams>.Instance.carID];

        ResetTelevisionScale(televisionLeft.television);
        ResetTelevisionScale(televisionMiddle.television);
        ResetTelevisionScale(televisionRight.television);
        LeanTween.scale(televisionLeft.television, televisionLeft.television.transform.localScale * 0.9f, 1).setEaseInOutSine().setLoopPingPong(-1);
        LeanTween.scale(televisionMiddle.television, televisionMiddle.television.transform.localScale * 0.9f, 1).setEaseInOutSine().setLoopPingPong(-1);
        LeanTween.scale(televisionRight.television, televisionRight.television.transform.localScale * 0.9f, 1).setEaseInOutSine().setLoopPingPong(-1);

        MoveTelevision(ref televisionMiddle, true, televisionsPositioningTime, true);
        yield return wfs;
        MoveTelevision(ref televisionRight, true, televisionsPositioningTime, false);
        yield return wfs;
        MoveTelevision(ref televisionLeft, true, televisionsPositioningTime, false);
        yield return wfs;

        isInteractable = true;
    }

    /// <summary>
    /// Moves the television and its post together toward the points SetTelevisionStart recorded,
    /// easing in and out when coming on screen and easing in when leaving.
    /// </summary>
    private void MoveTelevision(ref TelevisionSelector tv, bool insideScreen, float positioningTime, bool playSound = true)
    {
        if (insideScreen)
        {
            tweensToCancel.Add(LeanTween.move(tv.television, tv.startPos, positioningTime).setEaseInOutSine());
            tweensToCancel.Add(LeanTween.move(tv.post, tv.postStartPos, positioningTime).setEaseInOutSine());
        }
        else
        {
            tweensToCancel.Add(LeanTween.move(tv.television, tv.outsidePos, positioningTime).setEaseInSine());
            tweensToCancel.Add(LeanTween.move(tv.post, tv.postOutsidePos, positioningTime).setEaseInSine());
        }

        if (playSound)
        {
            SoundManager.PlayRandomSound(onPanelsMovingSound);
        }
    }

    /// <summary>
    /// Sends the televisions off one at a time with the selected one last. With liftCarl false,
    /// televisionLeft stands in as the selection so all three still leave, then the selection is
    /// cleared and the panels return; with liftCarl true, Carl is lifted afterwards.
    /// </summary>
    IEnumerator HideTelevisions(bool liftCarl, float positioningTime, float waitingTime)
    {
        var wfs = new WaitForSeconds(waitingTime);
        if (!liftCarl)
        {
            televisionSelected = televisionLeft;
        }
        else
        {
            SetGoBackButton(false, 2, 0);
        }

        yield return wfs;

        // Televisions are compared by GameObject name, so the three need distinct names for only
        // the selected one to be held back.
        if (!televisionMiddle.television.name.Equals(televisionSelected.television.name))
        {
            MoveTelevision(ref televisionMiddle, false, positioningTime, true);
            yield return wfs;
        }
        if (!televisionRight.television.name.Equals(televisionSelected.television.name))
        {
            MoveTelevision(ref televisionRight, false, positioningTime, false);
            yield return wfs;
        }
        if (!televisionLeft.television.name.Equals(televisionSelected.television.name))
        {
            MoveTelevision(ref televisionLeft, false, positioningTime, false);
            yield return wfs;
        }

        MoveTelevision(ref televisionSelected, false, positioningTime, false);

        // Touches are allowed again, but with both a panel and a television chosen OnTouchEnded
        // takes neither branch; from here on only the tap-to-skip counter reacts.
        isInteractable = true;

        if (liftCarl)
        {
            yield return LiftCar();
        }
        else
        {
            televisionSelected = null;
            yield return MovePanelsToStartPosition(panelsComebackWaitingTime);
        }
    }

    /// <summary>
    /// Coroutine behind LiftCarl; it passes CarlOnAir through the onCompleteCallback field as the
    /// move's completion callback.
    /// </summary>
    IEnumerator LiftCarlCR()
    {
        yield return new WaitForSeconds(0.2f);

        onCompleteCallback = CarlOnAir;

        tweensToCancel.Add(LeanTween.move(carl, centerPosition.position, 1.5f).setEaseInOutSine().setOnComplete(onCompleteCallback));
        tweensToCancel.Add(LeanTween.rotateZ(carl, transform.eulerAngles.z - 3.5f, 1.5f).setEaseInOutSine());
    }

    /// <summary>
    /// After the frame ends, it replaces the hover tweens with a faster tilt loop, a slow sideways
    /// loop and a one-off 0.5 unit rise. It then waits waitingTime seconds and grows the masker;
    /// ChangeCarlOnAir fires when the growth finishes.
    /// </summary>
    IEnumerator FillCarlWithColor(float waitingTime)
    {
        yield return new WaitForEndOfFrame();

        CancelTweens();

        tweensToCancel.Add(LeanTween.rotateZ(carl, carl.transform.eulerAngles.z + 3.5f, 0.6f).setLoopPingPong(-1).setEaseInOutSine());
        tweensToCancel.Add(LeanTween.moveLocalX(carl, carl.transform.localPosition.x - 0.3f, 4f).setEaseInOutSine().setLoopPingPong(-1));
        tweensToCancel.Add(LeanTween.moveLocalY(carl, carl.transform.localPosition.y + 0.5f, 3f).setEaseInOutSine());


        yield return new WaitForSeconds(waitingTime);

        tweensToCancel.Add(LeanTween.scale(carlColorMasker.gameObject, Vector3.one * colorMaskerTargetScale, colorMaskerTime).setOnComplete(ChangeCarlOnAir));

        yield return null;
    }

    /// <summary>
    /// Creates the scene manager if none exists, waits, and stops tracked tweens. It parents the
    /// non-interactable platform under the platform so both rise 10 local units over 6 s, then
    /// requests the scene 2 s into the rise; with time 1, the load is requested 3 s after the call.
    /// </summary>
    IEnumerator LiftPlatformAfterTimeAndLoadNewScene(float time)
    {
        if (Singleton<CCScenesManager>.Instance == null)
        {
            Singleton<CCScenesManager>.Init(null);
        }

        yield return new WaitForSeconds(time);

        CancelTweens();

        platformNotInteractable.parent = platformParent.transform;
        SoundManager.PlaySound(onPlatformAscendsSound);
        LeanTween.moveLocalY(platformParent, 10f, 6f).setEaseInSine();


        yield return new WaitForSeconds(2f);

        if (!isLoadingScene)
        {
            Singleton<CCScenesManager>.Instance.FadeAndLoadScene("Test");
            isLoadingScene = true;
        }
    }
    #endregion
}

/// <summary>
/// Per-panel settings and runtime state. Init fills in any missing references from the panel
/// GameObject and records the starting local position that MovePanelsToStartPosition returns to.
/// </summary>
[Serializable]
public class PanelSelector
{
    [Header("Panel Properties")]
    public GameObject panel;
    public SpriteRenderer rend;
    public Sprite spriteUnlocked;
    public Sprite spriteLocked;
    public Collider2D col;
    public Transform post;
    [HideInInspector]
    public BeepScale animator;
    public Vector3 startLocalPosition;
    public Vector3 startLocalEulerAngles;
    [Header("Car")]
    public int carID;
    public GameObject carAssigned;
    public Transform carStartPos;
    public bool gameModeAvailable = true;


    public void Init(bool available)
    {

        if (panel == null) Debug.LogError("Please assign panel to panelselector");
        if (col == null) col = panel.GetComponent<Collider2D>();
        if (rend == null) rend = panel.GetComponent<SpriteRenderer>();
        if (animator == null) animator = ELLEDEX.Functions.ComponentUtility.GetComponentInAll<BeepScale>(panel);
        // The post is found as a child named "Post" under the renderer's transform.
        if (post == null) post = rend.transform.Find("Post");
        startLocalPosition = panel.transform.localPosition;
        startLocalEulerAngles = panel.transform.localEulerAngles;
        // The beep animation is started from here for available panels and from
        // MovePanelsToStartPosition, not at the animator's own start.
        animator.animateOnStart = false;

        if (available)
        {
            col.enabled = true;
            rend.sprite = spriteUnlocked;
            if (animator != null)
            {
                animator.Tween();
            }
        }
        else
        {
            // Locked panels keep their collider enabled so touches still reach OnTouchEnded and
            // can open the buy panel.
            col.enabled = true;
            rend.sprite = spriteLocked;
        }
    }
}
