/*
 * Holds debug switches set in the inspector and static logging helpers, each gated on the
 * singleton instance and its flags. It also loads the manager scene when the game starts from a
 * gameplay scene. Start loads that scene additively if it is missing. Update then calls
 * CCScenesManager.Start once that instance exists and, one time only, overwrites its
 * currentSceneName with the scene this object woke in. After every scene load, it rebuilds a
 * delegate list of renderer maskers and the help arrow canvas, and pushes the maskUIRenderers
 * value to them whenever it changes.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DebugManager : Singleton<DebugManager> {
    /// <summary>
    /// When true, OnAwake destroys this component. Destroy is deferred, so the rest of OnAwake
    /// still runs.
    /// </summary>
    public bool destroy;
    public bool maskUIRenderers;
    public bool logDebugMessages;
    public bool logTweenMessages;
    public bool logFirebaseEvents;
    public static bool logInternet;
    public bool drawGizmos = true;

    [Header( "Change CCScenesManager scene name" )]
    public bool assignCustomSceneName = true;
    public string currentSceneName = string.Empty;

    /// <summary>
    /// Rebuilt on every scene load and invoked with the current mask flag.
    /// </summary>
    public Action<bool> onUIRenderersChanged;

    /// <summary>
    /// Set once the manager has been found or started. After that, Update stops trying to start it.
    /// </summary>
    bool scenesManagerInitialized;
    bool lastMaskUIRenderers;

    protected override void OnAwake () {
        if( this.destroy ) {
            Destroy( this );
        }

        // Records the scene this object woke in, for the later push to CCScenesManager.
        this.currentSceneName = SceneManager.GetActiveScene().name;

        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void OnDestroy () {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    void Start () {
        if (Singleton<TouchManager>.Instance == null) {
            Singleton<TouchManager>.Init(null);
        }

        if (Singleton<CCScenesManager>.Instance == null && SceneManager.sceneCount < 2) {
            SceneManager.LoadScene( CCScenesManager.SceneName_ScenesManager, LoadSceneMode.Additive );
        } else if (SceneManager.sceneCount >= 2) {
            this.scenesManagerInitialized = true;
        }
    }

    void Update () {
        if (this.scenesManagerInitialized && Singleton<CCScenesManager>.Instance != null && assignCustomSceneName ) {
            Singleton<CCScenesManager>.Instance.currentSceneName = this.currentSceneName;
            assignCustomSceneName = false;
        }

        // Only the singleton instance reacts, so extra DebugManager objects never fire the
        // callbacks.
        if( Singleton<DebugManager>.Instance != null && Singleton<DebugManager>.Instance.Equals( this ) ) {

            if (this.lastMaskUIRenderers != this.maskUIRenderers) {
                MaskUIRenderers();
            }
        }

        if( this.scenesManagerInitialized ) {
            return;
        }

        // Starts the manager by hand only when the active scene is not the manager scene.
        if( Singleton<CCScenesManager>.Instance != null && !StartingFromCCSceneManager) {
            Singleton<CCScenesManager>.Instance.Start();
            this.scenesManagerInitialized = true;
        }
    }

    void OnSceneLoaded (Scene scene, LoadSceneMode loadMode) {
        if (Singleton<DebugManager>.Instance != this) {
            return;
        }

        // Cleared first so that listeners from unloaded scenes are dropped before the list is
        // rebuilt.
        this.onUIRenderersChanged = null;

        var rendererMaskHolders = FindObjectsOfType<DebugRendererMasker>();
        for (int i = 0; i < rendererMaskHolders.Length; i++) {
            this.onUIRenderersChanged += rendererMaskHolders[i].MaskRenderer;
        }

        var helpArrowCanvas = FindObjectOfType<HelpMovementCanvas>();
        if ((bool) helpArrowCanvas) {
            this.onUIRenderersChanged += helpArrowCanvas.BlockArrow;
        }

        // Flipping the stored value makes the next Update see a difference, call MaskUIRenderers
        // and push the current flag to the new listeners.
        Singleton<DebugManager>.Instance.lastMaskUIRenderers = !Singleton<DebugManager>.Instance.maskUIRenderers;
    }

    public static bool DrawGizmos () {
        bool should = true;
        // Returns false when no instance exists.
        return Singleton<DebugManager>.Instance != null && Singleton<DebugManager>.Instance.drawGizmos == should;
    }

    public static bool LogMessages () {
        bool shouldLog = true;
        return Singleton<DebugManager>.Instance != null && Singleton<DebugManager>.Instance.logDebugMessages == shouldLog;
    }

    public static bool StartingFromCCSceneManager {
        get {
            // True only when an instance exists and the active scene is the manager scene.
            return Singleton<DebugManager>.Instance != null && SceneManager.GetActiveScene().name.Equals( CCScenesManager.SceneName_ScenesManager );
        }
    }

    public static void Log (object message) {
        if( Singleton<DebugManager>.Instance != null && Singleton<DebugManager>.Instance.logDebugMessages) {
            Debug.Log( message );
        }
    }

    public static void LogCanvas (object message) {
        Log( message );
    }

    public static void LogFirebase(object message) {
        if (Singleton<DebugManager>.Instance != null && Singleton<DebugManager>.Instance.logFirebaseEvents) {
            Debug.Log(message);
        }
    }

    public static void Log (object message, UnityEngine.Object context) {
        if( Singleton<DebugManager>.Instance != null && Singleton<DebugManager>.Instance.logDebugMessages ) {
            Debug.Log( message, context );
        }
    }

    /// <summary>
    /// The caller supplies the flag, but an instance must still exist for anything to be logged.
    /// </summary>
    public static void LogCustom(bool log, object message, UnityEngine.Object context) {
        if (Singleton<DebugManager>.Instance != null && log) {
            Debug.Log(message, context);
        }
    }

    public static void LogCustom(bool log, object message) {
        if (Singleton<DebugManager>.Instance != null && log) {
            Debug.Log(message);
        }
    }

    public void MaskUIRenderers () {
        if (this.onUIRenderersChanged != null) {
            // Always passes the singleton's flag, then records it so that Update stops re-firing.
            this.onUIRenderersChanged( Singleton<DebugManager>.Instance.maskUIRenderers );
        }

        this.lastMaskUIRenderers = this.maskUIRenderers;
    }
}
