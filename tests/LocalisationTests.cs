/*
 * Checks that the garage's title, the other game's image and text, and the full-version offer
 * follow the device language. Garage boots, sets the sales data's special-title flag and the
 * system language, builds the scene when it loads, and restores English afterwards. Shown then
 * reads the seven shown values in a fixed order, three sprite names followed by four texts, for
 * each test to compare.
 */
using ELLEDEX;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LocalisationTests {
    static Sprite Art(string name) {
        var sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        // Each sprite is named so that Shown can tell the sprites apart by name.
        sprite.name = name;
        return sprite;
    }

    /// <summary>
    /// Set by the build callback on each load and read by Shown.
    /// </summary>
    static AssignSpriteDependingOnDeviceLanguage title;
    static GetFullVersionCanvasOptions offer;

    // boots on a system language, then loads the garage with its localised title and its offer canvas
    static void Garage(SystemLanguage language, bool specialTitle = false) {
        Scenes.Boot();
        // Set before the load so the offer canvas finds it when it starts.
        Singleton<XMLSerializationManager>.Instance.SpecialTitleText = specialTitle;
        Application.systemLanguage = language;
        Host.OnSceneLoad(CCScenesManager.SceneName_Garage, scene => {
            var root = new GameObject("Garage");
            // The root stays inactive while the fields are filled, so the components pick a
            // language only once all their data is set.
            root.SetActive(false);
            title = Program.Child(root, "Title").AddComponent<AssignSpriteDependingOnDeviceLanguage>();
            title.imageTitleRenderer = Program.Child(root, "Title image").AddComponent<Image>();
            title.titleRenderer = Program.Child(root, "Title sprite").AddComponent<SpriteRenderer>();
            title.tomLocalizedImage = Program.Child(root, "Other game").AddComponent<Image>();
            title.tomGetItNowText = Program.Child(root, "Get it now").AddComponent<Text>();
            title.defaultLocalizedTitleImage = Art("title");
            title.defaultLocalizedTomImage = Art("game");
            title.defaultGetItNowText = "Get it now!";
            // Three listed languages, each with a locale code. German is absent so that it takes
            // the defaults, and "en" is the code the Unknown case resolves to.
            title.localizedImages = new[] {
                new AssignSpriteDependingOnDeviceLanguage.LocalizedImage { language = SystemLanguage.Spanish, unknownUnityLanguageString = "es",
                    titleSprite = Art("title_es"), sprite = Art("game_es"), getItNowText = "¡Descárgalo!" },
                new AssignSpriteDependingOnDeviceLanguage.LocalizedImage { language = SystemLanguage.English, unknownUnityLanguageString = "en",
                    titleSprite = Art("title_en"), sprite = Art("game_en"), getItNowText = "Get it now" },
                new AssignSpriteDependingOnDeviceLanguage.LocalizedImage { language = SystemLanguage.French, unknownUnityLanguageString = "fr",
                    titleSprite = Art("title_fr"), sprite = Art("game_fr"), getItNowText = "Télécharge-le !" },
            };
            offer = Program.Child(root, "Offer", typeof(RectTransform)).AddComponent<GetFullVersionCanvasOptions>();
            offer.titleText = Program.Child(offer.gameObject, "Title").AddComponent<Text>();
            offer.descriptionText = Program.Child(offer.gameObject, "Description").AddComponent<Text>();
            offer.restoreText = Program.Child(offer.gameObject, "Restore").AddComponent<Text>();
            var localizator = offer.gameObject.AddComponent<SecondMenuLocalizator>();
            localizator.defaultLocalization = new SecondMenuLocalizator.LocalizedText { getFullVersion = "Full version", information = "All trucks", restoreIAP = "Restore" };
            // French is the one language with offer texts, so any other language shows the
            // defaults.
            localizator.localizedText = new[] { new SecondMenuLocalizator.LocalizedText { language = SystemLanguage.French,
                getFullVersion = "Version complète", information = "Tous les camions", restoreIAP = "Restaurer" } };
            root.SetActive(true);
        });
        try {
            CCScenesManager.Instance.FadeAndLoadScene(CCScenesManager.SceneName_Garage);
            Host.Run(3f);
        } finally {
            // Restored in finally so that a failing load does not leave the next test on another
            // language.
            Application.systemLanguage = SystemLanguage.English;
        }
    }

    static string[] Shown() {
        // Order: title image, title sprite, other game image, its get-it-now text, then the
        // offer's title, description and restore texts.
        return new[] { title.imageTitleRenderer.sprite.name, title.titleRenderer.sprite.name, title.tomLocalizedImage.sprite.name,
            title.tomGetItNowText.text, offer.titleText.text, offer.descriptionText.text, offer.restoreText.text };
    }

    [Fact]
    public void The_title_the_other_game_and_the_offer_follow_the_system_language() {
        Garage(SystemLanguage.French);
        Assert.Equal(new[] { "title_fr", "title_fr", "game_fr", "Télécharge-le !", "Version complète", "Tous les camions", "Restaurer" }, Shown());
    }

    [Fact]
    public void An_unlisted_language_keeps_the_defaults_and_an_unknown_one_goes_by_the_device_locale() {
        Garage(SystemLanguage.German);
        Assert.Equal(new[] { "title", "title", "game", "Get it now!", "Full version", "All trucks", "Restore" }, Shown());

        // with no Java bridge the device locale reads "en"
        Garage(SystemLanguage.Unknown);
        // Only the four title and other-game values are compared here.
        Assert.Equal(new[] { "title_en", "title_en", "game_en", "Get it now" }, new[] { Shown()[0], Shown()[1], Shown()[2], Shown()[3] });
    }

    [Fact]
    public void A_special_offer_title_from_the_sales_data_is_kept() {
        Garage(SystemLanguage.French, true);
        // With the special title flag set, the offer title is left empty while the description
        // still follows French.
        Assert.Equal("", offer.titleText.text);
        Assert.Equal("Tous les camions", offer.descriptionText.text);
    }
}
