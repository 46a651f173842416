/*
 * Button that leaves the level for the SecondMenu scene and can slide itself off and back on
 * screen. Start finds the end-game controller under the map generator's end block, records the
 * button's starting x, and hooks up the click only if the scenes manager singleton exists. On
 * click, the button disables itself, resets SaveParams and logs the level screen to Firebase. When
 * the ending animation is not running, it also ends the road level, then fades to the menu.
 */
using EvraLio.Functions;
using UnityEngine;
using UnityEngine.UI;
using ELLEDEX;

[RequireComponent(typeof(Button))]
public class GarageUIButton : MonoBehaviour
{
    Button button;
    [SerializeField]
    private EndGameAnimationController endingController;

    public float startAnchoredXPos = -45.0f;

    // Use this for initialization
    void Start()
    {
        // Requires a MapGenerator2 in the scene whose endBlock has an EndGameAnimationController
        // child.
        endingController = FindObjectOfType<MapGenerator2>().endBlock.GetComponentInChildren<EndGameAnimationController>();

        button = GetComponent<Button>();

        RectTransform rect = GetComponent<RectTransform>();
        // The inspector value is replaced by the actual layout position, which ShowButton slides
        // back to.
        startAnchoredXPos = rect.anchoredPosition.x;
        

        // Without the scenes manager, clicking does nothing from this script.
        if (Singleton<CCScenesManager>.Instance != null)
            button.onClick.AddListener(ButtonClicked);
    }

    // Update is called once per frame
    void Update()
    {

    }

    void ButtonClicked()
    {
        button.interactable = false;
        SaveParams.RestartSaveParams();
        if(endingController.isInEnding)
        {
            FirebaseManager.SetCurrentScreen("level_screen", ScreenType.Menu);
        }
        else
        {
            FirebaseManager.SetCurrentScreen("level_screen", ScreenType.Menu);
            FirebaseManager.EndRoadLevel(LogEventCallback.Return, true);
        }

        Singleton<CCScenesManager>.Instance.FadeAndLoadScene("SecondMenu");
    }

    public void HideButton()
    {
        button.interactable = false;
        RectTransform rect = GetComponent<RectTransform>();

        // Slides from the current x to -200 over one second; interactable is turned off first so
        // the button cannot be pressed mid-slide.
        CCTween.Launch(LeanTween.value(gameObject, rect.anchoredPosition.x, -200.0f, 1f).setEaseInOutSine()
            .setOnUpdate((float val) =>
            {
                Vector2 newPos = rect.anchoredPosition;
                newPos.x = val;
                rect.anchoredPosition = newPos;
            }));
    }

    public void ShowButton()
    {
        RectTransform rect = GetComponent<RectTransform>();

        CCTween.Launch(LeanTween.value(gameObject, rect.anchoredPosition.x, startAnchoredXPos, 1f).setEaseInOutSine()
            .setOnUpdate((float val) =>
            {
                Vector2 newPos = rect.anchoredPosition;
                newPos.x = val;
                rect.anchoredPosition = newPos;
            }));

        // Re-enabled immediately, while the slide back is still running.
        button.interactable = true;
    }

    void InitCCManager()
    {
        Singleton<CCScenesManager>.Init();
    }

    void OnDestroy()
    {
        if (button != null)
        {
            // RemoveAllListeners also removes listeners added by other scripts.
            button.onClick.RemoveAllListeners();
        }
    }
}
