/*
 * Configurable popup whose sections are filled in by the Set methods before the popup is shown: a
 * title, a character with text, an image with text, two complex buttons, image buttons and text
 * buttons. Each nested serializable class groups the inspector references and default sprites of
 * one section. Each Set method picks sprites, texts and visible children from a type enum, then
 * activates that section. Sections with buttons clear earlier runtime listeners before adding the
 * new action, so a reused popup does not keep callbacks from a previous use. Closing goes through
 * PopupTools and PopupPanelTools, runs the stored close action once and plays the close sound.
 */
using UnityEngine;
using UnityEngine.UI;
using ELLEDEX;
using UnityEngine.Events;
using Constants = ELLEDEX.Constants;

public class PopupPanel : MonoBehaviour
{
    /// <summary>
    /// References for the title row. panelType records the last layout chosen by SetTitleInfo.
    /// </summary>
    [System.Serializable]
    public class TitleInfo
    {
        public enum TitleType
        {
            TextOnly,
            TextAndIcon,
            Stars
        }

        public Image leftImage;
        public Text text;
        public RectTransform stars;

        public TitleType panelType;

        public Sprite defaultSprite;
    }

    /// <summary>
    /// Character image plus text. SetCarlPlusTextPanel picks the sprite from happySprite or
    /// sadSprite.
    /// </summary>
    [System.Serializable]
    public class CarlPlusTextPanel
    {
        public enum CarlPanelType
        {
            Happy,
            Sad
        }

        public GameObject panel;
        public Image carlImage;
        public Text text;

        public CarlPanelType panelType;

        public Sprite happySprite;
        public Sprite sadSprite;
    }

    /// <summary>
    /// SetImagePlusTextPanel uses defaultSprite whenever it gets a null sprite for a layout that
    /// shows an image.
    /// </summary>
    [System.Serializable]
    public class ImagePlusTextPanel
    {
        public enum PanelType
        {
            TextOnly,
            ImageOnly,
            TextAndImage
        }

        public GameObject panel;
        public Image image;
        public Text text;

        public PanelType panelType = PanelType.TextAndImage;

        public Sprite defaultSprite;
    }

    /// <summary>
    /// Two instances exist, complexButton1 and complexButton2, and the first flag of
    /// SetComplexButtonPanel chooses between them.
    /// </summary>
    [System.Serializable]
    public class ComplexButtonPanel
    {
        public GameObject panel;
        public Button button;
        public Image image;
        public Text title;
        public Text body;

        public Sprite defaultSprite;
    }

    /// <summary>
    /// In OneButton mode, SetImageButtonsPanel changes only the accept button.
    /// </summary>
    [System.Serializable]
    public class ImageButtonsPanel
    {
        public enum PanelType
        {
            OneButton,
            TwoButtons,
        }

        public GameObject panel;
        public Button acceptButton;
        public Button cancelButton;

        public PanelType panelType = PanelType.TwoButtons;

        public Sprite defaultAcceptSprite;
        public Sprite defaultCancelSprite;
    }

    [System.Serializable]
    public class TextButtonsPanel
    {
        public enum PanelType
        {
            OneOption,
            AcceptOrCancel,
            AcceptCancelOrLater,
        }

        public GameObject panel;
        public Button acceptButton;
        public Button cancelButton;
        public Button laterButton;

        public PanelType panelType = PanelType.AcceptOrCancel;
    }

    [Header("References")]
    public RectTransform parentCanvas;
    public RectTransform positionCanvas;
    public CanvasGroup canvasGroup;
    public Button[] cancelButtons;

    public GameObject backCoolStuff;
    public GameObject frontCoolStuff;

    public Image waitingMango;

    public RawImage background;
    public RectTransform[] zoomingPanels;
    public UISetHeightDependingOnActivePanels backgroundSizer;
    public VerticalLayoutGroup verticalGroup;

