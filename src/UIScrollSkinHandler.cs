/*
 * Scroll list handler for skin items, where each item's first child holds a UISkinItemButton. The
 * item matching SkinManager's current brick or location name is marked selected at setup.
 * Selecting an item writes its name back to SkinManager. Clicking a locked item starts a PlayFab
 * purchase if the player has enough money and is logged in. A failed purchase relocks the item and
 * restores the previous selection.
 */
using UnityEngine;
using UnityEngine.UI;

using Velralix.Common;

public class UIScrollSkinHandler : UIScrollItemHandler
{
    private UISkinItemButton m_selectedSkinItem;
    private UIScrollCarousel m_scrollCarousel;

    /// <summary>
    /// Counts purchases awaiting a PlayFab reply; it goes up when a request is sent and down in
    /// either branch of its callback.
    /// </summary>
    private int m_processPurchaseCount;

    /// <summary>
    /// Returns true only for the item whose name matches SkinManager's current name for that skin
    /// type. Types other than Brick and Location compare against an empty string.
    /// </summary>
    public override bool InitializeItem(RectTransform item, int index)
    {
        bool res = false;

        m_scrollCarousel = GetComponent<UIScrollCarousel>();

        var skinInfo = item.GetChild(0).GetComponent<UISkinItemButton>();

        var currSkinName = string.Empty;

       if(skinInfo.m_skinType == SkinManager.SkinType.Brick)
        {
            currSkinName = SkinManager.Instance.BrickTypeName;
        }
        else if(skinInfo.m_skinType == SkinManager.SkinType.Location)
        {
            currSkinName = SkinManager.Instance.LocationName;
        }

        if(currSkinName == skinInfo.m_skinName)
        {
            m_selectedSkinItem = skinInfo;
            m_selectedSkinItem.IsSelected = true;
            res = true;
        }

        return res;
    }

    private void OnEnable()
    {
    }


    public override bool IsCanSelectItem(RectTransform item)
    {
        var currSkinItem = item.GetChild(0).GetComponent<UISkinItemButton>();

        // The item already selected and locked items cannot be selected.
        return m_selectedSkinItem != currSkinItem && currSkinItem.IsLocked == false;
    }

    public override void HandleItemClick(RectTransform item)
    {
        var purchasedSkinItem = item.GetChild(0).GetComponent<UISkinItemButton>();

        if(purchasedSkinItem.IsLocked)
        {
            if (PlayerData.Instance.MoneyCout >= purchasedSkinItem.m_cost)
            {
                if (PlayFabController.Instance.IsLoggedIn)
                {
                    // The skin is bought locally before the server replies; a failed reply undoes
                    // this by locking the skin again.
                    purchasedSkinItem.BuySkin();

                    // The current selection is saved so a failed purchase can restore it.
                    var selectedItemBeforePurchase = m_scrollCarousel.SelectedItem;
                    m_processPurchaseCount++;

                    PlayFabController.Instance.PurchaseItem(purchasedSkinItem.m_itemId, purchasedSkinItem.m_cost, (errorCode, error) =>
                    {
                        if (errorCode == PlayFabController.ErrorCode.None)
                        {
                            m_processPurchaseCount--;

                            // On success the purchased item is selected unless it already is.
                            if (m_scrollCarousel.SelectedItem != purchasedSkinItem.ParentItem)
                            {
                                m_scrollCarousel.SelectItem(purchasedSkinItem.ParentItem);
                            }
                        }
                        else
                        {
                            m_processPurchaseCount--;

                            purchasedSkinItem.LockSkin(true);
                            m_scrollCarousel.SelectItem(selectedItemBeforePurchase);

                            UIPopupManager.Instance.ShowPopup(PopupType.PurchaseFailedByNotConnect, 
                                    OnPupupButtonClick: UIPopupManager.Instance.HandleButtonClickHidePopup);
                        }
                    });
                }
                else
                {
                    // When not logged in, the purchase is not attempted; authentication is started
                    // and the failure popup is shown.
                    PlayFabController.Instance.Authenticate();

                    UIPopupManager.Instance.ShowPopup(PopupType.PurchaseFailedByNotConnect, 
                        OnPupupButtonClick: UIPopupManager.Instance.HandleButtonClickHidePopup);
                }
            }
            else
            {
                // Not enough money reports a failed purchase without contacting the server.
                purchasedSkinItem.NotifyBuySkinHandled(false);
            }
        }
    }

    public override void HandleItemSelection(RectTransform item, int index)
    {
        base.HandleItemSelection(item, index);

        // The previous item is unmarked before the new one is marked, so only one skin shows as
        // selected.
        if (m_selectedSkinItem != null)
        {
            m_selectedSkinItem.IsSelected = false;
        }

        var skinItemButton = item.GetChild(0).GetComponent<UISkinItemButton>();
        m_selectedSkinItem = skinItemButton;
        m_selectedSkinItem.IsSelected = true;

        // The chosen name is written to SkinManager according to the skin's type; other types
        // change nothing.
        if(m_selectedSkinItem.m_skinType == SkinManager.SkinType.Brick)
        {
            SkinManager.Instance.BrickTypeName = m_selectedSkinItem.m_skinName;
        }
        else if(m_selectedSkinItem.m_skinType == SkinManager.SkinType.Location)
        {
            SkinManager.Instance.LocationName = m_selectedSkinItem.m_skinName;
        }
    }
}
