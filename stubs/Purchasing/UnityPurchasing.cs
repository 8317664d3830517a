// Stand-in for the app store, Unity IAP (plain): the store answers unpaid. Initialisation succeeds
// on a later frame with the products asked for; every purchase fails (OnPurchaseFailed with
// PaymentDeclined, ProcessPurchase never called) unless a test sets UnityPurchasing.StoreAnswersPaid.
using System.Collections.Generic;
using System.Linq;
using StubServices;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension {
    public interface IPurchasingModule {
    }
}

namespace UnityEngine.Purchasing {
    public enum ProductType {
        Consumable
    }

    public enum InitializationFailureReason {
    }

    public enum PurchaseFailureReason {
        PaymentDeclined
    }

    public enum PurchaseProcessingResult {
        Complete
    }

    public class ProductDefinition {
        public string id { get; internal set; }
    }

    public class ProductMetadata {
        public string localizedPriceString { get; internal set; }
    }

    public class Product {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        public bool availableToPurchase { get; internal set; }
    }

    public class ProductCollection {
        public Product[] all { get; internal set; }

        public Product WithID(string id) {
            return all.FirstOrDefault(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs {
        public Product purchasedProduct { get; internal set; }
    }

    public interface IStoreController {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IExtensionProvider {
    }

    public interface IStoreListener {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public class StandardPurchasingModule : IPurchasingModule {
        public static StandardPurchasingModule Instance() {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder {
        internal readonly List<string> m_productIds = new List<string>();

        /// <summary>
        /// The module is ignored and each builder starts empty; in Unity IAP the module decides
        /// which store the builder configures.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule module) {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type) {
            m_productIds.Add(id);
            return this;
        }
    }

    public static class UnityPurchasing {
        /// <summary>Not vendor API: a test sets it to make the store answer paid. The start never does.</summary>
        public static bool StoreAnswersPaid;

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder) {
            StoreController controller = new StoreController(listener, builder.m_productIds);
            NextFrame.Post(() => listener.OnInitialized(controller, controller));
        }

        private class StoreController : IStoreController, IExtensionProvider {
            private readonly IStoreListener m_listener;

            public ProductCollection products { get; }

            public StoreController(IStoreListener listener, List<string> productIds) {
                m_listener = listener;
                // Every product gets the fixed price string "$0.99" and is marked available; Unity
                // IAP takes the localized price from the store.
                products = new ProductCollection {
                    all = productIds.Select(id => new Product {
                        definition = new ProductDefinition { id = id },
                        metadata = new ProductMetadata { localizedPriceString = "$0.99" },
                        availableToPurchase = true
                    }).ToArray()
                };
            }

            public void InitiatePurchase(Product product) {
                NextFrame.Post(() => {
                    if (StoreAnswersPaid) {
                        m_listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
                    } else {
                        m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    }
                });
            }
        }
    }
}