    [Header("Panels")]
    public TitleInfo titleInfo;
    public CarlPlusTextPanel carlPlusTextPanel;
    public ImagePlusTextPanel imagePlusTextPanel;
    public ImageButtonsPanel imageButtonsPanel;
    public ComplexButtonPanel complexButton1;
    public ComplexButtonPanel complexButton2;
    public TextButtonsPanel textButtonsPanel;
    public RectTransform thanksForBuyingSpecialPanel;

    /// <summary>
    /// One-shot action that ClosePopup runs and then clears, so it must be set again before each
    /// close that needs it.
    /// </summary>
    public UnityAction OnPanelCloseAction;

    public bool panelOpen;
    [Header("Tools")]
    public float tweenTime = 0.8f;
    public PopupPanelTools popupPanelTools;

    private void Awake()
    {
        // The parameterless method group resolves to ClosePopup(), so cancel buttons run the
        // stored close action.
        for (int i = 0; i < cancelButtons.Length; i++)
            cancelButtons[i].onClick.AddListener(ClosePopup);

        // All menus are closed and the flag is reset at startup, so the popup starts in the closed
        // state.
        PopupPanelTools.CloseAllMenus();
        panelOpen = false;
    }

    public void ClosePopup(UnityAction onPanelCloseAction)
    {
        // A like panel that is still open is closed first, so its own close handling runs before
        // the popup's.
        if (UIManager.PopupTools.inLikePanel)
            UIManager.PopupTools.LikePanelClosed();

        // The stored action runs here, before the panel closes. The parameterless overload also
        // passes that same delegate on to ClosePanelStatic.
        if (OnPanelCloseAction != null)
            OnPanelCloseAction();

        PopupPanelTools.ClosePanelStatic(onPanelCloseAction);

        // Cleared after use so the next popup does not inherit this action.
        OnPanelCloseAction = null;

        // The close sound is skipped when SoundManager has no Settings object.
        if (SoundManager.Settings)
            SoundManager.PlaySound(SoundManager.Settings.CloseMenuButtonSound);
    }

    public void ClosePopup()
    {
        ClosePopup(OnPanelCloseAction);
    }

    public void ClosePopupWithoutAction()
    {
        ClosePopup((UnityAction)null);
    }

    /// <summary>
    /// Stars ignores textID and sprite and shows only the stars. TextAndIcon uses
    /// titleInfo.defaultSprite when sprite is null. For example, SetTitleInfo(TextOnly, "X") shows
    /// "X" with the icon and stars hidden.
    /// </summary>
    public void SetTitleInfo(TitleInfo.TitleType titleType, string textID, Sprite sprite = null)
    {
        switch (titleType)
        {
            case TitleInfo.TitleType.Stars:
                titleInfo.leftImage.gameObject.SetActive(false);
                titleInfo.text.gameObject.SetActive(false);
                titleInfo.stars.gameObject.SetActive(true);
                break;

            case TitleInfo.TitleType.TextOnly:
                titleInfo.text.text = GetLocTextByID(textID);
                titleInfo.leftImage.gameObject.SetActive(false);
                titleInfo.text.gameObject.SetActive(true);
                titleInfo.stars.gameObject.SetActive(false);
                break;

            case TitleInfo.TitleType.TextAndIcon:
                if (sprite != null)
                    titleInfo.leftImage.sprite = sprite;
                else
                    titleInfo.leftImage.sprite = titleInfo.defaultSprite;

                titleInfo.text.text = GetLocTextByID(textID);
                titleInfo.leftImage.gameObject.SetActive(true);
                titleInfo.text.gameObject.SetActive(true);
                titleInfo.stars.gameObject.SetActive(false);
                break;
        }

        titleInfo.panelType = titleType;
    }

