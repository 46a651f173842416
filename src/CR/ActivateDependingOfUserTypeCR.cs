/*
 * Shows or hides its own GameObject based on the stored "premium_user" flag, checking again each
 * time the object is enabled and each time the purchase callback fires.
 */
using UnityEngine;
using MM.IAP;
using ELLEDEX;
namespace CR {
    public class ActivateDependingOfUserTypeCR : MonoBehaviour
    {
        public bool activateIfFullVersion;

        void Awake () 
        {
            // Subscribing in Awake rather than OnEnable keeps the listener while the object is
            // hidden, so a purchase can show it again.
            IAPManager.OnProductBoughtCallbackString += ActivateDependingOfFullVersion;
        }

        void OnEnable()
        {
            ActivateDependingOfFullVersion();
        }
        
        /// <summary>
        /// The string parameter only fits the callback signature and is ignored. A missing key
        /// reads as 0, which counts as non-premium.
        /// </summary>
        public void ActivateDependingOfFullVersion(string productId = "") {
            if (activateIfFullVersion)
                gameObject.SetActive(PlayerPrefs.GetInt("premium_user") == 1);
            else
                gameObject.SetActive(PlayerPrefs.GetInt("premium_user") == 0);                
        }

        void OnDestroy() {
            IAPManager.OnProductBoughtCallbackString -= ActivateDependingOfFullVersion;
        }
    }
}
