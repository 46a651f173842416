/*
 * Acts as the IAPManager's purchase handler for the game. It registers two non-consumable
 * full-version product IDs and starts a purchase only after the parents pass the calculator check.
 * Which of the two IDs is bought depends on whether XMLSerializationManager reports an active
 * sale. When either ID completes, it stores the premium flag in PlayerPrefs, refreshes
 * DataRoadworks and the car selector panels, closes and destroys the full-version panel, and
 * removes the sales component. A timer counting up from launch decides whether the completion is
 * logged to analytics.
 */
using CR.Managers;
using ELLEDEX;
using MM.DB;
using MM.IAP;
using System;
using UnityEngine;
using UnityEngine.Purchasing;

namespace CR.Managers
{
    //this is the class that handles the IAP
    public class IAPPurchaserRoadworks : Singleton<IAPPurchaserRoadworks>, ELLEDEX.Interfaces.IIapAppHandler
    {

        /// <summary>
        /// Canvas whose images and colours XMLSerializationManager fills for a sale; if it is not
        /// assigned, OnAwake looks for one in the scene.
        /// </summary>
        [Header("References")]
        [SerializeField] GetFullVersionCanvasOptionsCR canvasOptions;

        /// <summary>
        /// Seconds since this component began updating, capped near 10 by Update; it is only
        /// compared against 4 and 5.
        /// </summary>
        private float firstLaunchTimer = 0f;

        //getters
        public GetFullVersionCanvasOptionsCR CanvasOptions => canvasOptions;

        /// <summary>
        /// True once SetToPremiumUser has stored 1 under "premium_user"; any stored value of 1 or
        /// more counts.
        /// </summary>
        public static bool IsPremiumUser => PlayerPrefs.GetInt("premium_user", 0) >= 1;

        protected override void OnAwake()
        {
            // Registration needs a live IAPManager; if it is not up yet, the handler is assigned
            // from its initialization event instead.
            if(IAPManager.Instance != null)
            {
                SetThisAsIAPHandler();
            }
            else
            {
                IAPManager.OnInitializedSingleton += SetThisAsIAPHandler;
            }

            if(canvasOptions == null)
            {
                canvasOptions = FindObjectOfType<GetFullVersionCanvasOptionsCR>();
            }
        }

        private void Update()
        {
            // Counting stops once 10 is reached, which can overshoot by at most one frame's delta.
            if (firstLaunchTimer <10f) firstLaunchTimer += Time.deltaTime;
        }


        public void OpenCalculatorAndSetToBuyProduct()
        {
            // The purchase starts only as the callback run after the calculator check succeeds.
            UIManager.ParentsVerificationTools.OpenCalculator(BuyProductSelectingPrice);
        }


        /// <summary>
        /// Premium users, as checked through DataRoadworks, get no purchase. The sales ID is bought
        /// only while XMLSerializationManager exists and reports a sale; after a purchase that
        /// component is destroyed, so the regular ID is used.
        /// </summary>
        public void BuyProductSelectingPrice()
        {
            //if the user is already premium user return
            if (DataRoadworks.IsPremiumUser) return;

            NotImplementedLogs.Log("GA MANAGER LOGS FOR CALCULATOR");

            //buying process
            if (XMLSerializationManager.Instance == null || !XMLSerializationManager.Instance.InSales)
            {
                IAPManager.Instance.BuyProductWithID("full_product");
            }
            else
            {
                IAPManager.Instance.BuyProductWithID("full_product_sales");
            }
        }

        //get main canvas with the options to change prices and buying methods
        public void SetCanvasOptions(GetFullVersionCanvasOptionsCR getFullVersionCanvasOptionsCR)
        {
            canvasOptions = getFullVersionCanvasOptionsCR;
        }

        //itneral methods
        private void SetThisAsIAPHandler()
        {
            IAPManager.Instance.IAPHandler = this;
        }

        private void SetToPremiumUser(bool showProductBought, bool restoringPurchases)
        {
            // The flag is written first, so IsPremiumUser is already true when the steps below
            // run.
            PlayerPrefs.SetInt("premium_user", 1);
            DebugManager.LogCanvas("Premium: " + PlayerPrefs.GetInt("premium_user"));
            if (DataRoadworks.Instance != null)
            {
                Singleton<DataRoadworks>.Instance.SetApplicationForTypeOfUser();
            }
            else
            {
                Debug.Log("error while trying to retrieve saveparams");
            }

            if (FindObjectOfType<SecondMenuCarSelector>() != null)
            {
                Debug.Log("initializing panels in second menu STARTED");
                FindObjectOfType<SecondMenuCarSelector>().InitPanelsWithGameMode();
                Debug.Log("initializing panels in second menu FINISHED");
            }

            if (UIManager.GetFullVersionTools != null)
            {
                Debug.Log("Destroying Get Full Version Panel after 1 second");
                UIManager.GetFullVersionTools.Close();
                // Close runs first; the panel's GameObject itself is removed 1.5 seconds later.
                Destroy(UIManager.GetFullVersionTools.gameObject, 1.5f);
            }

            if (XMLSerializationManager.Instance != null)
            {
                // Only the component is destroyed, not its GameObject.
                Destroy(XMLSerializationManager.Instance, 1.5f);
            }
            DebugManager.LogCanvas("finished setting to premium user without errors");

        }

        public void AddProductsToBuilder(ConfigurationBuilder builder)
        {
            // Both IDs unlock the same full version, and OnProductBoughtComplete accepts either
            // one.
            builder.AddProduct("full_product", ProductType.NonConsumable); //full version
            builder.AddProduct("full_product_sales", ProductType.NonConsumable); //full version

        }

        public bool OnProductBoughtComplete(Product p)
        {
            // The comparison is ordinal, so an ID must match exactly, including case; any other
            // product returns false and changes nothing.
            if (
                string.Equals(p.definition.id, "full_product", StringComparison.Ordinal) || 
                string.Equals(p.definition.id, "full_product_sales", StringComparison.Ordinal))
            {

                /* send info of buying complete from OpenCalculatorAndSetToBuyProduct */
                if (firstLaunchTimer >= 5f && GaManagerRoadworks.Instance != null && !string.IsNullOrEmpty(GaManagerRoadworks.Instance.currentBuyScreenName))
                {

                    // The event name is "buy_complete_" plus the current buy screen, so screen
                    // "menu" gives "buy_complete_menu". It is skipped in the first 5 seconds and
                    // when no screen name is set.
                    Debug.Log("buy_complete_" + GaManagerRoadworks.Instance.currentBuyScreenName);
                    GaManagerRoadworks.LogGoogleAnalytics("buy_complete_" + GaManagerRoadworks.Instance.currentBuyScreenName, p.definition.id, 0);

                }

                // The second argument marks this as a fresh purchase rather than a restore; the
                // first is true once 4 seconds have passed since launch.
                SetToPremiumUser(firstLaunchTimer >= 4f, false);
                return true;
            }
            else
            {
                return false;
            }
        }

        public void OnProductRecuperated()
        {
            // Only logs an analytics event; the premium flag is not set here.
            GAManager.LogIAPEvent("restorepurchase_completed");
        }

        public void OnPurchaseFailed(Product item, PurchaseFailureReason r)
        {

        }

    }
}
