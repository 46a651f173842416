/*
 * Reports this screen's name and type to FirebaseManager once, when the object starts, so each
 * screen prefab logs its own view.
 */
using UnityEngine;
using Firebase.Analytics;
using ELLEDEX;
/// <summary>
/// Attach to dedicated prefabs for screens from Canvas (for analytics)
/// </summary>

public class SetFirebaseScene : MonoBehaviour
{
    public ScreenType screenType;
    public string screenName = "title_screen";
    // Use this for initialization
    void Start()
    {
        FirebaseManager.SetCurrentScreen(screenName,screenType);
    }
}
