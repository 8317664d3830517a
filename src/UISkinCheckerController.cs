/*
 * Keeps the brick and location skin carousels in step with the purchase state each time
 * PlayFabController reports that the inventory arrived. Every item's lock flag is recomputed from
 * SkinManager. Then, if SkinManager's current brick or location id differs from the item selected
 * in its carousel, that carousel selects the matching button's parent. Subscribing in Awake and
 * unsubscribing in OnDestroy keeps the static event from calling a destroyed object.
 */
using DoozyUI;
using UnityEngine;
using Velralix.Common;

public class UISkinCheckerController : MonoBehaviour
{
	public UIScrollCarousel m_blockCarousel;
	public UIScrollCarousel m_locationCarousel;

	void Awake()
	{
		PlayFabController.OnInventoryReceived += OnInventoryReceived;
	}

	void OnDestroy()
	{
		PlayFabController.OnInventoryReceived -= OnInventoryReceived;
	}

	private void OnInventoryReceived()
	{
		// The current selections are read before the lock flags change. GetComponentInChildren is
		// passed true so it also finds inactive buttons.
		UISkinItemButton currBlockItem = m_blockCarousel.SelectedItem.GetComponentInChildren<UISkinItemButton>(true);
		UISkinItemButton currLocItem = m_locationCarousel.SelectedItem.GetComponentInChildren<UISkinItemButton>(true);

		// Update skin items
		foreach (var item in m_blockCarousel.Items)
		{
			UISkinItemButton uisi = item.GetComponentInChildren<UISkinItemButton>(true);
			uisi.IsLocked = !Singleton<SkinManager>.Instance.IsSkinPurchased(SkinManager.SkinType.Brick, uisi.m_itemId);
		}
		foreach (var item in m_locationCarousel.Items)
		{
			UISkinItemButton uisi = item.GetComponentInChildren<UISkinItemButton>(true);
			uisi.IsLocked = !Singleton<SkinManager>.Instance.IsSkinPurchased(SkinManager.SkinType.Location, uisi.m_itemId);
		}

		// Any exception from the reselection step is logged and swallowed, so the lock updates
		// above still stand.
		try
		{
			if (Singleton<SkinManager>.Instance.BrickItemId != currBlockItem.m_itemId)
			{
				RectTransform blockBtn = Singleton<SkinManager>.Instance.GetButtonParent(Singleton<SkinManager>.Instance.BrickItemId);
				m_blockCarousel.SelectItem(blockBtn);
			}
			if (Singleton<SkinManager>.Instance.LocationItemId != currLocItem.m_itemId)
			{
				RectTransform locBtn = Singleton<SkinManager>.Instance.GetButtonParent(Singleton<SkinManager>.Instance.LocationItemId);
				m_locationCarousel.SelectItem(locBtn);
			}
		}
		catch
		{
			Debug.LogError("UISkinCheckerController.OnInventoryReceived() Reset skin items failed!");
		}
	}
}
