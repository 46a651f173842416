/*
 * Opens and closes UI panels by fading their CanvasGroup alpha, and while a panel is open it
 * disables scene colliders so taps cannot reach objects behind it. A tap through IInteractable
 * either shows the panel directly or first routes it through the ParentsOperations calculator,
 * telling it what to do on a correct answer and which panel to open. Show and hide ignore taps
 * while a panel is mid-fade, and a hide stores its group in a field so the tween callback can
 * deactivate it. The remaining public methods are button targets for purchases, audio muting,
 * e-mail and store, review and social links.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using EvraLio.Functions;
using EvraLio.Interfaces;
using ELLEDEX;

public class ShowHidePanel : MonoBehaviour, IInteractable {

	public const string kAppID = "com.pritanex.games.carlthesupertruck.roadworks";
	public CanvasGroup panelToShow;
	public bool blockColliders;
	public Collider2D[] collidersToBlock;
	/// <summary>
	/// Holds the group whose HidePanel fade has just ended, which SetActiveFalse deactivates
	/// when that fade ends.
	/// </summary>
	CanvasGroup selectedGroup;

	[Header("Set Operation Canvas ")]
	public bool setCalculationCanvas;
	public ParentsOperations calculator;
	public ParentsOperations.GoodAnswerAction onGoodAnswerAction;
	public ShowHidePanel panelToOpenOnGoodAnswer;

	[Header("Interaction Values")]
	public float animTime = 1;
	public bool unblockPanelsWhenDisappears = true;
    private bool isInteractable = true;
    public bool IsInteractable{
        get
        {
            return  isInteractable;
        }
        set
        {
            isInteractable = value;
        }
    }


	[Header("Firebase Logs")]
	public bool logEvent = true;
	public string eventName = string.Empty;
	public ScreenType screenType;
	public string titleScreenName = "Title_screen";

	bool leftApp;

	/// <summary>
	/// Prefers the scene's CanvasSceneInfo as the source of the calculator and the blocked
	/// colliders, and falls back to any ParentsOperations in the scene.
	/// </summary>
	void Start()
	{
		var sceneColliders = FindObjectOfType<CanvasSceneInfo>();

		if (calculator == null)
		{
			calculator = sceneColliders != null ? 
				sceneColliders.calculator 
				: FindObjectOfType<ParentsOperations> ();
		}

		// The scene list replaces the inspector list only when blockColliders is set.
		if (sceneColliders != null && blockColliders)
			collidersToBlock = sceneColliders.collidersToBlock;
	}




	#region SHOW/HIDE
	public void ShowPanel(CanvasGroup group)
	{
		if (group == null) return;

		// Alpha strictly between 0.05 and 0.95 means a fade is running, so the tap is ignored
		// rather than restarting it; for example alpha 0.5 returns here, while 0 or 1 goes ahead.
		if (group.alpha > .05f && group.alpha < .95f)
		{
			Debug.Log("returning because of fading. current alpha when touched is " + group.alpha.ToString());
			return;
		}

        SoundManager.PlaySound ("SFX/UI/UI_Return_01");
		group.alpha = 0;
		group.gameObject.SetActive(true);
		// Blocking is applied again when the fade completes, so the colliders are disabled at the
		// end of the fade as well as at its start.
		CCTween.Launch(LeanTween.alphaCanvas(group, 1, animTime), delegate
		{
			BlockPanels(true);
		});

		// SpriteGradient children are faded separately over the same animTime, starting from alpha
		// 0.
		var gradients = group.GetComponentsInChildren<SpriteGradient>();
		for (int i = 0; i < gradients.Length; i++)
		{
			gradients[i].SetAlpha(0);
			gradients[i].TweenAlpha(1, animTime);
		}

		BlockPanels(true);
	}

    public void ShowPanel(CanvasGroup group, System.Action onComplete)
    {
        if (group == null) return;

        if (group.alpha > .05f && group.alpha < .95f)
        {
            Debug.Log("returning because of fading. current alpha when touched is " + group.alpha.ToString());
            return;
        }

        SoundManager.PlaySound ("SFX/UI/UI_Return_01");
        group.alpha = 0;
        group.gameObject.SetActive(true);
        // Starts from the caller's delegate, which may be null, so the caller's action runs before
        // BlockPanels when the fade ends.
        System.Action onFinishAction = onComplete;
        onFinishAction += () =>
        {
            BlockPanels(true);
        };
        CCTween.Launch(LeanTween.alphaCanvas(group, 1, animTime), onFinishAction);

        var gradients = group.GetComponentsInChildren<SpriteGradient>();
        for (int i = 0; i < gradients.Length; i++)
        {
            gradients[i].SetAlpha(0);
            gradients[i].TweenAlpha(1, animTime);
        }

        BlockPanels(true);
    }

    public void ShowCalculatorAndSetItToBuyGame ()
    {
        Debug.Log (calculator);
        if (calculator) {
            // Places the calculator one sorting order above this object's Canvas so it draws on
            // top; this needs a Canvas on this object.
            calculator.GetComponent<Canvas>().sortingOrder
				= GetComponent<Canvas>().sortingOrder + 1;
            
			calculator.onGoodAnswerAction
				= ParentsOperations.GoodAnswerAction.BuyProduct;
            ShowPanel(calculator.GetComponent<CanvasGroup>());
        }
    }

    public void SetCalculatorPanelToOpen (ShowHidePanel panelToOpen) {
        if (calculator) {
			calculator.panelToOpen = panelToOpen;
        }
    }

	public void HidePanel(CanvasGroup group)
	{
		if (group == null) return;

		if (group.alpha > .05f && group.alpha < .95f)
		{
			Debug.Log("returning because of fading. current alpha when touched is " + group.alpha.ToString());
			return;
		}

		selectedGroup = group;
		// Deactivation and any unblocking happen in SetActiveFalse only after the fade to 0
		// finishes.
		CCTween.Launch(LeanTween.alphaCanvas(group, 0, animTime), delegate
		{
			selectedGroup = group;
			SetActiveFalse();
		});

		var gradients = group.GetComponentsInChildren<SpriteGradient>();
		for (int i = 0; i < gradients.Length; i++)
		{
			gradients[i].SetAlpha(1);
			gradients[i].TweenAlpha(0, animTime);
		}
	}

	public void HideCalculator () {
		if (calculator != null) {
			HidePanel (calculator.GetComponent<CanvasGroup> ());
		}
	}

    public void PlayClosePanelSound () {
        SoundManager.PlaySound ("SFX/UI/UI_Return_02");
    }

	public void TweenButton(Button button)
	{
		// Scales the button towards 0.8 of this object's scale, not the button's, over 0.25 s and
		// back once; with a scale of 1 that is 1 to 0.8 to 1.
		CCTween.Launch(LeanTween.scale(button.GetComponent<RectTransform>(), transform.localScale * .8f, .25f).setLoopPingPong(1), null);
	}

	public void UnblockPanels()
	{
		BlockPanels(false);
	}

	public void BlockPanels()
	{
		BlockPanels(true);
	}
	#endregion

	#region ACTIONS
	public void SendEmail(string email)
	{
		var subject = EscapeURL("FEEDBACK: Carl The SuperTruck");
		var body = EscapeURL("Write us a message here! \n\n\n\n________\n\nModel: " + SystemInfo.deviceModel + "\n\nSystem: " + SystemInfo.operatingSystem + "\n\n________");

		try
		{
			var mailto = "mailto:" + email + "?subject=" + subject + "&body=" + body;
			Application.OpenURL(mailto);
		}

		catch
		{
			Debug.LogError("something went wrong");
		}
	}

	public void OpenURL(string path)
	{
		try
		{
			Application.OpenURL(path);
		}

		catch
		{
			Debug.LogError("something went wrong");
		}
	}

	public void BuyFullProduct()
	{
		try
		{
			// With no Purchaser in the scene, the call on the null result throws, and the catch
			// creates a new Purchaser object and buys through it.
			FindObjectOfType<CompleteProject.Purchaser>().BuyFullProduct();
		}

		catch
		{
			var purchaser = new GameObject("purchaser");
			purchaser.AddComponent<CompleteProject.Purchaser>().BuyFullProduct();
		}
	}

	public void WriteReview()
	{
		Application.OpenURL ("https://review.example/rate-app");
	}

	public static void IOSAskForReview()
	{
	}

	public void RestorePurchase()
	{
		try
		{
			FindObjectOfType<CompleteProject.Purchaser>().RestorePurchases();
		}

		catch
		{
			Debug.LogWarning("No purchaser found. Doing nothing");
		}
	}

	public void OpenStore(string id)
	{
		if (id == string.Empty) return;
		Application.OpenURL("market://details?id=" + id);
	}

	public void MuteMusic(bool mute)
	{
		SoundManager.SetAmbianceMuted(mute);
		SoundManager.SetMusicMuted(mute);
	}

	public void MuteSounds(bool mute)
	{
		SoundManager.SetSoundMuted(mute);
	}

	/// <summary>
	/// Passed by ref so a ParentsOperations found here is written back into the caller's field; the
	/// target panel is panelToOpenOnGoodAnswer, or this component when none is set.
	/// </summary>
	public void SetCalculatorAction(ref ParentsOperations parentsOperations)
	{
		if (parentsOperations == null) parentsOperations = FindObjectOfType<ParentsOperations>();
		if (parentsOperations)
			parentsOperations.SetCalculatorAction(onGoodAnswerAction, panelToOpenOnGoodAnswer != null ? panelToOpenOnGoodAnswer : this);

		else
		{
			Debug.LogWarning("No parents operations found");
		}
	}

	public void OpenFacebookPage(string page)
	{
		StartCoroutine(FacebookWaitForRequest(page));
	}

	/// <summary>
	/// Tries the Facebook app first, then waits a second: if the app was paused in that time, the
	/// app opened and nothing more is done; otherwise the web page opens instead.
	/// </summary>
	IEnumerator FacebookWaitForRequest(string page)
	{
		Application.OpenURL("fb://page/" + page);

		yield return new WaitForSeconds(1);

		if (leftApp)
		{
			// Reset so a later attempt does not see the earlier pause.
			leftApp = false;
			yield break;
		}

		else
		{
			Application.OpenURL("https://www.facebook.com/" + page);
		}
	}

	IEnumerator FacebookWaitForRequest(WWW www, string page)
	{
		yield return www;

		if (www.error == null)
		{
			Debug.Log("Sucess!: " + www.text);
		}

		else
		{
			Debug.Log("WWW Error: " + www.error + " Opening browser...");
			Application.OpenURL("http://www.facebook.com/" + page);
		}
	}

	void OnApplicationPause(bool pause)
	{
		// Any pause sets the flag, and only the Facebook coroutine clears it.
		if (pause)
			leftApp = true;
	}
	#endregion

	#region PRIVATE_METHODS
	void BlockPanels(bool block)
	{
		// Blocking disables each collider and unblocking enables it; null entries are skipped with
		// a warning.
		for (int i = 0; i < collidersToBlock.Length; i++)
		{
			if (collidersToBlock[i] != null)
				collidersToBlock[i].enabled = !block;
			
			else
				Debug.LogWarning("Hey! there is an empty element in colliders to block! Check it!");
		}
	}

	string EscapeURL(string url)
	{
		return WWW.EscapeURL(url).Replace("+", "%20");
	}

	/// <summary>
	/// Runs as the hide-tween callback and deactivates whichever group selectedGroup holds at that
	/// moment.
	/// </summary>
	void SetActiveFalse()
	{
		selectedGroup.gameObject.SetActive(false);
		if (unblockPanelsWhenDisappears)
			BlockPanels(false);
	}
	#endregion

	#region TOUCH_METHODS
	public void OnTouchBegan () {
		if (!IsInteractable)
		{
			return;
		}

		OnTouchOpenPanel ();
	}

	/// <summary>
	/// In calculator mode, a missing calculator causes a null reference inside the try, and the
	/// catch falls back to showing panelToShow. Otherwise panelToShow is shown directly, and
	/// ShowPanel returns early if it is null.
	/// </summary>
	public void OnTouchOpenPanel () {
		if (setCalculationCanvas) {
			try {
				if (calculator == null) {
					calculator = FindObjectOfType<ParentsOperations> ();
				}

				// Overrides the calculator's target panel only when this component names one.
				if (panelToOpenOnGoodAnswer != null) {
					calculator.panelToOpen = panelToOpenOnGoodAnswer;
				}

				SetCalculatorAction (ref calculator);
				CCTween.Launch (LeanTween.scale (gameObject, transform.localScale * .8f, .25f).setLoopPingPong (1), null);
				ShowPanel (calculator.GetComponent<CanvasGroup> ());
			} catch {
				Debug.LogWarning ("No parents operations found in a proper cool way. Showing panelToShow if any");
                if (panelToShow != null)
                {
                    CCTween.Launch(LeanTween.scale(gameObject, transform.localScale * .8f, .25f).setLoopPingPong(1), null);
                    ShowPanel(panelToShow);
                }
			} 



		} else {
			CCTween.Launch (LeanTween.scale (gameObject, transform.localScale * .8f, .25f).setLoopPingPong (1), null);
			ShowPanel (panelToShow);
		}
	}

	public void OnTouchFixedUpdate () {
	}

	public void OnTouchEnded () {
	}
	#endregion
}
