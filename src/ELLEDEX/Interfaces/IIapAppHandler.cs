/*
 * App-side hooks for Unity IAP. AddProductsToBuilder registers products on the
 * ConfigurationBuilder that store initialization consumes, OnProductBoughtComplete handles a
 * finished purchase and returns a flag, OnPurchaseFailed receives the product and
 * PurchaseFailureReason, and OnProductRecuperated signals a recovered product.
 */
using UnityEngine.Purchasing;

namespace ELLEDEX.Interfaces
{
    public interface IIapAppHandler
    {
        void OnProductRecuperated();
        void AddProductsToBuilder(ConfigurationBuilder builder);

        /// <summary>
        /// This will be called when a purchase completes.
        /// </summary>
        /// <param name="p">The product that was purchased.</param>
        bool OnProductBoughtComplete(Product p);
        
        /// <summary>
        /// This is the callback behaviour for the OnPurchaseFailed event.
        /// Called when a purchase fails.
        /// </summary>
        /// <param name="item">The product that failed to be purchased.</param>
        /// <param name="r">The reason why the purchase failed.</param>
        void OnPurchaseFailed(Product item, PurchaseFailureReason r);
    }
}
