// Stand-in for Unity IAP's configuration (UnityEngine.Purchasing): store names, per-store IDs, the purchasing module and the ConfigurationBuilder that lists the products.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }

    public class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        // store name -> the product's id in that store
        private readonly Dictionary<string, string> byStore = new Dictionary<string, string>();

        public IDs() { }

        public void Add(string id, params string[] stores)
        {
            foreach (string store in stores) byStore[store] = id;
        }

        internal string For(string store)
        {
            string id;
            return store != null && byStore.TryGetValue(store, out id) ? id : null;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return byStore.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        private StandardPurchasingModule() { }

        public static StandardPurchasingModule Instance() { return instance; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        private ConfigurationBuilder() { }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            // The id the running store sells the product under; a store without its own id uses the general one, as Unity IAP does.
            string storeId = (storeIDs != null ? storeIDs.For(StandInStore.StoreName) : null) ?? id;
            products.RemoveAll(p => p.id == id);
            products.Add(new ProductDefinition(id, storeId));
            return this;
        }
    }
}
