// Stand-in for Unity's in-app purchase service and the store behind it. The store answers
// unpaid: every purchase ends in OnPurchaseFailed. Only the tests (InternalsVisibleTo) may make
// it approve instead.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Tests")]

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PaymentDeclined }
    public enum InitializationFailureReason { }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>();
    }

    public interface IAppleExtensions
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public class ProductDefinition
    {
        public string id, storeSpecificId;
        public ProductType type;
    }

    public class ProductMetadata
    {
        public string localizedPriceString;
    }

    public class Product
    {
        public ProductDefinition definition;
        public ProductMetadata metadata;
        public bool availableToPurchase;
        public bool hasReceipt { get; internal set; }
    }

    public class ProductCollection
    {
        internal readonly List<Product> all = new List<Product>();
        public Product WithID(string id) => all.Find(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    public class StandardPurchasingModule
    {
        // The store console's price list: product id to price text.
        public static readonly Dictionary<string, string> prices = new Dictionary<string, string>();
        internal static bool approvePurchases;
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal readonly ProductCollection products = new ProductCollection();
        public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder();

        // A product that the store has no price for is not available for purchase.
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            StandardPurchasingModule.prices.TryGetValue(id, out string price);
            products.all.Add(new Product {
                definition = new ProductDefinition { id = id, storeSpecificId = id, type = type },
                metadata = new ProductMetadata { localizedPriceString = price },
                availableToPurchase = price != null
            });
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            Store store = new Store { listener = listener, products = builder.products };
            // OnInitialized runs at once, inside Initialize. In Unity's service it arrives later,
            // after the store has answered.
            listener.OnInitialized(store, store);
        }
    }

    class Store : IStoreController, IExtensionProvider, IAppleExtensions
    {
        public IStoreListener listener;
        public ProductCollection products { get; set; }
        public T GetExtension<T>() => (T)(object)this;

        public void InitiatePurchase(Product product)
        {
            if (!StandardPurchasingModule.approvePurchases)
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }
            if (product.definition.type == ProductType.NonConsumable)
                product.hasReceipt = true;
            // The returned result is not looked at, so Pending counts as done here. Unity hands a
            // pending purchase in again on later starts until it is confirmed.
            listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
        }

        public void RestoreTransactions(Action<bool> callback)
        {
            foreach (Product product in products.all.FindAll(p => p.hasReceipt))
                listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
            callback(true);
        }
    }
}
