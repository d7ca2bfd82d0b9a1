// Stand-in for Unity IAP (UnityEngine.Purchasing), a billing service: initialises with the configured products; a purchase is declined (unpaid) unless a test sets StandInStore.ApprovePurchases.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.Purchasing
{
    public interface IStoreExtension { }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
    }

    public abstract class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            var products = new List<Product>();
            foreach (ProductDefinition d in builder.products)
                products.Add(new Product(d, StandInStore.Metadata(d.id)));
            var store = new StandInStore.Controller(listener, new ProductCollection(products.ToArray()));
            listener.OnInitialized(store, store);
        }
    }

    // Host/test-facing: the store the stand-in plays. Nothing here is paid or granted unless a test's own call says so.
    public static class StandInStore
    {
        // When true a purchase goes through (ProcessPurchase with a receipt); when false (default) the store declines it (PaymentDeclined).
        public static bool ApprovePurchases = false;
        // The price every product is listed at, and its currency.
        public const decimal Price = 0.99m;
        public const string Currency = "EUR";

        // The store Unity IAP picks here (never an Apple platform): a store with no ids of its own.
        internal const string StoreName = "StandInStore";

        internal static ProductMetadata Metadata(string id)
        {
            string price = Price.ToString("0.00", CultureInfo.InvariantCulture) + " " + Currency;
            return new ProductMetadata(price, id, Currency, Price);
        }

        internal class Controller : IStoreController, IExtensionProvider, IAppleExtensions
        {
            private readonly IStoreListener listener;

            internal Controller(IStoreListener listener, ProductCollection products)
            {
                this.listener = listener;
                this.products = products;
            }

            public ProductCollection products { get; private set; }

            public void InitiatePurchase(Product product)
            {
                if (product == null || !product.availableToPurchase || Array.IndexOf(products.all, product) < 0)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                    return;
                }
                if (!ApprovePurchases)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                product.transactionID = Guid.NewGuid().ToString();
                product.receipt = "{\"Store\":\"" + StoreName + "\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"\"}";
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            }

            public T GetExtension<T>() where T : IStoreExtension
            {
                if (this is T extension) return extension;
                throw new ArgumentException("No binding for type " + typeof(T));
            }

            // No purchase was ever made in this store, so there is nothing to restore.
            public void RestoreTransactions(Action<bool> callback) { callback(false); }
        }
    }
}
