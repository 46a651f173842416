/*
 * Tests the title screen's other-games container against a LocalServer that answers the board's
 * lists, cards and attachments. The constructor sets a 1920 x 1080 phone screen and Dispose undoes
 * it. Screen builds the title scene with its managers and a container holding two default games,
 * and the tests wait for the grid to hold the expected cards. One test runs a full list through
 * opening, a store tap and closing. One covers a description card without a checklist, and one
 * checks that the default games stay when the list fails or there is no network.
 */
using System;
using System.Linq;
using ELLEDEX;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// On a phone screen (set back afterwards).
public class OtherGamesTests : IDisposable {
    const string Api = "/1/", Query = "/?url&key=YOUR_TRELLO_API_KEY&Token=YOUR_TRELLO_TOKEN";

    public OtherGamesTests() { Host.SetScreen(1920, 1080, 440f); }
    /// <summary>
    /// Reachability is reset too, since the fallback test changes it.
    /// </summary>
    public void Dispose() { Host.SetScreen(2048, 1536, 264f); Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; }

    // The title screen's other games: the UI, GA, blocking and other-games managers (the card prefab registered as an
    // asset), and the container with its button, list, grid and two default games laid in the grid.
    class Screen {
        public OtherGameContainerBasic container;
        public RectTransform content;
        public GameObject mango;
        public Button open, close;

        public Screen() {
            GoogleAnalyticsV4.Hits.Clear();
            // The card prefab the manager instantiates for each game: an image holding a banner
            // and a store button, which the first test clicks.
            var card = Host.Asset(() => {
                var go = new GameObject("OtherGame", typeof(RectTransform));
                var image = Program.Child(go, "Image", typeof(RectTransform), typeof(RawImage));
                Program.Child(image, "Banner", typeof(RectTransform), typeof(RawImage));
                Program.Child(image, "Store", typeof(RectTransform), typeof(Button));
                return go;
            });
            Scenes.Start(CCScenesManager.SceneName_TitleScreen, scene => {
                var root = new GameObject("Title", typeof(RectTransform));
                // The root stays inactive until every field is set, so the managers and the
                // container start with their links in place.
                root.SetActive(false);
                Program.Child(root, "UIManager").AddComponent<UIManager>();
                var ga = Program.Child(root, "GAManager");
                Program.Child(ga, "Tracker").AddComponent<CustomGoogleAnalyticsV4>();
                ga.AddComponent<GAManager>();
                Program.Child(root, "Blocking").AddComponent<CR.Managers.BlockingCanvasRoadworksManager>();
                var manager = Program.Child(root, "OtherGameManager").AddComponent<OtherGameManagerBasic>();
                manager.OtherGamePrefab = card;
                manager.ApplicationPrefix = "play.google.com/store/apps/details?id=";

                var containerObject = Program.Child(root, "OtherGames", typeof(RectTransform));
                var elements = Program.Child(containerObject, "Elements", typeof(RectTransform));
                var list = Program.Child(elements, "List", typeof(RectTransform));
                // The grid lays out cells 500 wide with 20 between them, so neighbouring cells are
                // 520 apart, as the fallback test's 265 and 785 show.
                content = (RectTransform)Program.Child(list, "Content", typeof(RectTransform), typeof(BasicGridLayout)).transform;
                var grid = content.GetComponent<BasicGridLayout>();
                grid.cellSize = new Vector2(500f, 300f);
                grid.spacing = new Vector2(20f, 0f);
                var looper = list.AddComponent<UIScrollLooper>();
                looper.GetComponent<ScrollRect>().content = content;
                container = containerObject.AddComponent<OtherGameContainerBasic>();
                container.elementsParent = elements.transform;
                container.uiScrollLooper = looper;
                container.openOtherGamesButton = open = Program.Child(root, "OtherGamesButton", typeof(RectTransform)).AddComponent<Button>();
                container.closeButton = close = Program.Child(elements, "Close", typeof(RectTransform)).AddComponent<Button>();
                container.otherGamesIcon = Program.Child(root, "Icon", typeof(RectTransform)).AddComponent<RawImage>();
                container.newGroup = Program.Child(root, "New", typeof(RectTransform));
                container.FirstElementBackground = Program.Child(elements, "FirstBackground", typeof(RectTransform));
                container.mango = mango = Program.Child(elements, "Mango", typeof(RectTransform));
                container.onLoadedDestroyGameObject = Program.Child(elements, "Loading", typeof(RectTransform));
                // Two default games are placed in the grid before any download; they remain when
                // the list cannot be had.
                for (int i = 0; i < 2; i++) {
                    var game = Program.Child(content.gameObject, "Default" + i, typeof(RectTransform));
                    Program.Child(game, "Image", typeof(RectTransform), typeof(RawImage));
                    container.Games.Add(game);
                }
                root.SetActive(true);
            });
        }
    }

    // lets a server on this machine answer between frames
    internal static void RunUntil(Func<bool> condition) {
        // Runs up to 600 frames with a 10 ms sleep after each, at least six seconds of real time,
        // since the server answers on other threads. The final assert fails if the condition never
        // held.
        for (int i = 0; i < 600 && !condition(); i++) {
            Host.Step();
            System.Threading.Thread.Sleep(10);
        }
        Assert.True(condition());
    }

    /// <summary>
    /// E.g. Attachments("a", "b") gives [{"url":"a"},{"url":"b"}], the shape of an attachments
    /// answer.
    /// </summary>
    static string Attachments(params string[] urls) { return "[" + string.Join(",", urls.Select(u => "{\"url\":\"" + u + "\"}")) + "]"; }

