/*
 * Tests the full version UI. Objects shown or hidden by user type, the full version offer panel
 * and its texts, the promo image slots, and what a purchase changes. The offer scene comes from
 * SalesOfferTests, and buying goes through a Purchaser with PaidStore installed.
 */
using CompleteProject;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FullVersionUITests {
    /// <summary>
    /// The object is created inactive so activateIfFullVersion is set before the component wakes.
    /// Reactivating it lets the component decide whether it stays active.
    /// </summary>
    static GameObject ForUserType(string name, bool full) {
        var go = new GameObject(name);
        go.SetActive(false);
        go.AddComponent<ActivateDependingOfUserType>().activateIfFullVersion = full;
        go.SetActive(true);
        return go;
    }

    /// <summary>
    /// Builds a promo slot: a foreground and a background Image on RectTransform children of
    /// parent, sharing the given sprites.
    /// </summary>
    static UIImagesChanger.PurchaseImage Slot(GameObject parent, string name, Sprite[] sprites) {
        return new UIImagesChanger.PurchaseImage {
            image = Program.Child(parent, name, typeof(RectTransform)).AddComponent<Image>(),
            backgroundImage = Program.Child(parent, name + " background", typeof(RectTransform)).AddComponent<Image>(),
            sprites = sprites
        };
    }

    [Fact]
    public void The_full_version_objects_follow_the_user_type_and_the_offer_goes_once_bought() {
        // The callback is static, so it is cleared before anything is built to start the test from
        // an empty handler.
        Purchaser.onFullProductBoughtCallback = null;
        GetFullVersionCanvasOptions options = null;
        GameObject freeOnly = null, fullOnly = null;
        UIImagesChanger promo = null;
        var sprites = new[] { Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero), Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero) };
        // The served offer lasts for the using block and is disposed when the block ends.
        using (SalesOfferTests.Serve(null)) {
            SalesOfferTests.Start(scene => {
                options = SalesOfferTests.OfferScene();
                freeOnly = ForUserType("Get the full version", false);
                fullOnly = ForUserType("Thanks for buying", true);
                var shop = new GameObject("Shop", typeof(RectTransform));
                shop.SetActive(false);
                promo = shop.AddComponent<UIImagesChanger>();
                promo.leftImage = Slot(shop, "Left", sprites);
                promo.centerImage = Slot(shop, "Center", sprites);
                promo.rightImage = Slot(shop, "Right", sprites);
                shop.SetActive(true);
            });
            Host.Step(2);
            var manager = XMLSerializationManager.Instance;
            // After two steps the manager holds these canvas options, the panel is hidden, and the
            // title and price are filled in.
            Assert.Same(options, manager.canvasOptions);
            Assert.False(options.gameObject.activeSelf);
            Assert.True(Object.FindObjectOfType<EnableAndThenDisableGameObjectOnStart>() == null);
            Assert.Equal("Full version", options.titleText.text);
            Assert.Equal("$0.99", options.priceText.text);
            Assert.True(freeOnly.activeSelf);
            Assert.False(fullOnly.activeSelf);

            options.GetComponent<ShowHidePanel>().ShowPanel(options.GetComponent<CanvasGroup>());
            Host.Run(1.5f);
            Assert.Equal(1f, options.GetComponent<CanvasGroup>().alpha);
            // The store is installed before the purchase. Buying flips the user type objects at
            // once.
            PaidStore.Install();
            Object.FindObjectOfType<Purchaser>().BuyFullProduct();
            Assert.False(freeOnly.activeSelf);
            Assert.True(fullOnly.activeSelf);
            Host.Run(1.5f);
            // 1.5 s after buying the panel is hidden but still exists. After another 1.6 s Unity's
            // == reports both panel and manager destroyed.
            Assert.False(options.gameObject.activeSelf);
            Assert.True(options != null && manager != null);
            Host.Run(1.6f);
            Assert.True(options == null && manager == null);

            // The left slot shows sprites[1] at once. The centre background fills in 1.5 s later,
            // still partly transparent, while the centre image stays empty.
            Assert.Same(sprites[1], promo.leftImage.backgroundImage.sprite);
            Assert.Same(sprites[1], promo.leftImage.image.sprite);
            Assert.Null(promo.centerImage.backgroundImage.sprite);
            Host.Run(1.5f);
            Assert.Same(sprites[1], promo.centerImage.backgroundImage.sprite);
            Assert.True(promo.centerImage.backgroundImage.color.a < 1f);
            Assert.Null(promo.centerImage.image.sprite);
        }
    }
}
