/*
 * Checks when the full version offer is shown at a sale price. Serve answers the online check, the
 * time server and the sales XML from a server on this machine; Start boots the game through the
 * scenes manager, whose XMLSerializationManager downloads the list, matches a sale by region,
 * language, clock and dates, and fills the offer canvas that OfferScene builds. Until steps frames
 * while letting real time pass so the HTTP answers can arrive. PlayerPrefs keep the current and
 * last promotion IDs and the number of times shown, which decide whether the offer appears again.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SalesOfferTests {
    /// <summary>
    /// The sales list path, also counted in server.Requests to see how often it was asked for.
    /// </summary>
    const string XmlPath = "/sales/game_sales.xml";

    // the offer canvas as a scene holds it: hidden, with its texts and images, woken for one frame at the start
    internal static GetFullVersionCanvasOptions OfferScene() {
        var root = new GameObject("Get full version", typeof(RectTransform), typeof(Canvas));
        // The canvas starts inactive and fully transparent; Shown counts it as shown only once it
        // is active with alpha 1.
        root.SetActive(false);
        root.AddComponent<CanvasGroup>().alpha = 0;
        root.AddComponent<ShowHidePanel>();
        var options = root.AddComponent<GetFullVersionCanvasOptions>();
        options.titleText = Program.Child(root, "Title", typeof(RectTransform)).AddComponent<Text>();
        options.descriptionText = Program.Child(root, "Description", typeof(RectTransform)).AddComponent<Text>();
        options.restoreText = Program.Child(root, "Restore", typeof(RectTransform)).AddComponent<Text>();
        options.priceText = Program.Child(root, "Price", typeof(RectTransform)).AddComponent<RetrieveLocalizedPrice>().GetComponent<Text>();
        options.backgroundImage = Program.Child(root, "Pattern", typeof(RectTransform)).AddComponent<RawImage>();
        options.backgroundColor = Program.Child(root, "Background", typeof(RectTransform)).AddComponent<Image>();
        options.buyButtonImage = Program.Child(root, "Buy", typeof(RectTransform)).AddComponent<Image>();
        options.salesImage = Program.Child(root, "Star", typeof(RectTransform)).AddComponent<Image>();
        // The default localization supplies the Restore text that the first sales test expects.
        root.AddComponent<SecondMenuLocalizator>().defaultLocalization =
            new SecondMenuLocalizator.LocalizedText { getFullVersion = "Full version", information = "Every truck", restoreIAP = "Restore" };
        // The starter is activated only after the root is complete, so its Start wakes the
        // finished canvas once.
        var starter = new GameObject("Starter");
        starter.SetActive(false);
        starter.AddComponent<EnableAndThenDisableGameObjectOnStart>().objectsToEnableAndDisable = new[] { root };
        starter.SetActive(true);
        return options;
    }

    /// <summary>
    /// Builds one sale element whose dates are today plus fromDays and toDays; languages is
    /// inserted as raw XML, such as a local_codes list.
    /// </summary>
    internal static string Sale(string region, int id, int fromDays, int toDays, string currency = "$", string languages = "") {
        return "<sale region_ID=\"" + region + "\"><promotion_ID>" + id + "</promotion_ID><starting_date>" + Day(fromDays) +
            "</starting_date><ending_date>" + Day(toDays) + "</ending_date><currency>" + currency +
            "</currency><promotion_image_link>https://files.example/star.png</promotion_image_link>" +
            "<promotion_pattern_link>https://files.example/pattern.png</promotion_pattern_link><promotion_color>#00FF00</promotion_color>" +
            "<headline_text>Half price</headline_text><promotion_text>All the trucks for less</promotion_text>" + languages + "</sale>";
    }

    /// <summary>
    /// Dates in yyyy-MM-dd form; e.g. -1 gives yesterday.
    /// </summary>
    static string Day(int days) { return DateTime.Today.AddDays(days).ToString("yyyy-MM-dd"); }

    internal static string Sales(params string[] sales) {
        return "<sales_data><current_sales>" + string.Concat(sales) + "</current_sales></sales_data>";
    }

    // the online check, the time server and the sales list, answered on this machine; the clock may be set off by days
    internal static LocalServer Serve(string xml, int remoteDays = 0) {
        var server = new LocalServer();
        server.Answer("/", "online");
        // Unix milliseconds times 1000, i.e. microseconds; remoteDays moves the server's clock
        // that many days off the device's.
        server.Answer("/actualtime.cgi", "<timestamp time=\"" + DateTimeOffset.UtcNow.AddDays(remoteDays).ToUnixTimeMilliseconds() * 1000 + "\"/>");
        // With a null list the path gets no answer, so the download fails.
        if (xml != null) server.Answer(XmlPath, xml);
        return server;
    }

    // starts the game; the sales listeners of earlier sessions' managers are let go
    internal static void Start(Action<UnityEngine.SceneManagement.Scene> build = null) {
        // The road-level helpers' scenes manager is built first, then the test's own objects.
        Scenes.Start(CCScenesManager.SceneName_ScenesManager, scene => { Program.BuildScenesManager(scene); build?.Invoke(scene); });
        XMLSerializationManager.onSalesCallback = null;
    }

    // steps the game until the condition holds, giving the answers of the server on this machine real time to come
    static void Until(Func<bool> condition, float seconds = 10f) {
        // The time budget counts game frames, not wall time; each 1 ms sleep lets the server's
        // answers reach the game.
        for (float t = 0; t < seconds && !condition(); t += Host.FrameTime) {
            Host.Step();
            System.Threading.Thread.Sleep(1);
        }
        // Fails the test when the time runs out before the condition holds.
        Assert.True(condition());
    }

    static bool Shown(GetFullVersionCanvasOptions options) {
        return options != null && options.gameObject.activeSelf && options.GetComponent<CanvasGroup>().alpha == 1f;
    }

    [Fact]
    public void A_region_in_sale_is_offered_the_sale_after_the_title_screen_loads_once_a_session() {
        // Both regions are on sale from yesterday to tomorrow; the checks expect the US sale, ID
        // 5.
        using (var server = Serve(Sales(Sale("FR", 4, -1, 1, "€"), Sale("US", 5, -1, 1)))) {
            Start();
            GetFullVersionCanvasOptions title = null, garage = null;
            Host.OnSceneLoad(CCScenesManager.SceneName_TitleScreen, scene => title = OfferScene());
            Host.OnSceneLoad(CCScenesManager.SceneName_Garage, scene => garage = OfferScene());
            Until(() => Shown(title), 20f);
            // Remembered so the garage visit can show the list is not downloaded again.
            int asked = server.Requests.Count(r => r == XmlPath);

            var manager = XMLSerializationManager.Instance;
            Assert.True(manager.InSales);
            Assert.Equal("Half price", title.titleText.text);
            Assert.Equal("All the trucks for less", title.descriptionText.text);
            Assert.Equal("Restore", title.restoreText.text);
            // The regular price shown struck through, followed by the sale price.
            Assert.Equal(" " + title.StrikeThrough("$0.99") + "  / $0.99", title.priceText.text);
            // The sale's color #00FF00 equals Color.green.
            Assert.Equal(Color.green, title.buyButtonImage.color);
            Assert.Equal(Color.green, title.backgroundColor.color);
            Assert.True(title.salesImage.enabled && title.salesImage.sprite != null && title.backgroundImage.texture != null);
            // The first showing stores the promotion ID and sets the count to 1.
            Assert.Equal(5, PlayerPrefs.GetInt(XMLSerializationManager.current_promotion_ID));
            Assert.Equal(1, PlayerPrefs.GetInt(XMLSerializationManager.promotion_times_showed));

            Until(() => !CCScenesManager.Instance.isFading);
            CCScenesManager.Instance.FadeAndLoadScene(CCScenesManager.SceneName_Garage);
            // The garage canvas gets the sale texts but must not be shown again in the same
            // session.
            Until(() => garage != null && garage.titleText.text == "Half price", 8f);
            Host.Run(2f);
            Assert.Same(garage, manager.canvasOptions);
            Assert.False(Shown(garage));
            Assert.Equal(1, PlayerPrefs.GetInt(XMLSerializationManager.promotion_times_showed));
            Assert.Equal(asked, server.Requests.Count(r => r == XmlPath));

            new GameObject("Buy").AddComponent<ShowHidePanel>().BuyFullProduct();
            // Buying during a sale purchases the full_product_sales product.
            Assert.Contains("Purchasing product asychronously: 'full_product_sales'", Scenes.Log);
        }
    }

    [Theory]
    [InlineData("FR", 0, -1, 1, "", "no matches in region and possible languages")]
    [InlineData("US", 0, -1, 1, "<local_codes><code>fr</code></local_codes>", "no matches in region and possible languages")]
    [InlineData("US", 5, -1, 1, "", "the user changed the day in their device. Not offering sales...")]
    [InlineData("US", 0, -9, -2, "", "current day is not in range")]
    public void No_sale_out_of_the_region_language_clock_or_dates(string region, int remoteDays, int fromDays, int toDays, string languages, string logged) {
        using (Serve(Sales(Sale(region, 5, fromDays, toDays, "$", languages)), remoteDays)) {
            Start();
            Until(() => XMLSerializationManager.Instance.SalesCalculated);
            Assert.False(XMLSerializationManager.Instance.InSales);
            Assert.Contains(logged, Scenes.Log);
        }
    }

    [Fact]
    public void A_sales_list_that_fails_to_come_is_asked_again_a_second_later() {
        using (var server = Serve(null)) {
            Start();
            // No sales list is answered yet, so the first download fails.
            Until(() => Scenes.Log.Contains("could not deserialize"));
            var manager = XMLSerializationManager.Instance;
            Assert.False(manager.SalesCalculated);

            server.Answer(XmlPath, Sales(Sale("US", 5, -1, 1)));
            int asked = server.Requests.Count(r => r == XmlPath);
            // Points the web base at a port with nothing listening, so the reload fails to
            // connect.
            Environment.SetEnvironmentVariable("UNITY_STUB_WEB_BASE", "http://127.0.0.1:1/");
            manager.ReloadSalesData();
            Until(() => Scenes.Log.Contains("Cannot connect to destination host"));
            Environment.SetEnvironmentVariable("UNITY_STUB_WEB_BASE", server.Base);
            // The base is restored, but for half a second the retry has not happened yet.
            Host.Run(0.5f);
            Assert.False(manager.InSales);
            Until(() => manager.InSales, 4f);
            // Exactly one more request reached the server: the failed connection never got there,
            // and the retry a second later did.
            Assert.Equal(asked + 1, server.Requests.Count(r => r == XmlPath));
        }
    }

    [Fact]
    public void The_offer_is_shown_three_times_a_promotion_at_most() {
        using (Serve(Sales(Sale("US", 5, -1, 1)))) {
            GetFullVersionCanvasOptions options = null;
            Start(scene => options = OfferScene());
            // A promotion with the same ID that was already shown 3 times must not be shown again.
            PlayerPrefs.SetInt(XMLSerializationManager.last_promotion_ID, 5);
            PlayerPrefs.SetInt(XMLSerializationManager.promotion_times_showed, 3);
            Until(() => XMLSerializationManager.Instance.SalesCalculated);
            Host.Run(2f);
            Assert.True(XMLSerializationManager.Instance.InSales);
            Assert.Equal("Half price", options.titleText.text);
            Assert.False(Shown(options));
            // The count stays at 3 when the offer is held back.
            Assert.Equal(3, PlayerPrefs.GetInt(XMLSerializationManager.promotion_times_showed));
        }
    }

    [Fact]
    public void A_new_promotion_matched_on_the_language_starts_its_own_count() {
        using (Serve(Sales(Sale("US", 7, -1, 1, "$", "<local_codes><code>en</code></local_codes>")))) {
            GetFullVersionCanvasOptions options = null;
            Start(scene => options = OfferScene());
            // The stored ID 5 differs from the served 7, so the count of 3 does not apply.
            PlayerPrefs.SetInt(XMLSerializationManager.last_promotion_ID, 5);
            PlayerPrefs.SetInt(XMLSerializationManager.promotion_times_showed, 3);
            Until(() => Shown(options), 20f);
            Assert.Equal(7, PlayerPrefs.GetInt(XMLSerializationManager.current_promotion_ID));
            Assert.Equal(7, PlayerPrefs.GetInt(XMLSerializationManager.last_promotion_ID));
            // The new promotion's count restarts at 1 and it becomes the last promotion.
            Assert.Equal(1, PlayerPrefs.GetInt(XMLSerializationManager.promotion_times_showed));
        }
    }

    [Fact]
    public void A_sale_matched_on_the_language_is_not_replaced_by_a_later_sale_of_the_region() {
        // Sale 7 matches by language and comes first; the region-only sale 5 follows it.
        using (Serve(Sales(Sale("US", 7, -1, 1, "$", "<local_codes><code>en</code></local_codes>"), Sale("US", 5, -1, 1)))) {
            Start();
            Until(() => XMLSerializationManager.Instance.InSales);
            Assert.Equal(7, PlayerPrefs.GetInt(XMLSerializationManager.current_promotion_ID));
            Assert.Equal(7, PlayerPrefs.GetInt(XMLSerializationManager.last_promotion_ID));
        }
    }

    [Fact]
    public void A_premium_user_is_offered_no_sale() {
        using (var server = Serve(Sales(Sale("US", 5, -1, 1)))) {
            Start();
            Host.Step();
            // The full version is bought before the system info is ready, so the sales check runs
            // for a premium user.
            PaidStore.Install();
            UnityEngine.Object.FindObjectOfType<CompleteProject.Purchaser>().BuyFullProduct();
            var info = XMLSerializationManager.Instance.GetComponentInChildren<GetCurrentSystemInfo>();
            Until(() => info.Init);
            Host.Run(1f);
            // Gives the server real time to receive any request that might still come.
            System.Threading.Thread.Sleep(100);
            // A premium user never asks for the sales list.
            Assert.DoesNotContain(XmlPath, server.Requests);
            Assert.False(XMLSerializationManager.Instance.InSales);
        }
    }
}
