/*
 * Drives the gem store screen: it fills purchase buttons with localized store prices and catalog
 * reward amounts, starts real-money purchases, and switches a rewarded-video button on and off
 * from ad events. Awake subscribes to static events from the purchase manager, the PlayFab
 * controller and the ad mediation system, and adds a click listener to each button in m_buttons. A
 * purchase click shows the waiting screen and calls BuyProduct. OnPurchaseCompleted later hides
 * that screen, either after a server inventory refresh on success or with a failure popup
 * otherwise. The rewarded button starts non-interactable and is enabled only when an incentivized
 * ad reports that it is ready.
 */
using System.Linq;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Velralix.AdMediation;
using Velralix.Common;

public class UIGemStoreController : MonoBehaviour
{
    /// <summary>
    /// Each entry gets a click listener in Awake, and its price and reward labels are filled in by
    /// matching its product id.
    /// </summary>
    public UIPurchaseButton[] m_buttons;
    public UIPurchaseButton m_rewardedButton;

    private UIButtonView m_rewardedButtonView;

    private bool m_isRemoteUpdated;
    private string m_storeId;

    private void Awake()
    {
        m_rewardedButtonView = m_rewardedButton.GetComponent<UIButtonView>();
        m_rewardedButtonView.Interacteble = false;

        m_storeId = "gems";

        InAppPurchaseManager.OnProductsInitialized += OnProductsInitialized;
        InAppPurchaseManager.OnPurchaseCompleted += OnPurchaseCompleted;
        PlayFabController.OnCatalogItemsReceived += OnCatalogItemsReceived;

        AdMediationSystem.OnAdNetworkEvent += OnAdNetworkEvent;

        foreach (UIPurchaseButton button in m_buttons)
        {
            // Since C# 5 the foreach variable is fresh on each iteration, so each lambda captures
            // its own button rather than the last one.
            button.DoozyButton.OnClick.AddListener(() => { OnPurchaseButtonClick(button); });
        }
    }

    private void OnProductsInitialized(Product[] products)
    {
        foreach (var product in products)
        {
            // A product with no matching button is only logged, so the store can offer products
            // that this screen does not show.
            UIPurchaseButton button = GetButtonByProductId(product.definition.id);

            if (button != null)
            {
                button.PriceText = product.metadata.localizedPriceString;
            }
            else
            {
                Debug.LogWarning("UIGemStoreController Not found button by product id: " + product.definition.id);
            }
        }
    }

    public UIPurchaseButton GetButtonByProductId(string id)
    {
        // SingleOrDefault returns null when no button has this id and throws when two buttons
        // share it, so ids in m_buttons must be unique.
        UIPurchaseButton button = m_buttons.SingleOrDefault(b => b.m_productId == id);
        return button;
    }

    public void CheckAvailabilityRewardVideo()
    {
        AdMediator mediator = AdMediationSystem.Instance.GetMediator(AdType.Incentivized);

        // If the ad is not ready, Fetch is requested and the button stays disabled until
        // OnAdNetworkEvent receives Prepared.
        if (mediator.IsReadyToShow)
        {
            m_rewardedButtonView.Interacteble = true;
        }
        else
        {
            mediator.Fetch();
        }
    }

    public void OnPurchaseButtonClick(UIPurchaseButton button)
    {
        // Awake's listeners reach this branch only if m_rewardedButton is also in m_buttons. The
        // button is disabled at once and is enabled again only by a later Prepared event or by
        // CheckAvailabilityRewardVideo.
        if (button == m_rewardedButton)
        {
            m_rewardedButtonView.Interacteble = false;
            AdsController.Instance.ShowRewardVideo();
        }
        else if (PlayFabController.Instance.IsLoggedIn)
        {
            // The waiting screen stays up until OnPurchaseCompleted hides it, on both success and
            // failure.
            UIController.Instance.ShowWaitingScreen();
            InAppPurchaseManager.Instance.BuyProduct(button.m_productId);
        }
        else
        {
            // A player who is not logged in is sent to authentication instead of buying, with no
            // waiting screen; the click must be repeated after login.
            PlayFabController.Instance.Authenticate(false);
        }
    }

    private void OnPurchaseCompleted(bool success, string productId, InAppPurchaseManager.PurchaseError error)
    {
        if (success)
        {
            // On success the waiting screen covers both the store purchase and the inventory
            // refresh, and it is hidden only when the refresh answers.
            PlayFabController.Instance.SendRequestUpdateUserInventory((requestSuccess, requestError) => 
            {
                UIController.Instance.HideWaitingScreen();

                if (!requestSuccess)
                {
                    UIPopupManager.Instance.ShowPopup(PopupType.PurchaseByRMFailed, UIPopupManager.Instance.HandleButtonClickHidePopup);
                }
            });
        }
        else
        {
            UIController.Instance.HideWaitingScreen();
            UIPopupManager.Instance.ShowPopup(PopupType.PurchaseByRMFailed, UIPopupManager.Instance.HandleButtonClickHidePopup);
        }
    }

    private void OnCatalogItemsReceived(System.Collections.Generic.List<CatalogItem> catalog)
    {
        foreach (var item in catalog)
        {
            if (item.Bundle != null)
            {
                UIPurchaseButton button = GetButtonByProductId(item.ItemId);
                uint reward;

                // Only bundles with a "GM" virtual currency entry label a button. For example, a
                // bundle granting 500 under that key shows "+500".
                if (button != null && item.Bundle.BundledVirtualCurrencies != null && item.Bundle.BundledVirtualCurrencies.TryGetValue("GM", out reward))
                {
                    button.RewardAmountText = "+" + reward.ToString();
                }
            }
        }
    }

    private void OnAdNetworkEvent(AdNetworkAdapter network, AdType adType, AdEvent adEvent)
    {
        if (adType == AdType.Incentivized)
        {
            // Prepared enables the button, while PrepareFailure and Hide disable it. Other events
            // leave it unchanged.
            if (adEvent == AdEvent.Prepared)
            {
                m_rewardedButtonView.Interacteble = true;
            }
            else if (adEvent == AdEvent.PrepareFailure || adEvent == AdEvent.Hide)
            {
                m_rewardedButtonView.Interacteble = false;
            }
        }
    }
}
