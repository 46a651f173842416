/*
 * Checks the parents' panel actions on the title screen. These are mail, web, review and store
 * addresses, the social page open with its delayed fallback, restoring and buying, muting, and the
 * fade that blocks a collider behind the panel. Area builds a title scene holding one panel whose
 * collidersToBlock lists a door collider and enters it through Scenes.StartAtTitle. Only when the
 * test needs the scene's purchaser does it boot the whole game first. Opened addresses are read
 * from Host.OpenedUrls and log lines from Scenes.Log.
 */
using UnityEngine;
using Xunit;

public class ParentsAreaTests {
    // The title screen's parents' panel (its ShowHidePanel is what the panel's buttons call) and a collider behind it.
    class Area {
        public ShowHidePanel panel;
        public CanvasGroup group;
        public Collider2D behind;

        public Area(bool boot = false) {
            System.Action<UnityEngine.SceneManagement.Scene> build = scene => {
                var root = new GameObject("Title");
                root.SetActive(false);
                behind = Program.Child(root, "GarageDoor", typeof(BoxCollider2D)).GetComponent<Collider2D>();
                var panelObject = Program.Child(root, "ParentsPanel", typeof(RectTransform), typeof(CanvasGroup));
                group = panelObject.GetComponent<CanvasGroup>();
                panel = panelObject.AddComponent<ShowHidePanel>();
                panel.collidersToBlock = new[] { behind };
                // The panel starts inactive, so ShowPanel is what switches it on.
                panelObject.SetActive(false);
                root.SetActive(true);
            };
            Scenes.StartAtTitle(build, boot);
        }
    }

    [Fact]
    public void The_panel_buttons_open_mail_web_review_and_store_pages() {
        var area = new Area();
        area.panel.SendEmail("contact@kids-studio.example");
        area.panel.OpenURL("https://kids-studio.example/");
        area.panel.WriteReview();
        area.panel.OpenStore(string.Empty);
        area.panel.OpenStore("com.studio.game");

        // Five calls yield only four addresses: mail, web, one review page and one store page for
        // the named package.
        Assert.Equal(4, Host.OpenedUrls.Count);
        string mail = Host.OpenedUrls[0];
        Assert.StartsWith("mailto:contact@kids-studio.example?subject=FEEDBACK%3A%20Carl%20The%20SuperTruck&body=Write%20us%20a%20message", mail);
        // The device model and system are escaped with '+' turned into %20, the same encoding the
        // mail's fixed text uses for spaces.
        Assert.Contains("Model%3A%20" + WWW.EscapeURL(SystemInfo.deviceModel).Replace("+", "%20"), mail);
        Assert.Contains("System%3A%20" + WWW.EscapeURL(SystemInfo.operatingSystem).Replace("+", "%20"), mail);
        Assert.Equal(new[] { "https://kids-studio.example/", "https://review.example/rate-app", "market://details?id=com.studio.game" },
            Host.OpenedUrls.GetRange(1, 3));
    }

    [Fact]
    public void Facebook_opens_the_app_then_the_web_page_a_second_later_unless_the_app_was_left() {
        var area = new Area();
        area.panel.OpenFacebookPage("studio");
        // The app link opens at once and the web fallback one second later, so 0.9 s shows one
        // address and 1.1 s shows both.
        Host.Run(0.9f);
        Assert.Equal(new[] { "fb://page/studio" }, Host.OpenedUrls);
        Host.Run(0.2f);
        Assert.Equal(new[] { "fb://page/studio", "https://www.facebook.com/studio" }, Host.OpenedUrls);

        Host.OpenedUrls.Clear();
        area.panel.OpenFacebookPage("studio");
        // A pause before the second is up cancels the fallback. A later call with no pause adds
        // the app link and then the web page, which lands third in the list.
        area.panel.gameObject.SendMessage("OnApplicationPause", true);
        Host.Run(1.1f);
        Assert.Equal(new[] { "fb://page/studio" }, Host.OpenedUrls);
        area.panel.OpenFacebookPage("studio");
        Host.Run(1.1f);
        Assert.Equal("https://www.facebook.com/studio", Host.OpenedUrls[2]);
    }

    // the buy through this panel is PurchaseTests'; its restore reaches the scene's purchaser
    [Fact]
    public void Restoring_reaches_the_purchaser() {
        var area = new Area(boot: true);
        area.panel.RestorePurchase();
        Assert.Contains("RestorePurchases FAIL. Not supported on this platform. Current = Android", Scenes.Log);
    }

    [Fact]
    public void Without_a_purchaser_a_buy_makes_one_and_a_restore_does_nothing() {
        var area = new Area();
        // With no purchaser present a restore only logs, while a buy creates a GameObject named
        // purchaser carrying one.
        area.panel.RestorePurchase();
        Assert.Contains("No purchaser found. Doing nothing", Scenes.Log);
        area.panel.BuyFullProduct();
        Assert.NotNull(GameObject.Find("purchaser").GetComponent<CompleteProject.Purchaser>());
    }

    [Fact]
    public void Muting_music_and_sounds_sets_the_sound_manager() {
        var area = new Area();
        // Muting music also saves AmbianceMuted as 1 and leaves the sound mute alone.
        area.panel.MuteMusic(true);
        Assert.True(SoundManager.GetMusicMuted());
        Assert.Equal(1, PlayerPrefs.GetInt("AmbianceMuted"));
        Assert.False(SoundManager.GetSoundMuted());
        area.panel.MuteSounds(true);
        Assert.True(SoundManager.GetSoundMuted());
        area.panel.MuteMusic(false);
        area.panel.MuteSounds(false);
        Assert.False(SoundManager.GetMusicMuted() || SoundManager.GetSoundMuted());
    }

    [Fact]
    public void A_panel_fades_in_blocking_what_is_behind_and_fades_out_freeing_it_a_tap_mid_fade_is_ignored() {
        var area = new Area();
        // The panel activates and the collider behind it is disabled at once; a HidePanel 0.5 s
        // into the fade-in is ignored, so after 1.1 s alpha is fully 1.
        area.panel.ShowPanel(area.group);
        Assert.True(area.group.gameObject.activeSelf);
        Assert.False(area.behind.enabled);
        Host.Run(0.5f);
        area.panel.HidePanel(area.group);
        Host.Run(0.6f);
        Assert.Equal(1f, area.group.alpha);

        area.panel.HidePanel(area.group);
        Host.Run(0.5f);
        // 0.5 s into the fade-out, a ShowPanel is ignored and the collider is still blocked; when
        // the fade ends the panel is deactivated and the collider freed.
        area.panel.ShowPanel(area.group);
        Assert.False(area.behind.enabled);
        Host.Run(0.6f);
        Assert.False(area.group.gameObject.activeSelf);
        Assert.True(area.behind.enabled);
    }

    [Fact]
    public void A_gate_button_without_a_calculator_shows_its_panel_and_a_button_made_not_interactable_shows_nothing() {
        var area = new Area();
        var button = new GameObject("ParentsButton").AddComponent<ShowHidePanel>();
        button.setCalculationCanvas = true;
        button.panelToShow = area.group;
        // The step lets the new component start before touches are sent to it.
        Host.Step();
        button.IsInteractable = false;
        button.OnTouchBegan();
        Assert.False(area.group.gameObject.activeSelf);

        button.IsInteractable = true;
        // With no calculator in this scene the gate button falls back to panelToShow, as the
        // logged line shows.
        button.OnTouchBegan();
        Assert.Contains("No parents operations found in a proper cool way. Showing panelToShow if any", Scenes.Log);
        Assert.True(area.group.gameObject.activeSelf);
    }
}
