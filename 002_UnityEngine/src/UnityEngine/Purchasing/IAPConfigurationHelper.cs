/*
 * Copies every product in a ProductCatalog into a ConfigurationBuilder, passing its ID, type and
 * any per-store IDs.
 */
namespace UnityEngine.Purchasing
{
    public static class IAPConfigurationHelper
    {
        // Convert catalog to configuration builder.
        public static void PopulateConfigurationBuilder(ref ConfigurationBuilder builder, ProductCatalog catalog)
        {
            // Populate configuration builder.
            foreach (var product in catalog.allProducts)
            {
                IDs ids = null;
                // A product with no per-store IDs is added with null instead of an empty IDs set.
                if (product.allStoreIDs.Count > 0)
                {
                    ids = new IDs();
                    foreach (var storeID in product.allStoreIDs)
                    {
                        var store = storeID.store;
                        // Each entry maps one store's ID to that store's name, so a product can
                        // have a different ID on each store.
                        ids.Add(storeID.id, store);
                    }
                }

                builder.AddProduct(product.id, product.type, ids);
            }
        }
    }
}
