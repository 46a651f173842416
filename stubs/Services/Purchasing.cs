// Stand-in for Unity IAP (UnityEngine.Purchasing): written from what this game's scripts call, not the package's source.
// The store initialises with the builder's products at a placeholder price but never takes payment: a purchase fails with
// PaymentDeclined and a restore succeeds with nothing restored. The only way to a paid store is a subclass of
// StandardPurchasingModule (written among the tests) that overrides Purchase/Restore, may call Deliver, and installs itself with Use.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule { }

    public interface IStoreExtension { }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }

    public enum PurchaseProcessingResult { Complete, Pending }

    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public class ProductDefinition
    {
        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }

        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; }
        public string localizedTitle { get; }
        public string isoCurrencyCode { get; }
        public decimal localizedPrice { get; }

        public ProductMetadata(string priceString, string title, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString;
            localizedTitle = title;
            isoCurrencyCode = currencyCode;
            this.localizedPrice = localizedPrice;
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public bool availableToPurchase { get; }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }

        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
            // Every product is marked available to purchase here; in Unity this follows what the
            // store reports for it.
            availableToPurchase = true;
        }
    }

    public class ProductCollection
    {
        public Product[] all { get; }

        internal ProductCollection(Product[] products) { all = products; }

        public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }

        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

        ConfigurationBuilder() { }

        /// <summary>
        /// Both module arguments are ignored: each purchase and restore goes to whatever
        /// StandardPurchasingModule.Instance() returns at that moment, so a module installed with
        /// Use after initialising still applies.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (!definitions.Any(d => d.id == id)) {
                definitions.Add(new ProductDefinition(id, id, type));
            }
            return this;
        }
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static StandardPurchasingModule current;
        int transactions;

        protected StandardPurchasingModule() { }

        public static StandardPurchasingModule Instance() => current ?? (current = new StandardPurchasingModule());

        // Test seam: a subclass installs itself as the module every store uses from then on.
        protected static void Use(StandardPurchasingModule module) { current = module; }

        protected internal virtual void Purchase(Product product, IStoreListener listener, ISet<Product> pending)
        {
            listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
        }

        protected internal virtual void Restore(IStoreListener listener, ISet<Product> pending, Action<bool> callback)
        {
            callback?.Invoke(true);
        }

        // The paid path, reachable only from a subclass: gives the product a receipt and hands it to ProcessPurchase.
        protected void Deliver(Product product, IStoreListener listener, ISet<Product> pending)
        {
            product.transactionID = "T" + (++transactions);
            product.receipt = "{\"Store\":\"fake\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"" + product.definition.id + "\"}";
            if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Pending) {
                pending.Add(product);
            }
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.definitions.Count == 0) {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            var store = new Store(listener, builder.definitions.Select(d =>
                new Product(d, new ProductMetadata("$0.99", d.id, "USD", 0.99m))).ToArray());
            // OnInitialized runs inside Initialize, before it returns, unlike Unity IAP, where
            // initialisation finishes later and calls back asynchronously; one store object serves
            // as both controller and extension provider.
            listener.OnInitialized(store, store);
        }

        class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            readonly IStoreListener listener;
            readonly HashSet<Product> pending = new HashSet<Product>();

            public ProductCollection products { get; }

            public Store(IStoreListener listener, Product[] all)
            {
                this.listener = listener;
                products = new ProductCollection(all);
            }

            public void InitiatePurchase(Product product)
            {
                if (product == null) {
                    Debug.LogError("Trying to purchase a null Product");
                } else if (!product.availableToPurchase || products.WithID(product.definition.id) != product) {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                } else if (pending.Contains(product)) {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending);
                } else {
                    // The module answers synchronously, so OnPurchaseFailed (or ProcessPurchase,
                    // in a subclass that calls Deliver) runs before InitiatePurchase returns; in
                    // Unity IAP the outcome arrives later.
                    StandardPurchasingModule.Instance().Purchase(product, listener, pending);
                }
            }

            public T GetExtension<T>() where T : IStoreExtension => this is T t ? t : default(T);

            public void RestoreTransactions(Action<bool> callback) => StandardPurchasingModule.Instance().Restore(listener, pending, callback);
        }
    }
}
