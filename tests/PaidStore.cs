using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

// The one way to a paid store, and it lies among the tests: the module takes payment and delivers the product.
// Install it before the Purchaser starts; Scenes.Start puts the unpaid store back.
class PaidStore : StandardPurchasingModule {
    public static void Install() { Use(new PaidStore()); }
    public static void Uninstall() { Use(null); }

    protected override void Purchase(Product product, IStoreListener listener, System.Collections.Generic.ISet<Product> pending) {
        Deliver(product, listener, pending);
    }
}