    public void SetCarlPlusTextPanel(CarlPlusTextPanel.CarlPanelType panelType, string textID)
    {
        // Only the sprite depends on the mood; the text and activation are the same for both.
        switch (panelType)
        {
            case CarlPlusTextPanel.CarlPanelType.Happy:
                carlPlusTextPanel.carlImage.sprite = carlPlusTextPanel.happySprite;
                break;

            case CarlPlusTextPanel.CarlPanelType.Sad:
                carlPlusTextPanel.carlImage.sprite = carlPlusTextPanel.sadSprite;
                break;
        }

        carlPlusTextPanel.text.text = GetLocTextByID(textID);
        carlPlusTextPanel.panel.SetActive(true);
    }

    public void SetImagePlusTextPanel(ImagePlusTextPanel.PanelType panelType, string textID, Sprite sprite = null)
    {
        // ImageOnly ignores textID and hides the text, and TextOnly ignores sprite and hides the
        // image. Both layouts with an image fall back to defaultSprite when sprite is null.
        switch (panelType)
        {
            case ImagePlusTextPanel.PanelType.ImageOnly:
                if (sprite != null)
                    imagePlusTextPanel.image.sprite = sprite;
                else
                    imagePlusTextPanel.image.sprite = imagePlusTextPanel.defaultSprite;

                imagePlusTextPanel.image.gameObject.SetActive(true);
                imagePlusTextPanel.text.gameObject.SetActive(false);
                break;

            case ImagePlusTextPanel.PanelType.TextAndImage:
                imagePlusTextPanel.text.text = GetLocTextByID(textID);

                if (sprite != null)
                    imagePlusTextPanel.image.sprite = sprite;
                else
                    imagePlusTextPanel.image.sprite = imagePlusTextPanel.defaultSprite;

                imagePlusTextPanel.image.gameObject.SetActive(true);
                imagePlusTextPanel.text.gameObject.SetActive(true);
                break;

            case ImagePlusTextPanel.PanelType.TextOnly:
                imagePlusTextPanel.text.text = GetLocTextByID(textID);
                imagePlusTextPanel.image.gameObject.SetActive(false);
                imagePlusTextPanel.text.gameObject.SetActive(true);
                break;
        }

        imagePlusTextPanel.panel.SetActive(true);
    }

    public void SetComplexButtonPanel(bool first, string titleId, string bodyTextId, UnityAction onButtonPressed, Sprite sprite = null)
    {
        // first = true fills complexButton1; false fills complexButton2.
        ComplexButtonPanel panel = first ? complexButton1 : complexButton2;

        // A null sprite leaves the old sprite in place but hides the image below, so the sprite
        // argument also decides whether an icon shows.
        if (sprite != null)
            panel.image.sprite = sprite;

        panel.title.text = GetLocTextByID(titleId);
        panel.body.text = GetLocTextByID(bodyTextId);

        // RemoveAllListeners drops only listeners added from code, so inspector-set ones stay, and
        // onButtonPressed becomes the single runtime listener.
        panel.button.onClick.RemoveAllListeners();
        panel.button.onClick.AddListener(onButtonPressed);

        panel.image.gameObject.SetActive(sprite != null);
        panel.body.gameObject.SetActive(true);
        panel.title.gameObject.SetActive(true);

        panel.panel.SetActive(true);
    }

