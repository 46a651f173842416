/*
 * Runs the fireworks minigame as a state machine. Start resolves references, loads sounds, moves
 * the explosion button to X 115 and makes the spawners pulse. Update waits for two placed
 * dynamites, slides the button back to its saved X, then waits for the firework cap to send the
 * spawners and button away. ExploteEverything tweens the spawners and the button off; when the
 * button's tween completes, the DynamitePooler explodes everything and the state becomes
 * exploding. After a fixed wait the exploded state ends the level event and loads the road scene.
 */
using UnityEngine;
using EvraLio.Functions;


public class DestroyerSceneController : MonoBehaviour
{
    /// <summary>
    /// Update moves from noDynamiteInScene through movingDynamiteExploder to placingDynamite.
    /// Exploding is entered only from the tween callback in ButtonOutsideAndExplode, and exploded
    /// follows once the wait runs out.
    /// </summary>
    public enum DestroyerState
    {
        noDynamiteInScene,
        movingDynamiteExploder,
        placingDynamite,
        exploding,
        exploded
    }

    [HeaderAttribute("Scene Controller")]
    public DestroyerState destroyerState = DestroyerState.noDynamiteInScene;
    public DynamitePooler dynamitePooler;
    public PlaceObjectInScreenSpace explosionButton;
    public Transform spawnersParent;

    /// <summary>
    /// This count also decides when placingDynamite sends the spawners away. DynamiteSpawned uses
    /// it to decide whether a grabbed dynamite's placement flag is cleared.
    /// </summary>
    [RangeAttribute(3,10)]
    public int maxNumberOfFireworks = 8;
    /// <summary>
    /// The button's X and Y as read in Start, before it is moved; the slide in
    /// movingDynamiteExploder ends at this point.
    /// </summary>
    private Vector2 startingDynamitePosition;
    /// <summary>
    /// The amount timer climbs per second during the slide, so the slide lasts 1 / speed seconds;
    /// at the default 5 that is 0.2 s.
    /// </summary>
    public float dynamitePositioningSpeed = 5f;
    /// <summary>
    /// Shared by movingDynamiteExploder and exploding. It is reset to 0 when the slide finishes, so
    /// the post-explosion wait counts from zero.
    /// </summary>
    private float timer;
    /// <summary>
    /// The default curve runs from 1 at time 0 down to 0 at time 1. Its value is what Update maps
    /// onto the range between startingDynamitePosition.x and 115.
    /// </summary>
    public AnimationCurve dynamitePositioningCurve = AnimationCurve.EaseInOut(0, 1, 1, 0);
    
    /// <summary>
    /// Seconds spent in the exploding state before switching to exploded.
    /// </summary>
    public float timeToWaitAfterExplodedBeforeLoadNewScene = 5;
    public float timeToShowTutorial = 5;
    DestroyerPlatforms platforms;

    /// <summary>
    /// Sound keys for SoundManager, loaded in Start and unloaded in OnDestroy. The drop arrays and
    /// the explode array are also read by DynamiteSpawned.
    /// </summary>
    [HeaderAttribute("Sounds")]
    //sounds to play
    public string[] dropFireworkOnStructureSounds;
    public string[] dropFireworkOutsideStructureSounds;
    public string[] explodeFireworkSounds;
    public string[] whistleSounds;
    public string[] platformTouchedGroundSounds;

    //Internal use
    bool fireworksOutside = false;
    /// <summary>
    /// Set the first time a touch lands on a spawner collider during noDynamiteInScene. Once it is
    /// true, the per-touch check is skipped.
    /// </summary>
    bool firstFireworkTouched = false;

    /// <summary>
    /// GetComponents has to run first, because the lines below read explosionButton and
    /// spawnersParent, which may only be filled in there.
    /// </summary>
    void Start()
    {
        GetComponents();
        LoadSounds();
        FirebaseManager.StartMinigameLevel("minigame_fireworks", true);

        //place explode button outside
        startingDynamitePosition.x = explosionButton.GetXPosition();
        startingDynamitePosition.y = explosionButton.GetYPosition();

        // Only X changes here; Y keeps its value. UpdatePosition applies the new X straight away
        // instead of waiting for the component.
        explosionButton.SetXPosition(115);
        explosionButton.UpdatePosition();

        //start tution by animating spawners
        for(int i = 0; i < spawnersParent.transform.childCount; i++)
        {
            // Only children carrying an InteractableObjectSpawner pulse. Each one scales between
            // its current size and 10% larger over one second, ping-ponging with no loop limit.
            if(spawnersParent.transform.GetChild(i).GetComponent<InteractableObjectSpawner>())
            {
                CCTween.Launch(LeanTween.scale(spawnersParent.transform.GetChild(i).gameObject, spawnersParent.transform.GetChild(i).transform.localScale * 1.1f, 1).setEaseInOutSine().setLoopPingPong());
             }
        }
    }

