/*
 * Runs the fireworks minigame as a state machine driven from Update. It waits until a second
 * firework is placed, slides the explosion button in from X 115, and once the count reaches
 * maxNumberOfFireworks moves the spawners and the button aside. ExploteEverything tweens the
 * spawners away and drops the button; that tween's completion makes the DynamitePooler explode
 * everything and switches to exploding. After timeToWaitAfterExplodedBeforeLoadNewScene seconds
 * the level is ended and the road scene is loaded once. Sounds loaded in Start are unloaded in
 * OnDestroy.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using ELLEDEX;
using ELLEDEX.Functions;
using CR.Managers;

namespace CR
{
    public class DestroyerSceneController : MonoBehaviour
    {
        public enum DestroyerState
        {
            noDynamiteInScene,
            movingDynamiteExploder,
            placingDynamite,
            exploding,
            exploded,
            waitEnd
        }

        [Header("Scene Controller")]
        public DestroyerState destroyerState;
        public DynamitePooler dynamitePooler;
        public PlaceObjectInScreenSpaceCR explosionButton;
        /// <summary>
        /// Holds the button's screen-space position as read in Start, before the button is parked
        /// aside, so the slide and the final snap return it there.
        /// </summary>
        private Vector2 startingDynamitePosition;
        public Transform spawnersParent;

        public float dynamitePositioningSpeed = 5.0f;
        public AnimationCurve dynamitePositioningCurve = AnimationCurve.EaseInOut(0, 1, 1, 0);
        /// <summary>
        /// Lowering this makes placingDynamite send the fireworks aside sooner.
        /// DynamiteSpawned.OnTouchBegan also compares the list count against it.
        /// </summary>
        [Range(3, 10)]
        public int maxNumberOfFireworks = 8;
        public float timeToWaitAfterExplodedBeforeLoadNewScene = 5.0f;
        public float timeToShowTutorial = 5.0f;
        /// <summary>
        /// Shared by two states: it runs up to 1 during the button slide and counts seconds while
        /// exploding. It is reset to 0 when the slide ends, so the later wait starts from zero.
        /// </summary>
        float timer;
        DestroyerPlatforms platforms;
        /// <summary>
        /// Set once the spawners have been moved aside, so placingDynamite does this only once and
        /// ExploteEverything skips moving them again.
        /// </summary>
        bool fireworksOutside = false;
        bool firstFireworkTouched = false;

        [Header("Sounds")]
        public string[] dropFireworkOnStructureSounds;
        public string[] dropFireworkOutsideStructureSounds;
        public string[] explodeFireworkSounds;
        public string[] whistleSounds;
        public string[] platformTouchedGroundSounds;

        void Start()
        {
            GetComponents();
            LoadSounds();

            GaManagerRoadworks.StartMinigameLevel("minigame_fireworks");

            // The position must be read before SetXPosition(115) below, or the recorded start
            // would be the parked position.
            startingDynamitePosition.x = explosionButton.GetXPosition();
            startingDynamitePosition.y = explosionButton.GetYPosition();

            explosionButton.SetXPosition(115);
            explosionButton.UpdatePosition();

            for (int i = 0; i < spawnersParent.transform.childCount; i++)
            {
                if (spawnersParent.transform.GetChild(i).GetComponent<InteractableObjectSpawner>())
                {
                    // Each child carrying an InteractableObjectSpawner pulses to 1.1 times its
                    // scale over one second and back, looping without end (-1).
                    Tween.Launch(LeanTween.scale(spawnersParent.transform.GetChild(i).gameObject, spawnersParent.transform.GetChild(i).transform.localScale * 1.1f, 1).setEaseInOutSine().setLoopPingPong(-1));
                }
            }
        }

        void Update()
        {
            switch (destroyerState)
            {
                case DestroyerState.noDynamiteInScene:
                    // Scans every current touch and stops at the first one whose point hits a
                    // collider carrying an InteractableObjectSpawner.
                    if(!firstFireworkTouched)
                    {
                        if (TouchManagerCR.Instance != null && TouchManagerCR.Instance.NumberOfTouches > 0)
                        {
                            for (int i = 0; i < TouchManagerCR.Instance.NumberOfTouches; i++)
                            {
                                Collider2D col = Physics2D.OverlapPoint(TouchManagerCR.Instance.currentTouches[i].touchPos);

                                if(col != null && col.GetComponent<InteractableObjectSpawner>() != null)
                                {
                                    firstFireworkTouched = true;
                                    break;
                                }
                            }
                        }
                    }

                    // The count check guards the access to index 1. The slide starts only when the
                    // second firework in the list reports dynamitePlaced.
                    if(dynamitePooler.dynamiteSpawns.Count >= 2)
                    {
                        if(dynamitePooler.dynamiteSpawns[1].dynamitePlaced)
                            destroyerState = DestroyerState.movingDynamiteExploder;
                    }
                    break;
                case DestroyerState.movingDynamiteExploder:
                    // With speed 5 the slide lasts about 0.2 seconds. The curve runs from 1 to 0,
                    // so the evaluated value maps through the range from X 115 back towards the
                    // recorded X before the snap below.
                    if (timer < 1)
                    {
                        // xPos
                        timer += dynamitePositioningSpeed * Time.deltaTime;
                        float evaluated = dynamitePositioningCurve.Evaluate(timer);
                        explosionButton.SetXPosition(ELLEDEX.Functions.Math.TransformValueInNewRange(evaluated, 0, 1, startingDynamitePosition.x, 115));
                    }
                    else
                    {
                        // Setting both coordinates directly puts the button exactly at its
                        // recorded start, whatever the last curve step gave. Resetting timer lets
                        // the exploding state reuse it from zero.
                        explosionButton.SetXPosition(startingDynamitePosition.x);
                        explosionButton.SetYPosition(startingDynamitePosition.y);
                        timer = 0;
                        destroyerState = DestroyerState.placingDynamite;
                    }

                    break;
                case DestroyerState.placingDynamite:
                    // When the list reaches the maximum (8 by default), every spawner tweens to Y
                    // -35 with 0.2 s staggering. The button then slides from its current X to 50
                    // over 1.2 s after a 0.65 s delay.
                    if(!fireworksOutside && dynamitePooler.dynamiteSpawns.Count >= maxNumberOfFireworks)
                    {
                        TweenFireworksOutside(0.2f, -35, 0, null);

                        // X
                        float xPos = explosionButton.GetXPosition();
                        TweenObjectPosition(explosionButton, false, xPos, 50, 1.2f, LeanTweenType.easeInOutSine, 0.65f);

                        fireworksOutside = true;
                    }

                    break;
                case DestroyerState.exploding:
                    // Adds frame time from wherever timer stands, normally 0. With the default 5,
                    // the scene ends about five seconds after the button tween completes.
                    timer += Time.deltaTime;

                    if (timer > timeToWaitAfterExplodedBeforeLoadNewScene)
                    {
                        destroyerState = DestroyerState.exploded;
                    }
                    break;

                case DestroyerState.exploded:
                    // On va vers le jeu de base
                    GaManagerRoadworks.EndMinigameLevel(LogEventCallback.Finished, false);
                    Tools.Scenes.LoadRoadScene();
                    destroyerState = DestroyerState.waitEnd;
                    break;
                // waitEnd does nothing, which leaves the controller idle while the new scene
                // loads.
                case DestroyerState.waitEnd:

                    break;
            }
        }

        void OnDestroy()
        {
            UnloadSounds();
        }

        public void LoadRoadScene()
        {
            Tools.Scenes.LoadRoadScene();
        }

        /// <summary>
        /// If the spawners are still in place, they go on the "Carl" sorting layer and tween up to
        /// Y 135 and 20 units right, and the button waits 1 s before moving. Otherwise the button
        /// starts with no delay.
        /// </summary>
        public void ExploteEverything()
        {
            if (!fireworksOutside) // Move them if they're not already outside
            {
                // Bring their parent to top layering order
                InteractableObjectSpawner[] allSpawners = spawnersParent.GetComponentsInChildren<InteractableObjectSpawner>();
                foreach (InteractableObjectSpawner ios in allSpawners)
                {
                    ios.GetComponent<SpriteRenderer>().sortingLayerName = "Carl";
                }

                TweenFireworksOutside(0.2f, 135, 20);

                // Move button down & explode them
                ButtonOutsideAndExplode(0.75f, 1);
            }
            else
            {
                // Move button down & explode them
                ButtonOutsideAndExplode(0.75f, 0);
            }
        }

        /// <summary>
        /// Stops the parent's ping-pong rotation and makes every spawner non-interactable and
        /// unable to spawn. It then tweens each spawner that has a PlaceObjectInScreenSpaceCR to
        /// finalAbsoluteYPos and to its current X plus finalXSumPos. Delays grow by delaySumTime
        /// per tweened spawner; for example, 0.2 gives 0, 0.2, 0.4 and 0.6 s for four spawners.
        /// </summary>
        public void TweenFireworksOutside(float delaySumTime, float finalAbsoluteYPos = -35, float finalXSumPos = 0, System.Action callback = null)
        {
            // Rotation controller?
            PingPongRotationInRandomTime ppr = spawnersParent.GetComponent<PingPongRotationInRandomTime>();
            if(ppr)
            {
                ppr.animate = false;
            }

            // Move the fireworks to be outside the construction
            InteractableObjectSpawner[] allSpawners = spawnersParent.GetComponentsInChildren<InteractableObjectSpawner>();
            foreach (InteractableObjectSpawner ios in allSpawners)
            {
                ios.allowSpawner = false;
                ios.IsInteractable = false;
            }

            float delay = 0;
            for (int i = 0; i < allSpawners.Length; i++)
            {
                PlaceObjectInScreenSpaceCR ios = allSpawners[i].GetComponent<PlaceObjectInScreenSpaceCR>();

                if (ios)
                {
                    float yPos = ios.GetYPosition();
                    float xPos = ios.GetXPosition();
                    ios.enabled = true;
                    // The callback goes only to the last spawner in the array, and only if that
                    // spawner has the placer component. It is passed to both that spawner's X and
                    // Y tweens.
                    System.Action cb = i == allSpawners.Length - 1 ? callback : null;

                    // Y
                    TweenObjectPosition(ios, true, yPos, finalAbsoluteYPos, 1, LeanTweenType.easeInOutSine, delay, cb);

                    // X
                    TweenObjectPosition(ios, false, xPos, xPos + finalXSumPos, 1, LeanTweenType.easeInOutSine, delay, cb);

                    // Only spawners that were actually tweened push the delay forward, so skipped
                    // ones leave no gap in the staggering.
                    delay += delaySumTime;
                }
            }
        }

        /// <summary>
        /// Plays whistles at 0, 0.5 and 1.25 s, then tweens the button's Y to -30 over time seconds
        /// after delay. On completion it disables the button component, sets off every listed
        /// firework and switches to exploding, which starts the wait before the scene change.
        /// </summary>
        private void ButtonOutsideAndExplode(float time, float delay)
        {
            // Y
            float yPos = explosionButton.GetYPosition();
            SoundManager.PlayRandomSound(whistleSounds);
            SoundManager.PlayRandomSoundWithDelay(whistleSounds, 0.5f);
            SoundManager.PlayRandomSoundWithDelay(whistleSounds, 1.25f);
            explosionButton.enabled = true;
            TweenObjectPosition(explosionButton, true, yPos, -30, time, LeanTweenType.easeInOutSine, delay, () =>
            {
                // Disable on complete!
                explosionButton.enabled = false;
                dynamitePooler.ExplodeAll();
                destroyerState = DestroyerState.exploding;
            });
        }

        /// <summary>
        /// Must cover the same five arrays as UnloadSounds, since Start loads them and OnDestroy
        /// releases them.
        /// </summary>
        private void LoadSounds()
        {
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
        /// Tweens one screen coordinate of objectToPlace from startingPos to finalPos, writing each
        /// value to Y when verticalMovement is true and to X otherwise. With a callback, the tween
        /// is handed to Tween.Launch together with that callback. Without one, it is started on
        /// LeanTween directly.
        /// </summary>
        private void TweenObjectPosition(PlaceObjectInScreenSpaceCR objectToPlace, bool verticalMovement,float startingPos ,float finalPos, float duration, LeanTweenType easeType, float delay = 0, System.Action callbackAction = null)
        {
            if (callbackAction != null)
            {
                Tween.Launch(LeanTween.value(objectToPlace.gameObject, startingPos, finalPos, duration).setOnUpdate((float val) =>
                {
                    if (verticalMovement) // Y Axis
                    {
                        objectToPlace.SetYPosition(val);
                    }
                    else // X axis
                    {
                        objectToPlace.SetXPosition(val);
                    }
                }).setEase(easeType).setDelay(delay), callbackAction);
            }
            else
            {
                LeanTween.value(objectToPlace.gameObject, startingPos, finalPos, duration).setOnUpdate((float val) =>
                {
                    if (verticalMovement) // Y Axis
                    {
                        objectToPlace.SetYPosition(val);
                    }
                    else // X axis
                    {
                        objectToPlace.SetXPosition(val);
                    }
                }).setEase(easeType).setDelay(delay);
            }
        }

        private void GetComponents()
        {
            // Fills only references left unassigned in the Inspector, searching this object's
            // children first and then the whole scene.
            if(dynamitePooler == null)
            {
                dynamitePooler = GetComponentInChildren<DynamitePooler>();

                if(dynamitePooler == null)
                {
                    dynamitePooler = FindObjectOfType<DynamitePooler>();
                }
            }

            if(platforms == null)
            {
                platforms = GetComponentInChildren<DestroyerPlatforms>();

                if(platforms == null)
                {
                    platforms = FindObjectOfType<DestroyerPlatforms>();
                }

                if(platforms == null)
                {
                    // Only logs an error; Start carries on with platforms left null.
                    Debug.LogError("unable to retrieve destroyerPlatforms");
                }
            }

            if (explosionButton == null)
            {
                explosionButton = GetComponentInChildren<PlaceObjectInScreenSpaceCR>();

                if (explosionButton == null)
                {
                    explosionButton = FindObjectOfType<PlaceObjectInScreenSpaceCR>();
                }
            }

            if(spawnersParent == null)
            {
                // Falls back to the transform of the DestroyerPlatformRandomSelector below this
                // object, under which the spawners are later searched.
                spawnersParent = GetComponentInChildren<DestroyerPlatformRandomSelector>().transform;
            }
        }
    }
}
