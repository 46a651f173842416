using System;
using UnityEngine;

/// <summary>
/// One live instance of T: the first to wake up becomes Instance, then OnAwake runs and the
/// listeners of OnInitializedSingleton and AfterInitCallback are told. A later copy removes itself.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : Singleton<T> {
    public static T Instance { get; private set; }

    public static event Action OnInitializedSingleton;
    public static event Action AfterInitCallback;

    /// <summary>Makes sure an instance exists: the one in the scene, or a new one.</summary>
    public static void Init (Transform parent = null) {
        if (Instance != null) {
            return;
        }

        T existing = FindObjectOfType<T>();
        if (existing != null) {
            SetInstance( existing );
            return;
        }

        GameObject holder = new GameObject( typeof( T ).Name );
        if (parent != null) {
            holder.transform.SetParent( parent );
        }
        holder.AddComponent<T>();
    }

    public static void SetInstance (T instance) {
        Instance = instance;
    }

    protected virtual void Awake () {
        if (Instance != null && Instance != this) {
            Destroy( this );
            return;
        }

        Instance = (T) this;
        OnAwake();

        if (OnInitializedSingleton != null) {
            OnInitializedSingleton();
        }

        if (AfterInitCallback != null) {
            AfterInitCallback();
        }
    }

    protected virtual void OnAwake () { }
}