    void Update()
    {
        switch (destroyerState)
        {
            case DestroyerState.noDynamiteInScene:
                // Every current touch is tested with a 2D point overlap, but only until the first
                // touch hits a spawner.
                if(!firstFireworkTouched && TouchManager.Instance != null && TouchManager.Instance.NumberOfTouches > 0)
                {
                    for(int i = 0; i < TouchManager.Instance.NumberOfTouches; i++)
                    {
                        Collider2D col = Physics2D.OverlapPoint(TouchManager.Instance.currentTouches[i].touchPos);
                        if (col != null && col.GetComponent<InteractableObjectSpawner>() != null)
                        {
                            firstFireworkTouched = true;
                            break;
                        }
                    }
                }

                //tution is over when have 2 dynamites placed on scene
                if (dynamitePooler.dynamiteSpawns.Count >= 2  && dynamitePooler.dynamiteSpawns[1].dynamitePlaced)
                {
                    //start the dynamite exploder tween animation here
                    destroyerState = DestroyerState.movingDynamiteExploder;
                }
                break;

            case DestroyerState.movingDynamiteExploder:
                // Example: with dynamitePositioningSpeed 5 at 60 frames per second, timer grows by
                // about 0.083 per frame and reaches 1 after about 12 frames.
                if(timer < 1)
                {
                    timer += dynamitePositioningSpeed * Time.deltaTime;
                    float dynamiteYPos = dynamitePositioningCurve.Evaluate(timer);
                    // The curve value goes to TransformValueInNewRange with 0..1 as the source
                    // range and startingDynamitePosition.x and 115 as the target. The result
                    // becomes the button's X.
                    explosionButton.SetXPosition(ELLEDEX.Functions.Math.TransformValueInNewRange(dynamiteYPos, 0, 1, startingDynamitePosition.x, 115));
                }
                else
                {
                    // Both axes snap to the saved position, so the slide ends exactly there
                    // whatever the last curve step produced. Timer is then cleared for the
                    // exploding wait.
                    explosionButton.SetXPosition(startingDynamitePosition.x);
                    explosionButton.SetYPosition(startingDynamitePosition.y);
                    timer = 0;
                    destroyerState = DestroyerState.placingDynamite;
                }
                break;

            case DestroyerState.placingDynamite:
                // fireworksOutside makes this block run at most once. ExploteEverything also reads
                // it, so the spawners are not tweened away a second time.
                if (!fireworksOutside)
                {
                    // Example: with maxNumberOfFireworks 8, the eighth dynamite in the pooler's
                    // list triggers this. The spawners leave with a 0.2 s stagger, and the button
                    // slides from its current X to 50 over 1.2 s after a 0.65 s delay.
                    if (dynamitePooler.dynamiteSpawns.Count >= maxNumberOfFireworks)
                    {
                        TweenFireworksOutside(0.2f);

                        float explosionPos = explosionButton.GetXPosition();
                        TweenObjectPosition(explosionButton, false, explosionPos, 50, 1.2f, LeanTweenType.easeInOutSine, 0.65f);
                        fireworksOutside = true;
                    }
                }
                break;

            case DestroyerState.exploding:
                // Counts seconds since entering exploding; with the default of 5, the explosions
                // get about five seconds before the scene changes.
                timer += Time.deltaTime;
                if(timer > timeToWaitAfterExplodedBeforeLoadNewScene)
                {
                    destroyerState = DestroyerState.exploded;
                }
                break;

            case DestroyerState.exploded:
                // Reports the minigame as finished to FirebaseManager, then asks CCScenesManager
                // to load the road scene.
                FirebaseManager.EndMinigameLevel(LogEventCallback.Finished, false);
                CCScenesManager.LoadRoadScene();
                break;
        }
    }