    public void SetImageButtonsPanel(ImageButtonsPanel.PanelType panelType, Sprite acceptSprite, Sprite cancelSprite, UnityAction acceptAction, UnityAction cancelAction = null)
    {
        switch (panelType)
        {
            // The cancel button is neither hidden nor reset here, so it keeps whatever visibility,
            // sprite and listeners it had before.
            case ImageButtonsPanel.PanelType.OneButton:
                if (acceptSprite != null)
                    imageButtonsPanel.acceptButton.image.sprite = acceptSprite;
                else
                    imageButtonsPanel.acceptButton.image.sprite = imageButtonsPanel.defaultAcceptSprite;

                // Listeners are cleared even when acceptAction is null, which leaves the button
                // with no runtime action.
                imageButtonsPanel.acceptButton.onClick.RemoveAllListeners();

                if (acceptAction != null)
                    imageButtonsPanel.acceptButton.onClick.AddListener(acceptAction);
                break;

            case ImageButtonsPanel.PanelType.TwoButtons:
                if (acceptSprite != null)
                    imageButtonsPanel.acceptButton.image.sprite = acceptSprite;
                else
                    imageButtonsPanel.acceptButton.image.sprite = imageButtonsPanel.defaultAcceptSprite;

                imageButtonsPanel.acceptButton.onClick.RemoveAllListeners();

                if (acceptAction != null)
                    imageButtonsPanel.acceptButton.onClick.AddListener(acceptAction);

                if (cancelSprite != null)
                    imageButtonsPanel.cancelButton.image.sprite = cancelSprite;
                else
                    imageButtonsPanel.cancelButton.image.sprite = imageButtonsPanel.defaultCancelSprite;

                imageButtonsPanel.cancelButton.onClick.RemoveAllListeners();

                if (cancelAction != null)
                    imageButtonsPanel.cancelButton.onClick.AddListener(cancelAction);

                break;
        }

        imageButtonsPanel.panel.SetActive(true);
    }

    public void SetTextButtonsPanel(TextButtonsPanel.PanelType panelType, string acceptTextID, UnityAction acceptAction,
        bool withButtonImage = true, string cancelTextID = "", UnityAction cancelAction = null, string laterTextID = "", UnityAction laterAction = null)
    {
        // All three buttons are cleared and re-armed before the switch. An action given for a
        // button that the chosen type hides, such as laterAction with AcceptOrCancel, stays
        // attached but cannot be clicked.
        textButtonsPanel.acceptButton.onClick.RemoveAllListeners();

        if (acceptAction != null)
            textButtonsPanel.acceptButton.onClick.AddListener(acceptAction);

        textButtonsPanel.cancelButton.onClick.RemoveAllListeners();

        if (cancelAction != null)
            textButtonsPanel.cancelButton.onClick.AddListener(cancelAction);

        textButtonsPanel.laterButton.onClick.RemoveAllListeners();

        if (laterAction != null)
            textButtonsPanel.laterButton.onClick.AddListener(laterAction);

        switch (panelType)
        {
            case TextButtonsPanel.PanelType.OneOption:
                // GetComponentInChildren checks the button itself first, then its active children,
                // and takes the first Text it finds.
                textButtonsPanel.acceptButton.GetComponentInChildren<Text>().text = GetLocTextByID(acceptTextID);

                textButtonsPanel.acceptButton.gameObject.SetActive(true);
                textButtonsPanel.cancelButton.gameObject.SetActive(false);
                textButtonsPanel.laterButton.gameObject.SetActive(false);
                break;

            case TextButtonsPanel.PanelType.AcceptOrCancel:
                textButtonsPanel.acceptButton.GetComponentInChildren<Text>().text = GetLocTextByID(acceptTextID);
                textButtonsPanel.cancelButton.GetComponentInChildren<Text>().text = GetLocTextByID(cancelTextID);

                textButtonsPanel.acceptButton.gameObject.SetActive(true);
                textButtonsPanel.cancelButton.gameObject.SetActive(true);
                textButtonsPanel.laterButton.gameObject.SetActive(false);
                break;

            case TextButtonsPanel.PanelType.AcceptCancelOrLater:
                textButtonsPanel.acceptButton.GetComponentInChildren<Text>().text = GetLocTextByID(acceptTextID);
                textButtonsPanel.cancelButton.GetComponentInChildren<Text>().text = GetLocTextByID(cancelTextID);
                textButtonsPanel.laterButton.GetComponentInChildren<Text>().text = GetLocTextByID(laterTextID);

                textButtonsPanel.acceptButton.gameObject.SetActive(true);
                textButtonsPanel.cancelButton.gameObject.SetActive(true);
                textButtonsPanel.laterButton.gameObject.SetActive(true);
                break;
        }

        // Only direct children of the section are checked. Each one that has an Outline gets it
        // switched by withButtonImage, so false turns all of those outlines off.
        for (int i = 0; i < textButtonsPanel.panel.transform.childCount; i++)
        {
            if (textButtonsPanel.panel.transform.GetChild(i).GetComponent<Outline>())
                textButtonsPanel.panel.transform.GetChild(i).GetComponent<Outline>().enabled = withButtonImage;
        }
        
        textButtonsPanel.panel.SetActive(true);
    }

