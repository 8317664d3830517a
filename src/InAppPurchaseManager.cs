using System;
using UnityEngine;
using UnityEngine.Purchasing;
using Velralix.Common;

/// <summary>
/// Buys the gem packs through Unity IAP: initialises the store with the products named in the
/// scene, hands their store data on when it has them, and reports each purchase's answer.
/// </summary>
public class InAppPurchaseManager : Singleton<InAppPurchaseManager>, IStoreListener {
    public enum PurchaseError {
        None,
        NotInitialized,
        ProductUnavailable,
        PurchaseFailed
    }

    public static event Action<Product[]> OnProductsInitialized = delegate { };
    public static event Action<bool, string, PurchaseError> OnPurchaseCompleted = delegate { };

    /// <summary>
    /// The store ids of the gem packs, all consumable.
    /// </summary>
    public string[] m_productIds;

    private IStoreController m_storeController;

    private void Start() {
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        foreach (string productId in m_productIds) {
            builder.AddProduct(productId, ProductType.Consumable);
        }

        UnityPurchasing.Initialize(this, builder);
    }

    public void BuyProduct(string productId) {
        if (m_storeController == null) {
            OnPurchaseCompleted(false, productId, PurchaseError.NotInitialized);
            return;
        }

        Product product = m_storeController.products.WithID(productId);

        if (product == null || !product.availableToPurchase) {
            OnPurchaseCompleted(false, productId, PurchaseError.ProductUnavailable);
            return;
        }

        // The store answers through ProcessPurchase or OnPurchaseFailed.
        m_storeController.InitiatePurchase(product);
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
        m_storeController = controller;
        OnProductsInitialized(controller.products.all);
    }

    public void OnInitializeFailed(InitializationFailureReason error) {
        Debug.LogWarning("InAppPurchaseManager store initialization failed: " + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args) {
        OnPurchaseCompleted(true, args.purchasedProduct.definition.id, PurchaseError.None);
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason) {
        Debug.Log("InAppPurchaseManager purchase failed: " + product.definition.id + " " + failureReason);
        OnPurchaseCompleted(false, product.definition.id, PurchaseError.PurchaseFailed);
    }
}
