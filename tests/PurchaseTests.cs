/*
 * Checks purchasing against the store that Scenes.Start provides. An unpaid store declines, a paid
 * store installed by PaidStore.Install grants premium and unlocks game modes and garage panels,
 * and restore asks the store only on the iPhone platform.
 */
using System.Reflection;
using CompleteProject;
using UnityEngine;
using Xunit;

public class PurchaseTests {
    // the store connection is static and outlives a test: a fresh one is made by this session's Purchaser
    static Purchaser StartWithFreshStore() {
        // The private static controller is cleared through reflection. Both arguments are null
        // because the field is static and is being reset.
        typeof(Purchaser).GetField("m_StoreController", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        Scenes.Start();
        // The static callback is cleared after the scene starts, so handlers from earlier tests
        // cannot add to this test's count.
        Purchaser.onFullProductBoughtCallback = null;
        // One step lets initialization finish before the Purchaser is looked up and checked.
        Host.Step();
        return Object.FindObjectOfType<Purchaser>();
    }

    [Fact]
    public void Buying_from_the_unpaid_store_fails_and_unlocks_nothing() {
        var purchaser = StartWithFreshStore();
        Assert.True(purchaser.IsInitialized());
        Assert.Equal("$0.99", Purchaser.GetLocalizedPriceString());
        Assert.Equal("$0.99", Purchaser.GetLocalizedSalesPriceString());

        // The purchase is started through a fresh ShowHidePanel, the same way a buy button would
        // start it.
        new GameObject("Buy button").AddComponent<ShowHidePanel>().BuyFullProduct();
        Host.Step();

        Assert.Contains("Purchasing product asychronously: 'full_product'", Scenes.Log);
        Assert.Contains("OnPurchaseFailed: FAIL. Product: 'full_product', PurchaseFailureReason: PaymentDeclined", Scenes.Log);
        Assert.False(PlayerPrefs.HasKey(Purchaser.kPremiumUser));
        Assert.False(SaveParams.Instance.data.gameMode_bulldozer);
    }

    [Fact]
    public void A_paid_purchase_makes_a_premium_user_and_unlocks_the_garage_panels() {
        var purchaser = StartWithFreshStore();
        var garage = new GameObject("Garage").AddComponent<SecondMenuCarSelector>();
        var locked = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
        var unlocked = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
        foreach (var name in new[] { "p_foreuse", "p_bulldozer", "p_pelleteuse", "p_grue" }) {
            var panel = new GameObject(name, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(BeepScale));
            // Each of the four garage panel fields is given a selector with a locked and an
            // unlocked sprite.
            Program.Set(garage, name, new PanelSelector { panel = panel, spriteLocked = locked, spriteUnlocked = unlocked });
        }
        int told = 0;
        Purchaser.onFullProductBoughtCallback += () => told++;
        UnityEngine.Purchasing.Product bought = null;
        System.Action<UnityEngine.Purchasing.Product> onBought = p => bought = p;
        // This handler is removed right after the purchase, because it is a static event that
        // would otherwise keep this test's handler.
        ELLEDEX.IAP.IAPManager.OnProductBoughtCallbackProduct += onBought;

        // The paid store is installed before buying. The results are checked with no further step,
        // so the purchase is expected to complete at once.
        PaidStore.Install();
        purchaser.BuyFullProduct();
        ELLEDEX.IAP.IAPManager.OnProductBoughtCallbackProduct -= onBought;

        Assert.Equal(1, PlayerPrefs.GetInt(Purchaser.kPremiumUser));
        Assert.Equal(1, told);
        Assert.Equal("full_product", bought.definition.id);
        Assert.True(SaveParams.Instance.data.gameMode_bulldozer && SaveParams.Instance.data.gameMode_pelleteuse);
        Assert.Same(unlocked, garage.p_bulldozer.rend.sprite);
        Assert.True(garage.p_foreuse.gameModeAvailable);
    }

    [Theory]
    [InlineData(RuntimePlatform.IPhonePlayer, "RestorePurchases continuing: True. If no further messages, no purchases available to restore.")]
    [InlineData(RuntimePlatform.Android, "RestorePurchases FAIL. Not supported on this platform. Current = Android")]
    public void Restore_asks_the_store_on_Apple_platforms_only_and_restores_nothing(RuntimePlatform platform, string logged) {
        StartWithFreshStore();
        var before = Application.platform;
        // The platform is switched only for the restore call and restored in finally, so later
        // tests see the original value.
        Application.platform = platform;
        try {
            ELLEDEX.IAP.IAPManager.Instance.OnRestoreButtonClick();
        } finally {
            Application.platform = before;
        }

        Assert.Contains(logged, Scenes.Log);
        // The "started" line is expected only on the iPhone platform. On both platforms no premium
        // flag is stored.
        Assert.Equal(platform == RuntimePlatform.IPhonePlayer, Scenes.Log.Contains("RestorePurchases started ..."));
        Assert.False(PlayerPrefs.HasKey(Purchaser.kPremiumUser));
    }
}