    void OnDestroy()
    {
        // Pairs with LoadSounds in Start, so the same five arrays are released when the controller
        // is destroyed.
        UnloadSounds();
    }

    /// <summary>
    /// A public entry that loads the road scene directly, without the FirebaseManager end call made
    /// by the exploded state.
    /// </summary>
    public void LoadRoadScene()
    {
        CCScenesManager.LoadRoadScene();
    }

    /// <summary>
    /// Starts the final sequence. If the spawners are still in place, they move to the "Carl"
    /// sorting layer, tween to Y 135 and 20 to the right, and the button waits 1 s before leaving.
    /// If placingDynamite already sent them away, the button leaves at once. Both paths end in
    /// ButtonOutsideAndExplode.
    /// </summary>
    public void ExploteEverything()
    {
        if (!fireworksOutside)
        {
            //order screenSpriteRenderer by sortlinggroup to show dynamiteSpawned behind spawners
            var allSpawners = spawnersParent.GetComponentsInChildren<InteractableObjectSpawner>();
            foreach (var spawner in allSpawners)
            {
                // Every spawner found here must have a SpriteRenderer on the same object, or this
                // line throws.
                spawner.GetComponent<SpriteRenderer>().sortingLayerName = "Carl";
            }
            TweenFireworksOutside(0.2f, 135, 20);
            ButtonOutsideAndExplode(0.75f, 1);
        } 
        else
        {
            //already outside, tp buttonoutside and explode
            ButtonOutsideAndExplode(0.75f, 0);
        }
    }

    /// <summary>
    /// Disables every spawner under spawnersParent. Those with a PlaceObjectInScreenSpace tween
    /// over one second to finalAbsoluteYPos, an absolute value, and to their own X plus
    /// finalXSumPos. Example: delaySumTime 0.2 with four movable spawners gives start delays of 0,
    /// 0.2, 0.4 and 0.6 s.
    /// </summary>
    public void TweenFireworksOutside(float delaySumTime, float finalAbsoluteYPos = -35, float finalXSumPos = 0, System.Action callback = null)
    {
        //stop pingpong animation
        PingPongRotationInRandomTime ppPivot = spawnersParent.GetComponent<PingPongRotationInRandomTime>();
        if (ppPivot)
        {
            ppPivot.animate = false;
        }

        //call animation to place firework outside and disable interactability
        InteractableObjectSpawner[] spawners = spawnersParent.GetComponentsInChildren<InteractableObjectSpawner>();
        foreach (var spawner in spawners)
        {
            // Both flags are cleared, so the spawners neither create new dynamite nor respond to
            // touch.
            spawner.allowSpawner = false;
            spawner.IsInteractable = false;
        }

        float delay = 0;
        for (int i = 0; i < spawners.Length; i++)
        {
            PlaceObjectInScreenSpace p = spawners[i].GetComponent<PlaceObjectInScreenSpace>();
            if (p)
            {
                float axisY = p.GetYPosition();
                float axisX = p.GetXPosition();

                p.enabled = true;
                // The optional callback goes only to the last spawner in the array, and it is
                // attached to both that spawner's Y and X tweens.
                System.Action finalCallback = ((i == spawners.Length - 1) ? callback : null);
                TweenObjectPosition(p, true, axisY, finalAbsoluteYPos, 1, LeanTweenType.easeInOutSine, delay, finalCallback);
                TweenObjectPosition(p, false, axisX, axisX + finalXSumPos, 1, LeanTweenType.easeInOutSine, delay, finalCallback);

                // The stagger grows only for spawners that were actually tweened, so skipped ones
                // leave no gap.
                delay += delaySumTime;
            }
        }
    }

    /// <summary>
    /// Plays one whistle now and others at 0.5 s and 1.25 s, then moves the button's Y to -30 over
    /// the given time after the given delay. When that tween completes, the button component is
    /// disabled, the pooler explodes every placed dynamite, and the state becomes exploding, which
    /// starts the countdown to the scene change.
    /// </summary>
    void ButtonOutsideAndExplode(float time, float delay)
    {
        float buttonYPos = explosionButton.GetYPosition();
        SoundManager.PlayRandomSound(whistleSounds);
        SoundManager.PlayRandomSoundWithDelay(whistleSounds, 0.5f, true);
        SoundManager.PlayRandomSoundWithDelay(whistleSounds, 1.25f, true);
        explosionButton.enabled = true;
        TweenObjectPosition(explosionButton, true, buttonYPos, -30, time, LeanTweenType.easeInOutSine, delay, () =>
        {
            explosionButton.enabled = false; //tween outside and explode
            dynamitePooler.ExplodeAll();
            destroyerState = DestroyerState.exploding; //state to change scene
        });
    }

