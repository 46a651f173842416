/*
 * Backs the for-parents screen. Start wires each inspector button array to a handler, then runs
 * the OnStart hook for subclasses and sets the sorting order. Most handlers stop early when
 * UIManagerInstance() reports false, log an analytics click and then hand the action to UIManager;
 * the store and restore handlers skip that check. Opening and closing the panel log analytics
 * start and return events. The leftViaFacebook and leftApp flags let FacebookCR tell, through
 * OnApplicationPause, whether opening the app link took the user out of the app.
 */
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using ELLEDEX.IAP;
using ELLEDEX.Functions;

public class ForParentsBase : CanvasTools
{
	[Header("References")]
	public Button[] restorePurchaseButtons;
	public Button[] facebookButtons;
	public Button[] writeReviewButtons;
	public Button[] contactButtons;
	public Button[] pritanexButtons;
	public Button[] privacyPolicyButtons;
	public Button[] youtubeButtons;
	public Button[] cctvButtons;

	private const string facebookUrl = "ExampleKidsStudio/";
    private const string pritanexUrl = "https://kids-studio.example/";
    private bool leftApp;
    private bool leftViaFacebook;

    public override void OnAwake()
    {
        ELLEDEX.UIManager.Instance.SetForParents(this);
        NotImplementedLogs.Log("THIS SHOULD GO IN FORPARENTSROADWORKS");
    }
    private void Start()
	{
		ELLEDEX.UIManager.Instance.SetForParents(this);

		// Every element of each array must be assigned, because a null entry throws here and stops
		// the rest of the wiring, including OnStart.
		for (int i = 0; i < facebookButtons.Length; i++)
			facebookButtons[i].onClick.AddListener(OpenFacebookPageWithoutCheckingInternet);

		for (int i = 0; i < writeReviewButtons.Length; i++)
			writeReviewButtons[i].onClick.AddListener(OpenLikePanel);

		for (int i = 0; i < contactButtons.Length; i++)
			contactButtons[i].onClick.AddListener(SendEmail);

		for (int i = 0; i < pritanexButtons.Length; i++)
			pritanexButtons[i].onClick.AddListener(OpenPritanexWebpage);

		for (int i = 0; i < privacyPolicyButtons.Length; i++)
			privacyPolicyButtons[i].onClick.AddListener(OpenPrivacyPolicy);
		for (int i = 0; i < restorePurchaseButtons.Length; i++)
			restorePurchaseButtons[i].onClick.AddListener(RestorePurchases);
		for (int i = 0; i < youtubeButtons.Length; i++)
			youtubeButtons[i].onClick.AddListener(OpenYoutubeChannel);
		for (int i = 0; i < cctvButtons.Length; i++)
		{
			cctvButtons[i].onClick.AddListener(LaunchCCTVOrOpenStore);
		}

		// OnStart runs after all listeners are attached, so a subclass override can add to or
		// replace them.
		OnStart();
		
		SetSortingOrder();
	}

    /// <summary>
    /// The bool is ignored, so any pause callback, paused or resumed, that arrives while FacebookCR
    /// is waiting marks leftApp.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (leftViaFacebook)
            leftApp = true;
    }

    protected virtual void OnStart()
	{
		
	}

	protected override void OnPanelOpened()
	{
		base.OnPanelOpened();

        ELLEDEX.GAManager.LogStartEvent("forparents", true, false);
        ELLEDEX.GAManager.SetCurrentScreen(ELLEDEX.ScreenType.for_parents_screen);
        // scrollRect comes from the base class and is re-enabled each time the panel opens.
        scrollRect.enabled = true;
    }

    protected override void OnPanelClosed()
    {
        base.OnPanelClosed();

        NotImplementedLogs.Log("ADD SOUND PLAY");

        ELLEDEX.GAManager.LogReturnEvent("forparents", true, false);

        ELLEDEX.GAManager.SetCurrentScreenSameAsSceneScreen();
    }

    public virtual void OpenYoutubeChannel()
	{
		if (!UIManagerInstance()) 
			return;

        ELLEDEX.GAManager.LogForParentsClick("youtube");
	    ELLEDEX.UIManager.OpenYoutube();
	}

    /// <summary>
    /// Only opens the link held in Constants.Store.EvraLioTV; nothing is launched from here.
    /// </summary>
    public virtual void LaunchCCTVOrOpenStore()
	{
        Application.OpenURL(ELLEDEX.Constants.Store.EvraLioTV);
    }

    public virtual void RestorePurchases()
    {
        // Unlike most handlers, this one does not check UIManagerInstance() first.
        Singleton<IAPManager>.Instance.OnRestoreButtonClick();
        NotImplementedLogs.Log("ADD GA MANAGER LOGS");
    }

    public virtual void OpenPrivacyPolicy()
    {
        if (!UIManagerInstance())
            return;

        ELLEDEX.GAManager.LogForParentsClick("privacypolicy");
        ELLEDEX.UIManager.OpenPrivacyPolicy();
    }

    public virtual void SendEmail()
    {
        if (!UIManagerInstance())
            return;

        ELLEDEX.GAManager.LogForParentsClick("contact");
        ELLEDEX.UIManager.SendEmail();
    }

    public virtual void OpenLikePanel()
    {
        if (!UIManagerInstance())
            return;

        ELLEDEX.GAManager.LogForParentsClick("like");
        // The close callback is set before the like panel opens, so the analytics screen goes back
        // to the for-parents screen when that panel closes.
        ELLEDEX.UIManager.PopupTools.onLikePanelClosedAction = () => ELLEDEX.GAManager.SetCurrentScreen(ELLEDEX.ScreenType.for_parents_screen);
        ELLEDEX.UIManager.PopupTools.OpenLikePanel();
    }

    public virtual void OpenPritanexWebpage()
    {
        if (!UIManagerInstance())
            return;

        ELLEDEX.GAManager.LogForParentsClick("website");
        ELLEDEX.UIManager.OpenURL(pritanexUrl);
    }

    public void OpenFacebookCheckingInternet() 
    {
        // OpenFacebookIfConnection is passed as the callback, so the page opens only if
        // GetOnlineConnection invokes it. The facebook buttons use the variant without this check.
        WWWUtility.GetOnlineConnection(true, OpenFacebookIfConnection);
    }

    public virtual void OpenFacebookPageWithoutCheckingInternet()
    {
        OpenFacebookIfConnection();
    }

    private void OpenFacebookIfConnection()
    {
        ELLEDEX.GAManager.LogForParentsClick("facebook");
        // facebookUrl is a relative page path, appended to the web host here and to the app scheme
        // in FacebookCR.
        Application.OpenURL("https://www.facebook.com/" + facebookUrl);
    }

    private System.Collections.IEnumerator FacebookCR()
    {
        // Set first so that a pause during the short waits below sets leftApp.
        leftViaFacebook = true;

        yield return new WaitForSeconds(0.01f);
        Application.OpenURL("fb://" + facebookUrl);
        yield return new WaitForSeconds(0.05f);

        // If the app link paused the app, the flag is reset for the next attempt and the web page
        // is skipped. Otherwise, with no pause within about 0.06 seconds (0.01 + 0.05), the
        // browser page opens.
        if (leftApp) 
            leftApp = false;
        else
            Application.OpenURL("https://www.facebook.com/" + facebookUrl);

        leftViaFacebook = false;
    }
}
