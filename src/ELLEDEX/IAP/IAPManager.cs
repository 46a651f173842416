using System;
using UnityEngine.Purchasing;

namespace ELLEDEX.IAP
{
    /// <summary>
    /// The parents area's way to Unity IAP: a restore request goes to the Purchaser, and each
    /// bought product is told to the listeners (analytics).
    /// </summary>
    public class IAPManager : Singleton<IAPManager>
    {
        public static event Action<Product> OnProductBoughtCallbackProduct;

        public void OnRestoreButtonClick()
        {
            CompleteProject.Purchaser purchaser = FindObjectOfType<CompleteProject.Purchaser>();
            if (purchaser != null)
            {
                purchaser.RestorePurchases();
            }
        }

        public static void OnProductBought(Product product)
        {
            if (OnProductBoughtCallbackProduct != null)
            {
                OnProductBoughtCallbackProduct(product);
            }
        }
    }
}