    /// <summary>
    /// Loads all five sound arrays; UnloadSounds releases the same five, in a different order.
    /// </summary>
    private void LoadSounds()
    {
        //load al sounds
        SoundManager.LoadSounds(dropFireworkOnStructureSounds);
        SoundManager.LoadSounds(dropFireworkOutsideStructureSounds);
        SoundManager.LoadSounds(explodeFireworkSounds);
        SoundManager.LoadSounds(platformTouchedGroundSounds);
        SoundManager.LoadSounds(whistleSounds);
    }

    private void UnloadSounds()
    {
        SoundManager.UnloadSounds(dropFireworkOnStructureSounds);
        SoundManager.UnloadSounds(dropFireworkOutsideStructureSounds);
        SoundManager.UnloadSounds(platformTouchedGroundSounds);
        SoundManager.UnloadSounds(explodeFireworkSounds);
        SoundManager.UnloadSounds(whistleSounds);
    }

    /// <summary>
    /// Tweens one screen-space axis of objectToPlace from startingPos to finalPos. Each value is
    /// written through SetYPosition when verticalMovement is true, otherwise through SetXPosition.
    /// With a callback, the tween is handed to CCTween.Launch along with it; without one, the
    /// LeanTween runs on its own. Both branches build the same tween.
    /// </summary>
    void TweenObjectPosition(PlaceObjectInScreenSpace objectToPlace, bool verticalMovement, float startingPos, float finalPos, 
        float duration, LeanTweenType easeType, float delay = 0, System.Action callbackAction = null)
    {
        if (callbackAction != null)
        {
            CCTween.Launch(LeanTween.value(objectToPlace.gameObject, startingPos, finalPos, duration)
            .setOnUpdate((float val) =>
            {
                // Move object Y or X position
                if (verticalMovement)
                {
                    objectToPlace.SetYPosition(val);
                }
                else
                {
                    objectToPlace.SetXPosition(val);
                }
            })
            .setEase(easeType)
            .setDelay(delay), callbackAction); // callback event after tween;
        }
        else
        {
            LeanTween.value(objectToPlace.gameObject, startingPos, finalPos, duration)
            .setOnUpdate((float val) =>
            {
                // Move object Y or X position
                if (verticalMovement)
                {
                    objectToPlace.SetYPosition(val);
                }
                else
                {
                    objectToPlace.SetXPosition(val);
                }
            })
            .setEase(easeType)
            .setDelay(delay);
        }
    }

    /// <summary>
    /// Fills each reference that is not assigned, looking in children first and then across the
    /// whole scene. Only a missing platforms reference is logged as an error. spawnersParent falls
    /// back to the transform of a child DestroyerPlatformRandomSelector, which must exist in that
    /// case or the call throws.
    /// </summary>
    private void GetComponents()
    {
        // find references if null
        if (dynamitePooler == null)
        {
            dynamitePooler = GetComponentInChildren<DynamitePooler>();
            if (dynamitePooler == null)
            {
                dynamitePooler = FindObjectOfType<DynamitePooler>();
            }
        }

        if (platforms == null)
        {
            platforms = GetComponentInChildren<DestroyerPlatforms>();
            if (platforms == null)
            {
                platforms = FindObjectOfType<DestroyerPlatforms>();
            }
            if (platforms == null)
            {
                Debug.LogError("unable to retrieve destroyerPlatforms");
            }
        }

        if (explosionButton == null)
        {
            explosionButton = GetComponentInChildren<PlaceObjectInScreenSpace>();
            if (explosionButton == null)
            {
                explosionButton = FindObjectOfType<PlaceObjectInScreenSpace>();
            }
        }

        if(spawnersParent == null)
        {
            spawnersParent = GetComponentInChildren<DestroyerPlatformRandomSelector>().transform;
        }
    }
}
