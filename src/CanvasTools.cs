/*
 * Base panel for menus. In Awake it finds a child ScrollRect, makes sure a CanvasGroup exists,
 * hooks the close buttons to Close and calls the OnAwake hook. Open resets the scroll, then either
 * shows the panel through UIManager or routes it through the calculator gate. It also registers
 * the panel with BlockingCanvasRoadworksManager and plays a sound. Close removes the panel from
 * that manager, hides it and fires OnPanelClosed. Subclasses extend the panel through OnAwake,
 * OnUpdate, OnPanelOpened and OnPanelClosed.
 */
using ELLEDEX;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class CanvasTools : MonoBehaviour
{
    [HideInInspector] public CanvasGroup canvasGroup;

    [Header("References")]
    public RectTransform parentCanvasTween;
    public Button[] closeButtons;
    public ScrollRect scrollRect;

    public UnityEngine.Events.UnityAction onPanelClosedCallback;

    //-------------------

    private void Awake()
    {
        // The ScrollRect is found at runtime, which replaces any value set in the inspector. It
        // stays null when no child has a ScrollRect.
        scrollRect = GetComponentInChildren<ScrollRect>();

        canvasGroup = GetComponent<CanvasGroup>();
        if (!canvasGroup)
        {
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }

        for (int i = 0; i < closeButtons.Length; i++)
        {
            closeButtons[i].onClick.AddListener(Close);
        }

        OnAwake();
    }

    public void Update()
    {
        OnUpdate();
    }

    public virtual void OnAwake()
    {

    }

    public virtual void OnUpdate()
    {

    }

    public void Open(bool useCalculator, UIManager.CanvasTween tween = UIManager.CanvasTween.none, float outsideScreenValue = -1)
    {
        if (scrollRect)
        {
            // Zeroes the content position only on the axes the ScrollRect scrolls, so the panel
            // always opens at the start of its list.
            var pos = scrollRect.content.GetComponent<RectTransform>().anchoredPosition;
            if (scrollRect.vertical)
            {
                pos.y = 0;
            }
            if (scrollRect.horizontal)
            {
                pos.x = 0;
            }
            scrollRect.content.GetComponent<RectTransform>().anchoredPosition = pos;
        }

        if (useCalculator)
        {
            // With no tween the call passes -1 and ignores outsideScreenValue.
            if (tween == UIManager.CanvasTween.none)
            {
                // In this branch OnPanelOpened is passed to the calculator call instead of being
                // called here.
                UIManager.ParentsVerificationTools.OpenCalculatorAndSetToOpenCanvas(canvasGroup, OnPanelOpened, UIManager.CanvasTween.none, -1);
            }
            else
            {
                UIManager.ParentsVerificationTools.OpenCalculatorAndSetToOpenCanvas(canvasGroup, OnPanelOpened, tween, outsideScreenValue);
            }

        }
        else
        {
            if (tween == UIManager.CanvasTween.none)
            {
                UIManager.Instance.ShowPanel(canvasGroup);
            }
            else
            {
                UIManager.Instance.ShowPanel(canvasGroup, null, tween, outsideScreenValue);
            }

            OnPanelOpened();
        }

        // Registration and the open sound happen right away on both paths, before the calculator
        // has been answered.
        CR.Managers.BlockingCanvasRoadworksManager.AddPanel(canvasGroup);
        if (SoundManager.Settings)
        {
            SoundManager.PlaySound(SoundManager.Settings.OpenMenuButtonSound);
        }
    }

    protected virtual void OnPanelOpened()
    {

    }

    public void Close()
    {
        Close(true);
    }

    /// <summary>
    /// Pass false to hide the panel without firing OnPanelClosed or onPanelClosedCallback.
    /// </summary>
    public void Close(bool callOnPanelClosed)
    {
        CR.Managers.BlockingCanvasRoadworksManager.RemovePanel(canvasGroup);
        if (SoundManager.Settings)
        {
            SoundManager.PlaySound(SoundManager.Settings.CloseMenuButtonSound);
        }

        UIManager.Instance.HidePanel(canvasGroup);

        if (callOnPanelClosed)
            OnPanelClosed();
    }

    public void CloseAfterTime(float time)
    {
        // The closed hook fires at once, and the delayed close passes false so it does not fire
        // twice.
        OnPanelClosed();
        StartCoroutine(CloseAfterTimeCR(time));
    }

    IEnumerator CloseAfterTimeCR(float time)
    {
        yield return new WaitForSeconds(time);
        Close(false);
    }

    protected virtual void OnPanelClosed()
    {
        if (onPanelClosedCallback != null)
        {
            onPanelClosedCallback();
        }
    }

    protected bool UIManagerInstance()
    {
        if (UIManager.Instance == null)
        {
            Debug.LogError("no ui manager instance");
        }
        // Logs an error and returns false when no UIManager instance exists.
        return UIManager.Instance ? true : false;
    }

    public void SetSortingOrder()
    {
        if (GetComponent<Canvas>() != null)
        {
            // Only acts when this object has a Canvas of its own, and then always sets order 10.
            GetComponent<Canvas>().sortingOrder = 10;
        }
    }
}
