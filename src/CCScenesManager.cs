/*
 * Runs scene transitions for the game: a persistent manager scene stays loaded while gameplay
 * scenes are loaded additively on top of it, unloaded and swapped behind a full-screen fader
 * canvas. Each public loader starts a coroutine only while isFading is false. A switch then fades
 * in, raises BeforeSceneUnload, unloads the scene named by currentSceneName, shows a fallback
 * camera during the load, activates the new scene, raises AfterSceneLoad and fades back out. On
 * awake it also checks Firebase dependencies and, once they are available, enables analytics and
 * hooks messaging handlers that only log.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using Firebase;

public class CCScenesManager : Singleton<CCScenesManager> {
    /// <summary>
    /// BeforeSceneUnload fires after the fade-in and before the unload. AfterSceneLoad fires once
    /// the new scene is active and the camera is off, before the fade-out.
    /// </summary>
    public static event Action BeforeSceneUnload;
    public static event Action AfterSceneLoad;

    [Header( "References" )]
    public CanvasGroup faderCanvasGroup;

    [SerializeField]
    private Camera cam;

    [SerializeField]
    private SplashscreenAnim splashScreen;

    [SerializeField]
    private CanvasGroup loadingAnimation;

    [Header( "Values" )]
    public bool startWithFading = true;
    public float fadeDuration = 1f;
    public float firstFadeDuration = 2f;

    [Header("Read Only")]
    public string currentSceneName = string.Empty;

    /// <summary>
    /// True for the whole run of Fade. The public loaders drop requests made while it is set; they
    /// do not queue them.
    /// </summary>
    public bool isFading;

    public static bool LoadedFromManagerScene;

    public const string SceneName_ScenesManager = "ScenesManager";
    public const string SceneName_TitleScreen = "MainMenu";
    public const string SceneName_Garage = "SecondMenu";
    public const string SceneName_Road = "Test";
    public const string SceneName_Fireworks = "Destroyer";
    public const string SceneName_Carwash = "Lavomatic";
    public const string SceneName_Pizza = "Pizza";

    /// <summary>
    /// These are build-settings indices for the int overloads and must match the scene order in the
    /// build.
    /// </summary>
    public const int SceneIndex_ScenesManager = 0;
    public const int SceneIndex_Garage = 2;
    public const int SceneIndex_Road = 3;
    public const int SceneIndex_Firework = 4;
    public const int SceneIndex_Carwash = 5;
    public const int SceneIndex_Pizza = 6;

    /// <summary>
    /// Guards the AfterSceneLoad subscription in Start, so that a repeated Start call, such as the
    /// one from DebugManager, does not add a second handler.
    /// </summary>
    bool listenerAdded = false;

    /// <summary>
    /// While this is true, Fade leaves the loading animation alone. Every Fade clears it on
    /// completion.
    /// </summary>
    private bool isFirstFade = true;

    Firebase.DependencyStatus dependencyStatus = Firebase.DependencyStatus.UnavailableOther;

    /// <summary>
    /// The order matters here: the Firebase check comes first, then the scene name is seeded, then
    /// the fader is made opaque, and only then is the title screen load requested.
    /// </summary>
    protected override void OnAwake () {
        isFirstFade = true;

        if (this.cam == null) {
            this.cam = GetComponentInChildren<Camera>();
        }

        this.dependencyStatus = Firebase.FirebaseApp.CheckDependencies();

        if (this.dependencyStatus != Firebase.DependencyStatus.Available) {
            // Re-checks the status after the fix attempt. It initializes Firebase on success and
            // otherwise logs the unresolved status.
            Firebase.FirebaseApp.FixDependenciesAsync().ContinueWith(task => { this.dependencyStatus = Firebase.FirebaseApp.CheckDependencies();
            if (this.dependencyStatus == Firebase.DependencyStatus.Available) {
                this.InitializeFirebase();
            }
            else {
                Debug.LogError("Could not resolve all Firebase dependencies: " + this.dependencyStatus);
            }
        });
        }
        else{
            InitializeFirebase();
        }

        if (!this.listenerAdded) {
            this.currentSceneName = SceneManager.GetActiveScene().name;
        }

        if( this.startWithFading && this.faderCanvasGroup != null ) this.faderCanvasGroup.alpha = 1f;

        if (splashScreen != null) {
            // Handlers run in subscription order. The first starts LoadSceneAdditiveCO, which
            // turns the camera on and runs up to its first yield inside the async load; the second
            // then turns the camera off.
            splashScreen.onSplashScreenFinished += () => {
                Singleton<CCScenesManager>.Instance.LoadSceneAdditive(SceneName_TitleScreen);
            };

            splashScreen.onSplashScreenFinished += () => {
                this.cam.gameObject.SetActive( false );
            };

            this.isFirstFade = false;
        } else {
            // With no splash screen, the title screen load starts immediately during awake.
            Singleton<CCScenesManager>.Instance.LoadSceneAdditive( SceneName_TitleScreen );
            this.isFirstFade = false;
        }
    }

    /// <summary>
    /// Public so that DebugManager can call it when the game started from a gameplay scene. It
    /// resets currentSceneName to the title screen in every case.
    /// </summary>
    public void Start()
    {
        this.currentSceneName = CCScenesManager.SceneName_TitleScreen;
        this.faderCanvasGroup.blocksRaycasts = false;

        if (listenerAdded == false)
        {
            DebugManager.Log("added listener to ccscenesmanager");
            AfterSceneLoad += () =>
            {
                if (Singleton<SaveParams>.Instance != null)
                    Singleton<SaveParams>.Instance.Invoke("SetCarAndCamPos", .05f);
            };
            listenerAdded = true;
        }
    }

    private void InitializeFirebase() {
        // Both messaging handlers subscribed below only write to the Unity log.
        Firebase.Analytics.FirebaseAnalytics.SetAnalyticsCollectionEnabled(true);

        // ADD LISTERNERS -----------------------------------------
        Firebase.Messaging.FirebaseMessaging.MessageReceived += OnMessageReceived;
        Firebase.Messaging.FirebaseMessaging.TokenReceived += OnTokenReceived;
    }

    /// <summary>
    /// Logs the notification title and body if present, then the sender, then every data key and
    /// value pair.
    /// </summary>
    public void OnMessageReceived(object sender, Firebase.Messaging.MessageReceivedEventArgs e) {
        Firebase.Messaging.FirebaseNotification notification = e.Message.Notification;
        if (notification != null)
        {
            UnityEngine.Debug.Log("title: " + notification.Title);
            UnityEngine.Debug.Log("body: " + notification.Body);
        }
        if (e.Message.From.Length > 0)
            UnityEngine.Debug.Log("from: " + e.Message.From);
        if (e.Message.Data.Count > 0) {
            UnityEngine.Debug.Log("data:");
            foreach (System.Collections.Generic.KeyValuePair<string, string> iter in
                     e.Message.Data) {
                UnityEngine.Debug.Log("  " + iter.Key + ": " + iter.Value);
            }
        }
    }

    public void OnTokenReceived(object sender, Firebase.Messaging.TokenReceivedEventArgs token) {
        UnityEngine.Debug.Log("Received Registration Token: " + token.Token);
    }

    // =================================================================================================================
    // #region PUBLIC METHODS

    public static void LoadRoadScene () {
        // Does nothing when no manager instance exists.
        if (Singleton<CCScenesManager>.Instance != null) {
            Singleton<CCScenesManager>.Instance.FadeAndLoadScene( CCScenesManager.SceneName_Road );
        }
    }

    /// <summary>
    /// Loads a scene on top of those already open without unloading anything. An empty name is
    /// ignored, and requests made during a fade are dropped.
    /// </summary>
    public void LoadSceneAdditive (string sceneName) {
        if (sceneName == string.Empty) {
            return;
        }

        if (!this.isFading) {
            StartCoroutine( LoadSceneAdditiveCO( sceneName ));
        }
    }

    public void LoadSceneAdditive (int sceneIndex) {
        if (!this.isFading) {
            StartCoroutine( LoadSceneAdditiveCO( sceneIndex ));
        }
    }

    /// <summary>
    /// Full switch: the scene named by currentSceneName is replaced with the given one.
    /// </summary>
    public void FadeAndLoadScene (string sceneName) {
        if (sceneName == string.Empty) {
            return;
        }

        if (!this.isFading) {
            StartCoroutine( FadeAndSwitchScenes( sceneName ));
        }
    }

    public void FadeAndLoadScene (int sceneIndex) {
        if (!this.isFading) {
            StartCoroutine( FadeAndSwitchScenes( sceneIndex ));
        }
    }

    /// <summary>
    /// Starts without checking isFading, so it can run alongside another fade.
    /// </summary>
    public void FadeOut (float fadeDuration) {
        StartCoroutine( Fade( 0f, fadeDuration ));
    }

    public void FadeOut () {
        StartCoroutine( Fade( 0f, this.fadeDuration ));
    }


    /// <summary>
    /// Replaces the active scene with a fresh load of the road scene. Fading is optional, but
    /// isFading still gates the request.
    /// </summary>
    public void ReloadRoadScene (bool fade = true) {
        if (!this.isFading) {
            StartCoroutine( ReloadRoadSceneCR( fade ));
        }
    }

    // #endregion
    // =================================================================================================================
    // #region COROUTINES
    IEnumerator ReloadRoadSceneCR (bool fade = true) {

        if (fade) {
            yield return StartCoroutine(Fade( 1f, this.fadeDuration  ));
        }

        if (BeforeSceneUnload != null) {
            BeforeSceneUnload();
        }

        // Unloads the active scene, meaning whichever scene LoadSceneAndSetActive last activated,
        // not the one named by currentSceneName.
        yield return SceneManager.UnloadSceneAsync( SceneManager.GetActiveScene().buildIndex );
        // The fallback camera covers the gap between the unload and the load.
        this.cam.gameObject.SetActive(true);

        yield return new WaitForEndOfFrame();

        // The string overload also sets currentSceneName to the road scene.
        yield return StartCoroutine(  LoadSceneAndSetActive( SceneName_Road ));
        this.cam.gameObject.SetActive( false );

        if (CCScenesManager.AfterSceneLoad != null) {
            CCScenesManager.AfterSceneLoad();
        }

        if (fade) {
            yield return StartCoroutine( Fade( 0f, this.fadeDuration ));
        }
    }

    /// <summary>
    /// Every caller in this class uses the default fadeIn and fadeOut, so a switch always fades
    /// both ways.
    /// </summary>
    IEnumerator FadeAndSwitchScenes (string sceneName, bool fadeIn = true, bool fadeOut = true) {
        if (fadeIn) {
            yield return StartCoroutine( Fade( 1f, this.fadeDuration ));
        }

        if (BeforeSceneUnload != null) {
            BeforeSceneUnload();
        }

        // The loop looks for the open scene equal to the one named by currentSceneName, and break
        // stops it after the first match, so at most one scene is unloaded.
        int count = SceneManager.sceneCount;

        DebugManager.Log( "Number of open scenes: " + count );

        for (int i = 0; i < count; i++) {
            if (SceneManager.GetSceneAt( i ).Equals( SceneManager.GetSceneByName( this.currentSceneName ) )) {
                // When the tracked name is the manager scene itself, the manager is kept and the
                // title screen is unloaded by name instead.
                if (this.currentSceneName != SceneName_ScenesManager) {
                    DebugManager.Log( "Unloading Scene: " + SceneManager.GetSceneAt( i ).name );
                    yield return SceneManager.UnloadSceneAsync( SceneManager.GetSceneAt( i ).buildIndex );
                    break;
                } else {
                    yield return SceneManager.UnloadSceneAsync( SceneName_TitleScreen );
                    break;
                }
            }
        }

        this.cam.gameObject.SetActive(true);

        // The camera stays on while this nested coroutine loads and activates the new scene.
        yield return StartCoroutine(  LoadSceneAndSetActive( sceneName ));

        this.cam.gameObject.SetActive(false);

        if (CCScenesManager.AfterSceneLoad != null) {
            CCScenesManager.AfterSceneLoad();
        }

        if (fadeOut) {
            yield return StartCoroutine( Fade( 0f, this.fadeDuration ));
        }
    }
    /// <summary>
    /// Same sequence as the string overload, except the scene is loaded by build index and
    /// currentSceneName is read from the loaded scene.
    /// </summary>
    IEnumerator FadeAndSwitchScenes (int sceneIndex, bool fadeIn = true, bool fadeOut = true) {
        if (fadeIn) {
            yield return StartCoroutine( Fade( 1f, this.fadeDuration ));
        }

        if (BeforeSceneUnload != null) {
            BeforeSceneUnload();
        }

        int count = SceneManager.sceneCount;

        DebugManager.Log( "Number of open scenes: " + count );

        for (int i = 0; i < count; i++) {
            if (SceneManager.GetSceneAt( i ).Equals( SceneManager.GetSceneByName( this.currentSceneName ) )) {
                if (this.currentSceneName != SceneName_ScenesManager) {
                    DebugManager.Log( "Unloading Scene: " + SceneManager.GetSceneAt( i ).name );
                    yield return SceneManager.UnloadSceneAsync( SceneManager.GetSceneAt( i ).buildIndex );
                    break;
                } else {
                    yield return SceneManager.UnloadSceneAsync( SceneName_TitleScreen );
                    break;
                }
            }
        }

        this.cam.gameObject.SetActive(true);

        yield return StartCoroutine(  LoadSceneAndSetActive( sceneIndex ));

        this.cam.gameObject.SetActive(false);

        if (CCScenesManager.AfterSceneLoad != null) {
            CCScenesManager.AfterSceneLoad();
        }

        if (fadeOut) {
            yield return StartCoroutine( Fade( 0f, this.fadeDuration ));
        }
    }

    /// <summary>
    /// No fade-in and no unload happen here: earlier scenes stay open, and only the closing Fade(0)
    /// reveals the result.
    /// </summary>
    IEnumerator LoadSceneAdditiveCO (string sceneName) {
        this.cam.gameObject.SetActive(true);

        yield return StartCoroutine(  LoadSceneAndSetActive( sceneName ));

        this.cam.gameObject.SetActive(false);

        if (CCScenesManager.AfterSceneLoad != null) {
            CCScenesManager.AfterSceneLoad();
        }

        yield return StartCoroutine( Fade( 0f, this.fadeDuration ));
    }

    IEnumerator LoadSceneAdditiveCO (int sceneIndex) {
        this.cam.gameObject.SetActive(true);

        yield return StartCoroutine(  LoadSceneAndSetActive( sceneIndex ));

        this.cam.gameObject.SetActive(false);

        if (CCScenesManager.AfterSceneLoad != null) {
            CCScenesManager.AfterSceneLoad();
        }

        yield return StartCoroutine( Fade( 0f, this.fadeDuration ));
    }

    /// <summary>
    /// The name is recorded before loading, so a failed load still leaves it set.
    /// </summary>
    IEnumerator LoadSceneAndSetActive (string sceneName) {
        this.currentSceneName = sceneName;

        yield return SceneManager.LoadSceneAsync( sceneName, LoadSceneMode.Additive );

        // Assumes an additive load appends the new scene at the end of the open-scene list, so the
        // last index is the scene just loaded.
        Scene newlyLoadedScene = SceneManager.GetSceneAt( SceneManager.sceneCount - 1 );
        SceneManager.SetActiveScene( newlyLoadedScene );

        // Forces a collection right after the swap, while the screen is still covered.
        System.GC.Collect();
    }

    /// <summary>
    /// The name is recorded only after loading, taken from the scene at the last index.
    /// </summary>
    IEnumerator LoadSceneAndSetActive (int sceneIndex) {
        yield return SceneManager.LoadSceneAsync( sceneIndex, LoadSceneMode.Additive );

        Scene newlyLoadedScene = SceneManager.GetSceneAt( SceneManager.sceneCount - 1 );
        this.currentSceneName = newlyLoadedScene.name;

        SceneManager.SetActiveScene( newlyLoadedScene );

        System.GC.Collect();
    }

    IEnumerator FadeNOT (float finalAlpha, float fadeDuration) {
        this.isFading = true;
        this.faderCanvasGroup.blocksRaycasts = true;

        if (finalAlpha <= 0) {
            yield return new WaitForSeconds(1f);
        } else if (finalAlpha > 0.5f && !this.isFirstFade) {
            this.loadingAnimation.gameObject.SetActive(true);
            loadingAnimation.GetComponentInChildren<UIBump>().StartTween();
        }

        float fadeSpeed = Mathf.Abs( this.faderCanvasGroup.alpha - finalAlpha ) / fadeDuration;

        while (!Mathf.Approximately( this.faderCanvasGroup.alpha, finalAlpha )) {
            float alpha = Mathf.MoveTowards( this.faderCanvasGroup.alpha, finalAlpha, fadeSpeed * Time.deltaTime );
            this.faderCanvasGroup.alpha = alpha;

            if (!this.isFirstFade) {
                this.loadingAnimation.alpha = alpha;
            }

            yield return null;
        }

        if (finalAlpha <= 0 && this.isFirstFade) {
            loadingAnimation.GetComponentInChildren<UIBump>().EndTween();
            loadingAnimation.gameObject.SetActive(false);
        }

        if (this.isFirstFade) {
            this.isFirstFade = false;
        }

        this.isFading = false;
        this.faderCanvasGroup.blocksRaycasts = false;
    }

    /// <summary>
    /// Moves alpha toward the target by fadeSpeed * deltaTime each frame until Mathf.Approximately
    /// matches. For example, 0 to 1 at speed 1 and 60 fps steps about 0.0167 per frame and takes
    /// about 60 frames. A canvas already at the target exits at once.
    /// </summary>
    IEnumerator FadeCanvasInternal (CanvasGroup canvas, float finalAlpha, float fadeSpeed) {
        while (!Mathf.Approximately( canvas.alpha, finalAlpha )) {

            float alpha = Mathf.MoveTowards( canvas.alpha, finalAlpha, fadeSpeed * Time.deltaTime );
            canvas.alpha = alpha;

            yield return null;
        }
    }

    /// <summary>
    /// Targets of 0.5 or more cover the screen: the fader goes opaque first, then the loading
    /// animation fades in over it. Lower targets reverse the order after a short pause. With
    /// fadeDuration 1 and isFirstFade false, a full cover therefore takes about 2 s.
    /// </summary>
    IEnumerator Fade (float finalAlpha, float fadeDuration) {
        this.isFading = true;
        this.faderCanvasGroup.blocksRaycasts = true;
        if (finalAlpha >= 0.5f) {
            // Speed is the remaining distance divided by the duration, so each fade lasts
            // fadeDuration whatever its starting alpha. For example, 0.5 to 1 over 1 s gives 0.5
            // per second.
            float fadeSpeed = Mathf.Abs( this.faderCanvasGroup.alpha - finalAlpha ) / fadeDuration;

            yield return FadeCanvasInternal( this.faderCanvasGroup, finalAlpha, fadeSpeed );

            if (!this.isFirstFade) {
                fadeSpeed = Mathf.Abs( this.loadingAnimation.alpha - finalAlpha ) / fadeDuration;
                loadingAnimation.gameObject.SetActive(true);
                loadingAnimation.GetComponentInChildren<UIBump>().StartTween();
                yield return FadeCanvasInternal( loadingAnimation, finalAlpha, fadeSpeed );
            }
        } else {
            // Short pause before the reveal begins.
            yield return new WaitForSeconds( 0.3f );

            float fadeSpeed = Mathf.Abs( loadingAnimation.alpha - finalAlpha ) / fadeDuration;

            if (!this.isFirstFade) {
                yield return FadeCanvasInternal( this.loadingAnimation, finalAlpha, fadeSpeed );

                // The tween is stopped and the object hidden only after the animation has become
                // transparent.
                loadingAnimation.GetComponentInChildren<UIBump>().EndTween();
                loadingAnimation.gameObject.SetActive(false);
            }

            fadeSpeed = Mathf.Abs( this.faderCanvasGroup.alpha - finalAlpha ) / fadeDuration;
            yield return FadeCanvasInternal( this.faderCanvasGroup, finalAlpha, fadeSpeed );
        }

        // Clearing these lets the public loaders accept new requests and lets input through again.
        this.isFirstFade = false;
        this.isFading = false;
        this.faderCanvasGroup.blocksRaycasts = false;
    }

    /// <summary>
    /// Loads the <c>CCSceneManager</c> scene.
    /// Loading additively, so that other scenes are loaded on top of it.
    /// <c>CCSceneManager</c> brings persistent properties to other scenes.
    /// </summary>
    /// <param name="verifyIfAlreadyLoaded">If set to <c>true</c> will check if an instance of <c>CCScenesManager</c> is already loaded before loading it.</param>

    public static void LoadCCScenesManagerScene ( bool verifyIfAlreadyLoaded = true ) {
        if (verifyIfAlreadyLoaded)
        {
            // Loads only when no instance exists and fewer than two scenes are open. The additive
            // mode keeps the current scene loaded.
            if (Singleton<CCScenesManager>.Instance == null && SceneManager.sceneCount < 2) {
                SceneManager.LoadScene( CCScenesManager.SceneName_ScenesManager, LoadSceneMode.Additive );
            }
        } else
        {
            SceneManager.LoadScene(CCScenesManager.SceneName_ScenesManager, LoadSceneMode.Additive);
        }
    }
}