    /// <summary>
    /// Clicks with an event from the current EventSystem rather than with null.
    /// </summary>
    static void Click(Button button) { button.OnPointerClick(new PointerEventData(EventSystem.current)); }

    [Fact]
    public void The_list_from_the_server_fills_the_grid_and_a_tap_opens_the_store_page() {
        using (var server = new LocalServer()) {
            // Two lists: "self", named This game, whose cards give a package and a name, and
            // "truck", the one game expected in the grid.
            server.Answer(Api + "board/YOUR_TRELLO_BOARD_ID/lists/", "[{\"id\":\"self\",\"name\":\"This game\"},{\"id\":\"truck\",\"name\":\"Truck game\"}]");
            server.Answer(Api + "list/self/cards/", "[{\"id\":\"selfpackage\",\"name\":\"package\"},{\"id\":\"selfname\",\"name\":\"name\"}]");
            server.Answer(Api + "cards/selfpackage/attachments/", Attachments("http://store.example/com.game.standin"));
            server.Answer(Api + "list/truck/cards/", "[{\"id\":\"n\",\"name\":\"name\"},{\"id\":\"p\",\"name\":\"package\"},{\"id\":\"t\",\"name\":\"titleImage\"},{\"id\":\"new\",\"name\":\"new\"}]");
            server.Answer(Api + "cards/n/attachments/", Attachments("http://apps.example/truck", "http://play.google.com/store/apps/details?id=com.studio.truck"));
            server.Answer(Api + "cards/p/attachments/", Attachments("http://store.example/com.studio.truck"));
            server.Answer(Api + "cards/t/attachments/", Attachments("http://images.example/French.png", "http://images.example/English.png"));
            server.Answer(Api + "cards/new/attachments/", "[]");
            var screen = new Screen();
            // A single card remains, the truck game, so the two defaults are gone.
            RunUntil(() => screen.content.childCount == 1);
            Host.Run(1.6f);

            // The self list's name card is never fetched, and of the two title images only the
            // English one is.
            Assert.DoesNotContain(server.Requests, r => r.Contains("selfname"));
            Assert.Contains("/English.png", server.Requests);
            // Unity's == null is true for a destroyed object, which is what this checks.
            Assert.True(screen.mango == null);
            Assert.True(screen.container.newGroup.activeSelf);
            Assert.DoesNotContain(Scenes.Log, l => l.Contains("Exception"));

            Click(screen.open);
            Assert.True(screen.container.elementsParent.gameObject.activeSelf);
            Assert.Equal(ScreenType.other_games_screen, GAManager.Instance.CurrentScreen);
            var card = screen.content.GetChild(0);
            Click(card.GetComponentInChildren<Button>());
            // The store link is a market URL for com.studio.truck with a referrer; the referrer
            // content and the GA label both turn its dots into underscores.
            Assert.Equal(new[] { "market://details?id=com.studio.truck&referrer=utm_medium%3DOtherGames%26utm_content%3Dcom_studio_truck" }, Host.OpenedUrls);
            Assert.Contains(GoogleAnalyticsV4.Hits.OfType<EventHitBuilder>(), h => h.GetEventAction() == "othergames" && h.GetEventLabel() == "click_com_studio_truck");

            // Closing hides the list and sets the splash screen as current again.
            Click(screen.close);
            Assert.False(screen.container.elementsParent.gameObject.activeSelf);
            Assert.Equal(ScreenType.splash_screen, GAManager.Instance.CurrentScreen);
        }
    }

    [Fact]
    public void A_description_card_without_a_checklist_still_leaves_its_game_in_the_grid() {
        using (var server = new LocalServer()) {
            server.Answer(Api + "board/YOUR_TRELLO_BOARD_ID/lists/", "[{\"id\":\"truck\",\"name\":\"Truck game\"}]");
            // A featuredAppTitle card with empty attachments and checklists comes first, and the
            // truck game must still get its card.
            server.Answer(Api + "list/truck/cards/", "[{\"id\":\"d\",\"name\":\"featuredAppTitle\"},{\"id\":\"n\",\"name\":\"name\"},{\"id\":\"t\",\"name\":\"titleImage\"}]");
            server.Answer(Api + "cards/d/attachments/", "[]");
            server.Answer(Api + "cards/d/checklists/", "[]");
            server.Answer(Api + "cards/n/attachments/", Attachments("http://play.google.com/store/apps/details?id=com.studio.truck"));
            server.Answer(Api + "cards/t/attachments/", Attachments("http://images.example/English.png"));
            var screen = new Screen();
            RunUntil(() => screen.content.childCount == 1);
            Assert.Contains("/English.png", server.Requests);
        }
    }

    [Fact]
    public void When_the_list_cannot_be_had_the_default_games_fill_the_grid() {
        // Runs once online and once with no network. Neither server has routes, so an online
        // request gets a 404.
        foreach (bool reachable in new[] { true, false }) {
            using (var server = new LocalServer()) {
                Application.internetReachability = reachable ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
                var screen = new Screen();
                Host.Step();
                RunUntil(() => screen.content.childCount == 2);
                // Online, the single request is the failed one and its failure is logged; offline,
                // nothing is requested at all.
                Assert.Equal(reachable ? 1 : 0, server.Requests.Count);
                Assert.Equal(reachable, Scenes.Log.Exists(l => l.EndsWith("Failed to fetch Trello information due to a mystery reason... Exiting OtherGame download")));
                Assert.Equal(new[] { "Default0", "Default1" }, new[] { screen.content.GetChild(0).name, screen.content.GetChild(1).name });
                Assert.Equal(new[] { 265f, 785f }, new[] { screen.content.GetChild(0).localPosition.x, screen.content.GetChild(1).localPosition.x });
            }
        }
    }
}
