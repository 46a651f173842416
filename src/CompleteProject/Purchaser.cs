using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace CompleteProject
{
    // Deriving the Purchaser class from IStoreListener enables it to receive messages from Unity Purchasing.
    public class Purchaser : MonoBehaviour, IStoreListener
    {
        private static IStoreController m_StoreController;          // The Unity Purchasing system.
        private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

        // Product identifiers for all products capable of being purchased. Define them
        // also on each platform's publisher dashboard (iTunes Connect, Google Play Developer Console, etc.)
        public const string kProductIDFullProductGlobal = "full_product";
		public const string kProductIDFullProductSales = "full_product_sales";

		public const string kPremiumUser = "premium_user";
		public const string urlSalesXMLPath = "https://files.example/Carl_Roadworks/carl_sales.xml";

		public static System.Action onFullProductBoughtCallback;

        void Start()
        {
            // If we haven't set up the Unity Purchasing reference
            if (m_StoreController == null)
            {
                // Begin to configure our connection to Purchasing
                InitializePurchasing();
            }

        }
        public void InitializePurchasing()
        {
            // If we have already connected to Purchasing ...
            if (IsInitialized())
            {
                // ... we are done here.
                return;
            }

            // Create a builder, first passing in a suite of Unity provided stores.
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            // Add a product to sell / restore by way of its identifier.
            builder.AddProduct(kProductIDFullProductGlobal, ProductType.NonConsumable);
            builder.AddProduct(kProductIDFullProductSales, ProductType.NonConsumable);

            // Kick off the remainder of the set-up with an asynchrounous call, passing the configuration 
            // and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
            UnityPurchasing.Initialize(this, builder);


			if (FindObjectOfType<GetFullVersionCanvasOptions> () != null) {
				FindObjectOfType<GetFullVersionCanvasOptions> ().SetLocalizedPriceText ();
			}
        }


        public bool IsInitialized()
        {
            // Only say we are initialized if both the Purchasing references are set.
            return m_StoreController != null && m_StoreExtensionProvider != null;
        }


        public void BuyFullProduct(){
			// Buy the full product
			if (Singleton<XMLSerializationManager>.Instance == null) {
				BuyProductID (kProductIDFullProductGlobal);
			} else {
				bool inSales = Singleton<XMLSerializationManager>.Instance.InSales;
				Debug.Log ("in sales: " + inSales.ToString ());
				if (inSales) {
					BuyProductID (kProductIDFullProductSales);
				} else {
					BuyProductID (kProductIDFullProductGlobal);
				}
			}

        }


		public static string GetLocalizedPriceString(){
			if (m_StoreController == null) {
				return string.Empty;
			}
			Product product = m_StoreController.products.WithID(kProductIDFullProductGlobal);
			if (product != null) {
				return product.metadata.localizedPriceString;
			} else {
				return "/";
			}
		}
		public static string GetLocalizedSalesPriceString(){
			if (m_StoreController == null) {
				return string.Empty;
			}
			Product product = m_StoreController.products.WithID(kProductIDFullProductSales);
			if (product != null) {
				return product.metadata.localizedPriceString;
			} else {
				return "/";
			}
		}

        void BuyProductID(string productId)
        {
            if (IsInitialized())
            {
                // ... look up the Product reference with the general product identifier and the Purchasing 
                // system's products collection.
                Product product = m_StoreController.products.WithID(productId);

                // If the look up found a product for this device's store and that product is ready to be sold ... 
                if (product != null && product.availableToPurchase)
                {
                    Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                    // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed 
                    // asynchronously.
                    m_StoreController.InitiatePurchase(product);
                }
                // Otherwise ...
                else
                {
                    // ... report the product look-up failure situation  
                    Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                }
            }
            // Otherwise ...
            else
            {
                // ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or 
                // retrying initiailization.
                Debug.Log("BuyProductID FAIL. Not initialized.");
            }
        }


        // Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
        // Apple currently requires explicit purchase restoration for IAP.
        public void RestorePurchases()
        {
            // If Purchasing has not yet been set up ...
            if (!IsInitialized())
            {
                // ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
                Debug.Log("RestorePurchases FAIL. Not initialized.");
                return;
            }

            // If we are running on an Apple device ... 
            if (Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.OSXPlayer)
            {
                // ... begin restoring purchases
                Debug.Log("RestorePurchases started ...");

                // Fetch the Apple store-specific subsystem.
                var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
                // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
                // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
                apple.RestoreTransactions((result) => {
                    // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                        // no purchases are available to be restored.
                        Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
                    });
            }
            // Otherwise ...
            else
            {
                // We are not running on an Apple device. No work is necessary to restore purchases.
                Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            }
        }


        //  
        // --- IStoreListener
        //

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            // Purchasing has succeeded initializing. Collect our Purchasing references.

            // Overall Purchasing system, configured with products for this application.
            m_StoreController = controller;
            // Store specific subsystem, for accessing device-specific store features.
            m_StoreExtensionProvider = extensions;
        }


        public void OnInitializeFailed(InitializationFailureReason error)
        {
            // Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
            Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
        }


        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            // The full product has been purchased by this user.
            if (String.Equals(args.purchasedProduct.definition.id, kProductIDFullProductGlobal, StringComparison.Ordinal) ||
                String.Equals(args.purchasedProduct.definition.id, kProductIDFullProductSales, StringComparison.Ordinal))
            {
                SetToPremiumUserAfterPurchase(args);
                ELLEDEX.IAP.IAPManager.OnProductBought(args.purchasedProduct);
            }
            // Or ... an unknown product has been purchased by this user.
            else
            {
                Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
            }

            // Return a flag indicating whether this product has completely been received, or if the application needs 
            // to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
            // saving purchased products to the cloud, and when that save is delayed. 
            return PurchaseProcessingResult.Complete;
        }


        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            // A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
            // this reason with the user to guide their troubleshooting actions.
            Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
        }

        public void SetToPremiumUserAfterPurchase(PurchaseEventArgs args)
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            PlayerPrefs.SetInt(kPremiumUser, 1);
            Debug.Log("Premium: " + PlayerPrefs.GetInt(kPremiumUser));
			if (Singleton<SaveParams>.Instance != null) {
				Singleton<SaveParams>.Instance.SetApplicationForTypeOfUser ();
			}
			if (FindObjectOfType<SecondMenuCarSelector>() != null) {
				FindObjectOfType<SecondMenuCarSelector> ().InitPanelsWithGameMode ();
			} else {
				Debug.Log ("not in second menu");
			}

			if (onFullProductBoughtCallback != null) {
				onFullProductBoughtCallback ();
			}
        }
    }
}
