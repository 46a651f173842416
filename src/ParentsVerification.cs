/*
 * Abstract base for a parental check panel, where a subclass decides in IsGoodAnswer whether an
 * entered number passes. Awake registers the instance as UIManager's ParentsVerificator, deferring
 * through the singleton's initialization event when UIManager does not exist yet, and OnDestroy
 * removes that deferred handler. Close buttons route to Cancel, which closes the panel and then
 * fires the one-shot cancel callback.
 */
using ELLEDEX;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using UnityEngine.Events;

public abstract class ParentsVerification : MonoBehaviour
{
    public UnityAction OnGoodAnswerCallback
    {
        get { return onGoodAnswerCallback; }
        set { this.onGoodAnswerCallback = value; }
    }

    public VerificationPanelTools parentsVerificationTools = new VerificationPanelTools();

    public Button[] closeButtons;
    
    private UnityAction onGoodAnswerCallback;
    public UnityAction OnBadAnwerCallback;

    public UnityAction OnClose;
    public UnityAction OnCanceled;

    private System.Action onUIManagerInitialized;

    private void Awake()
    {
        // Registers at once when UIManager exists; otherwise the handler is kept in a field so
        // OnDestroy can unsubscribe it.
        if (UIManager.Instance != null)
        {
            UIManager.Instance.ParentsVerificator = this;
        }
        else
        {
            onUIManagerInitialized = delegate
            {
                UIManager.Instance.ParentsVerificator = this;
            };
            Singleton<UIManager>.OnInitializedSingleton += onUIManagerInitialized;
        }

        if (mainPanel == null)
        {
            // Find looks up a direct child named MainPanel; the cast gives null if that child is
            // missing or is not a RectTransform.
            mainPanel = transform.Find("MainPanel") as RectTransform;
        }

        for (int i = 0; i < closeButtons.Length; i++)
            closeButtons[i].onClick.AddListener(Cancel);
    }

    private void  OnDestroy()
    {
        if (onUIManagerInitialized != null)
        {
            // Removing the handler keeps a destroyed instance from being registered if UIManager
            // initializes later.
            Singleton<UIManager>.OnInitializedSingleton -= onUIManagerInitialized;
            onUIManagerInitialized = null;
        }
    }

    public abstract bool IsGoodAnswer(int result);

    public virtual void Close()
    {
        GAManager.LogReturnEvent("calculator", true, false);

        // OnClose is cleared after it runs, so a caller must set it again for each opening.
        if (OnClose != null)
        {
            OnClose.Invoke();
            OnClose = null;
        }

        UIManager.Instance.HidePanel(GetComponent<CanvasGroup>());
    }

    public void Cancel()
    {
        // Close runs first, so OnClose fires before OnCanceled.
        Close();

        if (OnCanceled != null)
        {
            OnCanceled.Invoke();
            OnCanceled = null;
        }
    }

    [SerializeField]
    internal RectTransform mainPanel;
}
