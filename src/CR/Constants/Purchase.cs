/*
 * Store product ids and stored-value key names covering the full-version purchase, promotions and
 * premium status, plus two remote addresses for tab-separated sales and localization tables.
 * Product ids must match those registered with the stores. Renaming a key string separates it from
 * any value already stored under the old text.
 */
using UnityEngine;

namespace CR.Constants
{
    public static class Purchase
    {
        // SALES
        public const string kProductIDFullProductSales = "full_product_sales";
        public const string kProductIDFullProductGlobal = "full_product";

        public const string kCurrent_promotion_ID = "current_promotion_ID";
        public const string kLast_promotion_ID = "last_promotion_ID";
        public const string kPremiumUser = "premium_user";
        public const string Promotion_times_showed = "promotion_times_showed";



        public const string Sales_link = "https://files.example/applications/Carl_Roadworks/carl_sales.tsv";
        public const string Remote_localization_link = "https://files.example/applications/Carl_Roadworks/carl_localization_remote.tsv";

        public const string kProduct = "product";
    }
}
