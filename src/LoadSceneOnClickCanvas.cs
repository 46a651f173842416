/*
 * Button that, when clicked, logs the configured screen to Firebase, fades to sceneName through
 * the scenes manager, and plays onClickSound.
 */
using UnityEngine;
using UnityEngine.UI;
using ELLEDEX;

[RequireComponent(typeof(Button))]
public class LoadSceneOnClickCanvas : MonoBehaviour
{
    Button button;
    [Header("Scene To Load")]
    public string sceneName = "Test";
    public string onClickSound = "SFX/UI/UI_Return_02";

    [Header("Firebase")]
    public string firebaseScreenToLoadName = string.Empty;
    public ScreenType firebaseScreenToLoadType = ScreenType.Game;

    // Use this for initialization
    void Start()
    {
        button = GetComponent<Button>();

        // Listeners run in the order they were added, so the scene load starts before the sound
        // plays.
        button.onClick.AddListener(LoadScene);
        button.onClick.AddListener(() => { SoundManager.PlaySound(onClickSound); });
    }

    public void LoadScene()
    {
        FirebaseManager.SetCurrentScreen(firebaseScreenToLoadName, firebaseScreenToLoadType);
        Singleton<CCScenesManager>.Instance.FadeAndLoadScene(sceneName);
    }
}
