// Stand-in for Unity IAP (UnityEngine.Purchasing): a store with the builder's products where a purchase is unpaid unless a test lets it pay.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule
    {
    }

    public interface IStoreExtension
    {
    }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }

    public enum PurchaseProcessingResult { Complete, Pending }

    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public static class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }

    public static class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> _byStore = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (string store in stores)
            {
                _byStore[store] = id;
            }
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return _byStore.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ProductDefinition
    {
        public string id;
        public string storeSpecificId;
        public ProductType type;
    }

    public class ProductMetadata
    {
        /// <summary>
        /// A fixed price of 0.99 USD in this stub, whereas Unity IAP fills metadata from the
        /// store's product data.
        /// </summary>
        public decimal localizedPrice = 0.99m;
        public string isoCurrencyCode = "USD";
    }

    public class Product
    {
        public ProductDefinition definition;
        public ProductMetadata metadata = new ProductMetadata();
        public bool availableToPurchase = true;
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }

        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }
    }

    public class ProductCollection
    {
        public Product[] all { get; internal set; }

        public Product WithID(string id)
        {
            return all.FirstOrDefault(p => p.definition.id == id);
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<Product> products = new List<Product>();

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        // The stand-in store is Google Play: its store-specific id is used when given.
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs = null)
        {
            string storeId = storeIDs?.FirstOrDefault(p => p.Key == GooglePlay.Name).Value ?? id;
            products.RemoveAll(p => p.definition.id == id);
            products.Add(new Product { definition = new ProductDefinition { id = id, storeSpecificId = storeId, type = type } });
            return this;
        }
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

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public static class UnityPurchasing
    {
        private static bool _pays;

        public static void SetTestPayment(bool pays)
        {
            _pays = pays;
        }

        /// <summary>
        /// Calls the listener at once, inside Initialize, whereas Unity IAP initializes
        /// asynchronously and calls back later.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            Store store = new Store { listener = listener, products = new ProductCollection { all = builder.products.ToArray() } };
            listener.OnInitialized(store, store);
        }

        private class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            internal IStoreListener listener;

            public ProductCollection products { get; internal set; }

            /// <summary>
            /// Payment is declined unless SetTestPayment(true) was called. The value
            /// ProcessPurchase returns is ignored, so a Pending purchase is dropped, whereas Unity
            /// IAP keeps it until ConfirmPendingPurchase and delivers it again.
            /// </summary>
            public void InitiatePurchase(Product product)
            {
                if (product == null || !products.all.Contains(product) || !product.availableToPurchase)
                {
                    Debug.Log("Store: product unavailable");
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                }
                else if (!_pays)
                {
                    Debug.Log("Store: payment declined for " + product.definition.storeSpecificId);
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                }
                else
                {
                    Debug.Log("Store: paid " + product.metadata.localizedPrice + " " + product.metadata.isoCurrencyCode + " for " + product.definition.storeSpecificId);
                    listener.ProcessPurchase(new PurchaseEventArgs(product));
                }
            }

            public T GetExtension<T>() where T : IStoreExtension
            {
                return this is T extension ? extension : default(T);
            }

            /// <summary>
            /// Restores nothing and always reports success; Unity IAP calls ProcessPurchase again
            /// for each restored purchase.
            /// </summary>
            public void RestoreTransactions(Action<bool> callback)
            {
                callback?.Invoke(true);
            }
        }
    }
}
