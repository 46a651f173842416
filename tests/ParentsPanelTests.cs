/*
 * Builds the title scene in code around the parents' panel, its calculator gate and a popup. It
 * then drives them with button clicks, typed digits and host time, and checks what becomes
 * visible, which URLs are opened and which analytics events are recorded. Each test makes a fresh
 * Area, whose constructor clears the recorded hits, so Hits() sees only that test's events. Most
 * checks follow a Host.Run call so that fades have time to finish. Shown counts a component as
 * visible only when its object is active and its canvas group is fully opaque.
 */
using System.Linq;
using ELLEDEX;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class ParentsPanelTests {
    // The title screen as it holds the ELLEDEX parents' area: the UI, data, GA and blocking managers, the parents'
    // panel with its buttons, the calculator gate (13 + 7) and the popup, all awake and faded out.
    class Area {
        public ForParentsBase panel;
        public CalculatorVerification calculator;
        public PopupPanel popup;
        public Text output;
        /// <summary>
        /// Each button is kept so a test can click it directly. rateUs is created on the root,
        /// outside both the panel and the popup.
        /// </summary>
        public Button contact, privacy, website, youtube, tv, facebook, review, restore, close, undo, rateUs;

        /// <summary>
        /// Only the restore test passes boot as true, and it expects the store log line that the
        /// restore click writes.
        /// </summary>
        public Area(bool boot = false) {
            // Hits is reached through the type, so it is shared state that would otherwise carry
            // events over from earlier tests.
            GoogleAnalyticsV4.Hits.Clear();
            // The scene is assembled inside this callback, which is handed to Scenes.StartAtTitle.
            // The Area fields are filled only when the callback runs.
            System.Action<UnityEngine.SceneManagement.Scene> build = scene => {
                var root = new GameObject("Title");
                // The root stays inactive while components are added. In Unity this delays their
                // Awake calls until the root is switched on at the end, by which point every
                // reference below has been set.
                root.SetActive(false);
                Program.Child(root, "UIManager").AddComponent<UIManager>();
                var ga = Program.Child(root, "GAManager");
                // The tracker is a child of the GA object and is added before GAManager itself.
                Program.Child(ga, "Tracker").AddComponent<CustomGoogleAnalyticsV4>();
                ga.AddComponent<GAManager>();
                Program.Child(root, "DataManager").AddComponent<DataManager>();
                Program.Child(root, "Blocking").AddComponent<CR.Managers.BlockingCanvasRoadworksManager>();

                var panelObject = Faded(root, "ForParents");
                var scroll = Program.Child(panelObject, "Scroll", typeof(RectTransform)).AddComponent<ScrollRect>();
                scroll.content = (RectTransform)Program.Child(scroll.gameObject, "Content", typeof(RectTransform)).transform;
                // The scroll rect starts disabled, and the first test expects it to be enabled
                // once the gate has been passed.
                scroll.enabled = false;
                panel = panelObject.AddComponent<ForParentsBase>();
                // Each array holds exactly one button, and the assignment inside the initializer
                // also stores that button in the matching Area field.
                panel.contactButtons = new[] { contact = NewButton(panelObject, "Contact") };
                panel.privacyPolicyButtons = new[] { privacy = NewButton(panelObject, "Privacy") };
                panel.pritanexButtons = new[] { website = NewButton(panelObject, "Website") };
                panel.youtubeButtons = new[] { youtube = NewButton(panelObject, "Youtube") };
                panel.cctvButtons = new[] { tv = NewButton(panelObject, "TV") };
                panel.facebookButtons = new[] { facebook = NewButton(panelObject, "Facebook") };
                panel.writeReviewButtons = new[] { review = NewButton(panelObject, "Review") };
                panel.restorePurchaseButtons = new[] { restore = NewButton(panelObject, "Restore") };
                panel.closeButtons = new[] { close = NewButton(panelObject, "Close") };

                var calc = Faded(root, "Calculator");
                var main = Program.Child(calc, "MainPanel", typeof(RectTransform));
                output = Program.Child(main, "Output", typeof(RectTransform)).AddComponent<Text>();
                var numbers = Program.Child(main, "Numbers", typeof(RectTransform));
                // Ten buttons, one per digit by count, all named "Number". The tests type digits
                // with AddResultValue rather than clicking these buttons.
                for (int i = 0; i < 10; i++) NewButton(numbers, "Number");
                undo = NewButton(main, "Undo");
                calculator = calc.AddComponent<CalculatorVerification>();
                calculator.closeButtons = new[] { NewButton(main, "Close") };
                // These references are written by field name through Program.Set, whereas
                // closeButtons above is assigned directly.
                Program.Set(calculator, "outputText", output);
                Program.Set(calculator, "numbersParent", numbers.transform);
                Program.Set(calculator, "undoButton", undo);
                // A single default Operation. The tests expect the question "13 + 7 = ? ", so the
                // right answer, 20, is typed as 2 and then 0.
                Program.Set(calculator, "possibleOperations", new[] { new CalculatorVerification.Operation() });

                var popupObject = Faded(root, "Popup");
                popup = popupObject.AddComponent<PopupPanel>();
                popup.canvasGroup = popupObject.GetComponent<CanvasGroup>();
                popup.titleInfo.leftImage = Program.Child(popupObject, "Icon", typeof(RectTransform)).AddComponent<Image>();
                popup.titleInfo.text = Program.Child(popupObject, "Title", typeof(RectTransform)).AddComponent<Text>();
                popup.titleInfo.stars = (RectTransform)Program.Child(popupObject, "Stars", typeof(RectTransform)).transform;
                var carl = popup.carlPlusTextPanel;
                carl.panel = Program.Child(popupObject, "Carl", typeof(RectTransform));
                carl.carlImage = Program.Child(carl.panel, "Image", typeof(RectTransform)).AddComponent<Image>();
                carl.text = Program.Child(carl.panel, "Text", typeof(RectTransform)).AddComponent<Text>();
                // An 8×8 sprite, so the like test can check by reference that the character image
                // shows exactly this sprite.
                carl.happySprite = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero);
                var buttons = popup.textButtonsPanel;
                buttons.panel = Program.Child(popupObject, "Buttons", typeof(RectTransform));
                buttons.acceptButton = NewButton(buttons.panel, "Accept");
                buttons.cancelButton = NewButton(buttons.panel, "Cancel");
                buttons.laterButton = NewButton(buttons.panel, "Later");
                rateUs = NewButton(root, "RateUs");
                rateUs.gameObject.AddComponent<RateUsOnClicked>();
                root.SetActive(true);
            };
            Scenes.StartAtTitle(build, boot);
        }

        /// <summary>
        /// Every faded panel starts at alpha 0, so Shown stays false until the panel's own opening
        /// raises the alpha to 1.
        /// </summary>
        static GameObject Faded(GameObject root, string name) {
            var go = Program.Child(root, name, typeof(RectTransform), typeof(CanvasGroup));
            go.GetComponent<CanvasGroup>().alpha = 0f;
            return go;
        }

        static Button NewButton(GameObject parent, string name) {
            return Program.Child(parent, name, typeof(RectTransform), typeof(Text)).AddComponent<Button>();
        }

        /// <summary>
        /// Calls the Button's pointer-click handler directly with an event for the current
        /// EventSystem, so no raycast or pointer position is involved.
        /// </summary>
        public static void Click(Button button) { button.OnPointerClick(new PointerEventData(EventSystem.current)); }

        /// <summary>
        /// The alpha is compared exactly to 1, so a fade that is still under way does not count as
        /// shown.
        /// </summary>
        public bool Shown(Component c) { return c.gameObject.activeSelf && c.GetComponent<CanvasGroup>().alpha == 1f; }
    }

    /// <summary>
    /// Keeps only event hits and joins each one as category/action/label. For example, a passed
    /// calculator becomes "panels/calculator/goodanswer_all".
    /// </summary>
    static string[] Hits() {
        return GoogleAnalyticsV4.Hits.OfType<EventHitBuilder>()
            .Select(h => h.GetEventCategory() + "/" + h.GetEventAction() + "/" + h.GetEventLabel()).ToArray();
    }

    [Fact]
    public void The_panel_registers_opens_behind_the_calculator_and_closes() {
        var area = new Area();
        // Awake of the panel and the calculator must have registered them with UIManager, since
        // the test never assigns them there.
        Assert.Same(area.panel, UIManager.Instance.ForParents);
        Assert.Same(area.calculator, UIManager.Instance.ParentsVerificator);

        // Opening the panel first raises the calculator gate, and the panel itself stays hidden.
        // While the gate is open, the blocking manager refuses colliders.
        UIManager.Instance.ForParents.Open(true);
        Host.Run(0.5f);
        Assert.True(area.Shown(area.calculator));
        Assert.Equal("13 + 7 = ? ", area.output.text);
        Assert.False(CR.Managers.BlockingCanvasRoadworksManager.ColliderIsAllowed());

        // 2 then 0 makes 20, which equals 13 + 7. The gate then closes, the panel fades in, the
        // success event is recorded and the tracked screen becomes the parents' screen.
        area.calculator.AddResultValue(2);
        area.calculator.AddResultValue(0);
        Host.Run(0.5f);
        Assert.True(area.Shown(area.panel));
        Assert.False(area.calculator.gameObject.activeSelf);
        Assert.True(area.panel.scrollRect.enabled);
        Assert.Contains("panels/calculator/goodanswer_all", Hits());
        Assert.Equal(ScreenType.for_parents_screen, GAManager.Instance.CurrentScreen);

        // Closing the panel hides it, lifts the collider block and sets the tracked screen back to
        // the splash screen.
        Area.Click(area.close);
        Host.Run(0.5f);
        Assert.False(area.panel.gameObject.activeSelf);
        Assert.True(CR.Managers.BlockingCanvasRoadworksManager.ColliderIsAllowed());
        Assert.Equal(ScreenType.splash_screen, GAManager.Instance.CurrentScreen);
    }

    [Fact]
    public void The_panel_buttons_open_mail_privacy_website_youtube_tv_and_facebook() {
        var area = new Area();
        // Six buttons are clicked in this order, and the URLs opened are expected in the same
        // order.
        foreach (var button in new[] { area.contact, area.privacy, area.website, area.youtube, area.tv, area.facebook }) Area.Click(button);

        // The first URL is a mail link. Its body carries the device model, escaped the same way as
        // Uri.EscapeDataString.
        Assert.StartsWith("mailto:contact@kids-studio.example?subject=FEEDBACK%3A%20com.game.standin&body=", Host.OpenedUrls[0]);
        Assert.Contains("Model%3A%20" + System.Uri.EscapeDataString(SystemInfo.deviceModel), Host.OpenedUrls[0]);
        Assert.Equal(new[] { "https://kids-studio.example/privacy", "https://kids-studio.example/", "https://www.youtube.com/kids-studio.example",
            ELLEDEX.Constants.Store.EvraLioTV, "https://www.facebook.com/ExampleKidsStudio/" }, Host.OpenedUrls.Skip(1));
        // Six clicks but five expected events, because the TV button records nothing under
        // panels/forparents/. Substring(18) strips that 18-character prefix.
        Assert.Equal(new[] { "click_contact", "click_privacypolicy", "click_website", "click_youtube", "click_facebook" },
            Hits().Where(h => h.StartsWith("panels/forparents/")).Select(h => h.Substring(18)));
    }

    [Fact]
    public void Restore_goes_through_the_IAP_manager_to_the_unpaid_store() {
        var area = new Area(boot: true);
        // With boot set, the restore click reaches the IAP manager. On Android it logs the
        // unsupported message and leaves the premium flag at 0.
        Area.Click(area.restore);
        Assert.Contains("RestorePurchases FAIL. Not supported on this platform. Current = Android", Scenes.Log);
        Assert.Equal(0, PlayerPrefs.GetInt(CompleteProject.Purchaser.kPremiumUser));
    }

    [Fact]
    public void A_wrong_answer_is_logged_shakes_the_gate_with_its_buttons_off_then_resets() {
        var area = new Area();
        bool ran = false, bad = false;
        // Wires the bad-answer callback before the calculator opens, with a guarded action that
        // should run only on a right answer.
        area.calculator.OnBadAnwerCallback = () => bad = true;
        UIManager.ParentsVerificationTools.OpenCalculator(() => ran = true);
        Host.Run(0.5f);
        var main = area.calculator.transform.Find("MainPanel");

        // 1 then 9 makes 19, which is not 20. The test expects the bad-answer callback, the
        // badanswer event and the undo button disabled while the gate shakes.
        area.calculator.AddResultValue(1);
        area.calculator.AddResultValue(9);
        Assert.True(bad);
        Assert.Contains("panels/calculator/badanswer_all", Hits());
        Assert.False(area.undo.interactable);
        Host.Run(0.05f);
        // Part of the way into the shake, the main panel is expected to be scaled below 1. After
        // 0.5 s more, the scale is back to one, undo works again and the question is shown anew.
        Assert.True(main.localScale.x < 1f);
        Host.Run(0.5f);
        Assert.True(area.undo.interactable);
        Assert.Equal(Vector3.one, main.localScale);
        Assert.Equal("13 + 7 = ? ", area.output.text);

        // One digit is typed and then undone, which brings back the bare question. Typing 2 and 0
        // afterwards runs the guarded action.
        area.calculator.AddResultValue(2);
        Area.Click(area.undo);
        Assert.Equal("13 + 7 = ? ", area.output.text);
        area.calculator.AddResultValue(2);
        area.calculator.AddResultValue(0);
        Assert.True(ran);
    }

    [Fact]
    public void Closing_the_gate_runs_its_close_action_once_and_not_the_guarded_one() {
        var area = new Area();
        int closed = 0;
        bool ran = false;
        // The close action is registered once. Two opens and two closes follow, yet the action is
        // expected to have run only one time.
        UIManager.ParentsVerificationTools.SetOnCloseCalculatorAction(() => closed++);
        UIManager.ParentsVerificationTools.OpenCalculator(() => ran = true);
        Host.Run(0.5f);
        Area.Click(area.calculator.closeButtons[0]);
        Host.Run(0.5f);
        Assert.False(area.calculator.gameObject.activeSelf);

        UIManager.ParentsVerificationTools.OpenCalculator(() => ran = true);
        Host.Run(0.5f);
        Area.Click(area.calculator.closeButtons[0]);
        Assert.Equal(1, closed);
        // Closing the gate never runs the guarded action passed to OpenCalculator.
        Assert.False(ran);
    }

    [Fact]
    public void The_like_popup_opens_from_the_panel_and_rating_opens_the_store_page() {
        var area = new Area();
        // The review button opens the like variant of the popup. It shows stars instead of a title
        // text, the happy sprite, the like message and no "later" button, and it records
        // click_like.
        Area.Click(area.review);
        Host.Run(0.5f);
        Assert.True(area.Shown(area.popup));
        Assert.True(area.popup.titleInfo.stars.gameObject.activeSelf);
        Assert.False(area.popup.titleInfo.text.gameObject.activeSelf);
        Assert.Equal("POPUP_LIKE_TEXT", area.popup.carlPlusTextPanel.text.text);
        Assert.Same(area.popup.carlPlusTextPanel.happySprite, area.popup.carlPlusTextPanel.carlImage.sprite);
        Assert.False(area.popup.textButtonsPanel.laterButton.gameObject.activeSelf);
        Assert.Contains("panels/forparents/click_like", Hits());

        // Accepting opens the store page as the only URL, closes the popup, clears the like flag
        // and restores the parents' screen for tracking.
        Area.Click(area.popup.textButtonsPanel.acceptButton);
        Host.Run(0.5f);
        Assert.Equal(new[] { "market://details?id=com.game.standin" }, Host.OpenedUrls);
        Assert.False(area.popup.gameObject.activeSelf);
        Assert.False(UIManager.PopupTools.inLikePanel);
        Assert.Equal(ScreenType.for_parents_screen, GAManager.Instance.CurrentScreen);

        Area.Click(area.review);
        Host.Run(0.5f);
        // Cancelling closes the popup without opening anything. After that, the separate rate-us
        // button adds the second URL.
        Area.Click(area.popup.textButtonsPanel.cancelButton);
        Host.Run(0.5f);
        Assert.False(area.popup.gameObject.activeSelf);
        Area.Click(area.rateUs);
        Assert.Equal(2, Host.OpenedUrls.Count);
    }

    [Fact]
    public void Facebook_after_a_connection_check_opens_the_page_or_the_no_internet_popup() {
        var area = new Area();
        // The web base is pointed at port 1 on the loopback address, so the connection check
        // fails. The finally block clears the variable again whatever happens.
        System.Environment.SetEnvironmentVariable("UNITY_STUB_WEB_BASE", "http://127.0.0.1:1");
        try {
            area.panel.OpenFacebookCheckingInternet();
            // Host time is run until the popup reports it is open, since the check completes only
            // after the request fails.
            OtherGamesTests.RunUntil(() => area.popup.panelOpen);
        } finally {
            System.Environment.SetEnvironmentVariable("UNITY_STUB_WEB_BASE", null);
        }
        Host.Run(0.5f);
        Assert.True(area.Shown(area.popup));
        // The no-internet variant shows a title and no cancel button, and it marks the data
        // manager offline. Accepting closes it without opening any URL.
        Assert.Equal("POPUP_NO_INTERNET_TITLE", area.popup.titleInfo.text.text);
        Assert.False(area.popup.textButtonsPanel.cancelButton.gameObject.activeSelf);
        Assert.False(DataManager.IsOnline);
        Area.Click(area.popup.textButtonsPanel.acceptButton);
        Host.Run(0.5f);
        Assert.False(area.popup.gameObject.activeSelf);
        Assert.Empty(Host.OpenedUrls);

        // A local server answers the app JSON with an empty object. The check is then expected to
        // succeed with exactly one request and to open the page.
        using (var server = new LocalServer()) {
            server.Answer("/api/v1/apps/1.json", "{}");
            area.panel.OpenFacebookCheckingInternet();
            OtherGamesTests.RunUntil(() => Host.OpenedUrls.Count > 0);
            Host.Run(0.5f);
            Assert.Equal(new[] { "https://www.facebook.com/ExampleKidsStudio/" }, Host.OpenedUrls);
            Assert.Single(server.Requests);
        }
    }

    [Fact]
    public void The_arrows_scroll_a_looper_while_held_and_coast_to_a_stop() {
        ArrowsCanvas arrows = null;
        ArrowButton right = null;
        UIScrollLooper looper = null;
        // A four-item loop list, 300 wide, whose right arrow is driven by pointer-down and
        // pointer-up triggers.
        Scenes.Start(CCScenesManager.SceneName_TitleScreen, scene => {
            var root = new GameObject("OtherGames");
            root.SetActive(false);
            var list = Program.Child(root, "List", typeof(RectTransform));
            ((RectTransform)list.transform).sizeDelta = new Vector2(300f, 100f);
            var content = Program.Child(list, "Content", typeof(RectTransform));
            // Items are placed at x = -150, -50, 50 and 150, which is 100 apart across the
            // 300-wide list.
            for (int i = 0; i < 4; i++) Program.Child(content, "Game" + i, typeof(RectTransform)).transform.localPosition = new Vector3(-150f + 100f * i, 0f);
            looper = list.AddComponent<UIScrollLooper>();
            looper.GetComponent<ScrollRect>().content = (RectTransform)content.transform;
            looper.GetComponent<ScrollRect>().vertical = false;
            var arrowsObject = Program.Child(root, "Arrows", typeof(RectTransform));
            arrows = arrowsObject.AddComponent<ArrowsCanvas>();
            var leftButton = Program.Child(arrowsObject, "Left", typeof(RectTransform)).AddComponent<Button>();
            var rightButton = Program.Child(arrowsObject, "Right", typeof(RectTransform)).AddComponent<Button>();
            Program.Set(arrows, "leftArrow", leftButton);
            Program.Set(arrows, "rightArrow", rightButton);
            right = rightButton.gameObject.AddComponent<ArrowButton>();
            // One trigger per state: pointer-down sets the right arrow as pressed and pointer-up
            // releases it. Each lambda keeps the value of its own loop pass.
            foreach (var pressed in new[] { true, false }) {
                var entry = new EventTrigger.Entry { eventID = pressed ? EventTriggerType.PointerDown : EventTriggerType.PointerUp };
                entry.callback.AddListener(e => arrows.SetRightArrowPressed(pressed));
                right.triggers.Add(entry);
            }
            root.SetActive(true);
        });
        // One step lets the scene's components start before the looper is tied to the arrows.
        Host.Step();
        looper.InitScroller(arrows);
        var contentTransform = looper.scrollRect.content;

        right.OnPointerDown(new PointerEventData(EventSystem.current));
        Host.Run(1f);
        float held = contentTransform.position.x;
        // Holding the right arrow for a second moves the content beyond -200 on x. The looper has
        // also moved Game3 to the front as the list wraps.
        Assert.True(held < -200f);
        Assert.Equal("Game3", contentTransform.GetChild(0).name);
        right.OnPointerUp(new PointerEventData(EventSystem.current));
        // After release the content keeps moving left for a while, then comes to rest: 0.3 s later
        // its x has not changed.
        Host.Run(0.7f);
        float coasted = contentTransform.position.x;
        Assert.True(coasted < held);
        Host.Run(0.3f);
        Assert.Equal(coasted, contentTransform.position.x);
    }
}