    public void ShowCoolStuff(bool show)
    {
        // Both groups are hidden first, so a call with false leaves them off and a call with true
        // restarts from hidden.
        backCoolStuff.SetActive(false);
        frontCoolStuff.SetActive(false);

        if (!show)
            return;

        backCoolStuff.SetActive(show);
        frontCoolStuff.SetActive(show);

        float startDelay = 0.25f;

        // The back group grows from 0.1 to 1.15 over 0.75 seconds after a 0.2 second delay, then
        // chains to 0.85, 1.15 and 1.0, ending about 1.62 seconds after the call.
        backCoolStuff.GetComponent<RectTransform>().localScale = Constants.Vectors.One * 0.1f;
        Tween.Launch(LeanTween.scale(backCoolStuff, Constants.Vectors.One * 1.15f, 0.75f).setEaseInSine().setDelay(0.2f), () =>
        {
            Tween.Launch(LeanTween.scale(backCoolStuff, Constants.Vectors.One * 0.85f, 0.25f).setEaseOutSine(), () =>
            {
                Tween.Launch(LeanTween.scale(backCoolStuff, Constants.Vectors.One * 1.15f, 0.25f).setEaseInSine(), () =>
                {
                    Tween.Launch(LeanTween.scale(backCoolStuff, Constants.Vectors.One * 1.0f, 0.17f).setEaseInOutSine());
                });
            });
        });

        // Each front child starts 0.2 seconds after the previous one, beginning at 0.25, so the
        // third child starts at 0.65 seconds.
        for (int i = 0; i < frontCoolStuff.transform.childCount; i++)
        {
            GameObject current = frontCoolStuff.transform.GetChild(i).gameObject;

            // The z scale is read before zeroing and used as the uniform target scale that the
            // child grows back to over 2 seconds.
            float startScale = current.transform.localScale.z;
            current.transform.localScale = Constants.Vectors.Zero;

            Vector3 toMove = current.GetComponent<RectTransform>().anchoredPosition;
            // The child drifts 10 units left and 15 up, then back once through the ping-pong loop,
            // while turning 120 degrees around the forward axis.
            toMove.x -= 10;
            toMove.y += 15;

            Tween.Launch(LeanTween.move(current.GetComponent<RectTransform>(), toMove, 0.37f).setEaseInOutSine().setDelay(startDelay).setLoopPingPong(1));
            Tween.Launch(LeanTween.rotateAround(current, Vector3.forward, 120, 0.75f).setEaseInOutSine().setDelay(startDelay));
            Tween.Launch(LeanTween.scale(current.GetComponent<RectTransform>(), Constants.Vectors.One * startScale, 2).setEaseInSine().setEaseOutElastic().setDelay(startDelay));
            // A second drift of the same shape starts 2 seconds after the first and is launched
            // directly through LeanTween rather than through Tween.Launch.
            LeanTween.move(current.GetComponent<RectTransform>(), toMove, 0.37f).setEaseInOutSine().setDelay(startDelay + 2).setLoopPingPong(1);

            startDelay += 0.2f;
        }
    }

    public void SetLayoutVertical()
    {
        // Skipped when verticalGroup is unassigned. Otherwise the group's children are laid out
        // vertically, then horizontally, right away.
        if (verticalGroup)
        {
            verticalGroup.SetLayoutVertical();
            verticalGroup.SetLayoutHorizontal();
        }
    }

    /// <summary>
    /// Returns the ID unchanged, so every Set method shows the string it was given as the displayed
    /// text.
    /// </summary>
    private string GetLocTextByID(string id)
    {
        return id;
    }
}
