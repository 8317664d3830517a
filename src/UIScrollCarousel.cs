/*
 * A horizontal, snapping carousel built on a ScrollRect on the same GameObject. Items come from a
 * pool of prefab instances: they are made children of content to show them and moved back under
 * the viewport to hide them. SnapItems places the content's children at fixed steps and sizes the
 * content. A UIScrollItemHandler decides which item starts selected, which can be selected, and
 * what a click does. After a drag, Update waits until the speed drops, picks the nearest item, and
 * drives the ScrollRect velocity toward it each frame until it is centred, then selects it. Every
 * scroll change rescales the items by their distance from the viewport.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System;
using Velralix.Common;
using System.Collections.Generic;

public class UIScrollCarousel : MonoBehaviour,
    IDragHandler, IEndDragHandler, IBeginDragHandler, IScrollHandler
{
	/// <summary>
	/// Static and shared by every carousel. It starts as a no-op, so it can be invoked without a
	/// null check, and is raised when a snap reaches its target.
	/// </summary>
	public static Action<RectTransform> OnWasItemSnap = p => { };

    [SerializeField]
	public bool m_initializeItemsOnAwake;
	/// <summary>
	/// Number of pooled instances created in Awake; PopItemFromPool creates more when all are in
	/// use.
	/// </summary>
	public int m_maxItemCount;
	public float m_itemWidth;
	public float m_itemMargin;
	public float m_indent;
	public GameObject m_itemPrefab;

	private ScrollRect m_scrollRect;
	private Transform m_scrollTransform;
    /// <summary>
    /// A cached copy of the content's children in child order. Each relayout rebuilds it, and
    /// GetItemIndex also refreshes it.
    /// </summary>
    private RectTransform[] m_items;

	// SNAP
	private bool m_isSnapMoving;
	/// <summary>
	/// Set when a drag ends; Update then polls the velocity before starting a snap.
	/// </summary>
	private bool m_isCheckVelocityToSnap;
	private float m_targetPosX;
	private RectTransform m_targetItem;

	// Item handler
	private UIScrollItemHandler m_scrollItemHandler;
    private RectTransform m_selectedItem;
	private int m_selectedItemIndex;		

	// Pool objects
	List<GameObject> m_poolItems = new List<GameObject>();

	// Public properties
	public RectTransform[] Items
	{
		get
		{
			return m_items;
		}
	}
	public RectTransform SelectedItem
	{
		get
		{
			return m_selectedItem;
		}
	}
    /// <summary>
    /// Absolute content x shifted by the indent and half an item width.
    /// </summary>
    private float ContentPositionX
    {
        get
        {
            float result = Mathf.Abs(m_scrollRect.content.anchoredPosition.x + m_indent + m_itemWidth * 0.5f);

            return result;
        }
    }
	/// <summary>
	/// Fetched lazily from this GameObject, so it can be used before any initialization.
	/// </summary>
	public UIScrollItemHandler ScrollItemHandler
	{
		get
		{
			if (m_scrollItemHandler == null)
			{
				m_scrollItemHandler = GetComponent<UIScrollItemHandler>();
			}
			return m_scrollItemHandler;
		}
	}

    /// <summary>
    /// Pooled instances are parked under the viewport, far off-screen and inactive, so they are not
    /// content children and are not counted as items.
    /// </summary>
    void Awake()
    {		
		m_scrollRect = GetComponent<ScrollRect>();
		m_scrollTransform = m_scrollRect.transform;

        m_scrollRect.onValueChanged.AddListener(OnScrollValueChanged);

		// Create new items
		for (int i = 0; i < m_maxItemCount; i++)
		{
			GameObject item = GameObject.Instantiate(m_itemPrefab, m_scrollRect.viewport);
			item.transform.position = new Vector3(0, 100000, 0);
			item.SetActive(false);
			m_poolItems.Add(item);
		}
    }

	void Start()
	{
		if (m_initializeItemsOnAwake)
		{
			InitializeItemsAtBegining();
		}
	}

	/// <summary>
	/// Reuses the first inactive pooled instance, or instantiates a new one. Making it a child of
	/// content is what turns it into an item for InitializeItems and SnapItems.
	/// </summary>
	private GameObject PopItemFromPool()
	{
		GameObject item = null;
		foreach (var v in m_poolItems)
		{
			if (!v.activeSelf)
			{
				item = v;
				break;
			}
		}

		if (item == null)
		{
			GameObject newItem = Instantiate(m_itemPrefab);
			newItem.transform.position = new Vector3(0, 100000, 0);
			m_poolItems.Add(newItem);
			item = newItem;
		}

		item.SetActive(true);
		item.transform.SetParent(m_scrollRect.content);

		return item;
	}

	/// <summary>
	/// Moving the instance back under the viewport removes it from the content's children, so the
	/// next InitializeItems no longer lists it.
	/// </summary>
	private void PushItemPool(GameObject item)
	{
		item.transform.SetParent(m_scrollRect.viewport);
		item.transform.position = new Vector3(0, 100000, 0);
		item.SetActive(false);
	}

	/// <summary>
	/// Lays out the current content children, records them, and asks the handler which one is
	/// selected. If several return true, the last one wins; if none do, the first is used. The
	/// content is then placed so the selected item sits at the start.
	/// </summary>
	public void InitializeItemsAtBegining()
	{
		SnapItems();

		Transform contentTransform = m_scrollRect.content.transform;

		int totalItems = contentTransform.childCount;
		m_items = new RectTransform[totalItems];
		for (int i = 0; i < totalItems; i++)
		{
            RectTransform itemCurrent = contentTransform.GetChild(i).GetComponent<RectTransform>();
			m_items[i] = itemCurrent;
			bool isSelected = ScrollItemHandler.InitializeItem(m_items[i], i);
			if (isSelected)
			{
				m_selectedItemIndex = i;
				m_selectedItem = m_items[i];
			}

			// Add event handle to item
			Button button = m_items[i].transform.GetChild(0).GetComponent<Button>();
			// The lambda captures this iteration's item, so each button reports its own item.
			button.onClick.AddListener(() => OnClickButtonHandler(itemCurrent));
		}

		if (totalItems > 0)
		{
			// If no item is selected yet, select the first one
			if (m_selectedItem == null)
			{
				m_selectedItemIndex = 0;
				m_selectedItem = m_items[m_selectedItemIndex];
			}

			// Calculate content position x
			float selectedItemWidth = m_selectedItem.GetComponent<RectTransform>().rect.width;
			Vector3 contentPos = m_scrollRect.content.localPosition;
			float indentRight = m_selectedItemIndex == (totalItems - 1) ? 5.0f : 0.0f; // set precision
			// For example, with an item width of 200, a margin of 20 and index 2 of 5 selected,
			// the content x becomes -440.
			contentPos.x = -m_selectedItemIndex * (selectedItemWidth + m_itemMargin) + indentRight;
			m_scrollRect.content.localPosition = contentPos;

			// Center items
			UpdateScaleItems();
		}
	}

    /// <summary>
    /// Rebuilds m_items from the content's children without laying them out or selecting.
    /// </summary>
    private void InitializeItems()
    {
		int totalItems = m_scrollRect.content.childCount;

		m_items = new RectTransform[totalItems];
        for (int i = 0; i < totalItems; i++)
        {
			m_items[i] = m_scrollRect.content.GetChild(i).GetComponent<RectTransform>();
		}
    }

	/// <summary>
	/// Return the child index of parent
	/// </summary>
	/// <param name="item">UI Item</param>
	/// <returns>Index</returns>
	public int GetItemIndex(RectTransform item)
	{
		RectTransform content = m_scrollRect.content;
		int totalItems = content.childCount;

        int index = 0;
		for (int i = 0; i < totalItems; i++)
		{
			m_items[i] = content.GetChild(i).GetComponent<RectTransform>();
			if (m_items[i] == item)
			{
				index = i;
			}
		}

		return index;
	}

    /// <summary>
    /// A snap starts only once the horizontal speed falls below 200. Then the snap runs every frame
    /// until UpdateSnapMovingItems reports arrival, and only then is the target selected.
    /// </summary>
    void Update()
    {
		// Draggable: go to snap
		if (m_isCheckVelocityToSnap)
		{
			if (Mathf.Abs(m_scrollRect.velocity.x) < 200)      // target speed
			{
				m_isCheckVelocityToSnap = false;
				StartSnapMoving();
			}
		}

		// Snap moving is active
		if (m_isSnapMoving)
		{
			if (UpdateSnapMovingItems())
			{
                SelectItem(m_targetItem);
				m_isSnapMoving = false;
			}
		}
    }

    void OnEnable()
    {
    }

	/// <summary>
	/// Cancels any snap in progress and zeroes the velocity, so the user's drag is not fought by
	/// the snap.
	/// </summary>
	public void OnBeginDrag(PointerEventData data)
	{
		// Snap: cancel moving to target
		m_isSnapMoving = false;
		m_isCheckVelocityToSnap = false;
		m_scrollRect.velocity = Vector2.zero;
	}

	public void OnEndDrag(PointerEventData data)
	{
		// Drag checking snap
		m_isCheckVelocityToSnap = true;
	}

	public void OnScroll(PointerEventData eventData)
	{
	}

	public void OnDrag(PointerEventData eventData)
	{
	}

    private void OnScrollValueChanged(Vector2 value)
    {
        UpdateScaleItems();
    }

	/// <summary>
	/// Scale falls by 0.1 for each half-width of distance between the item's left edge and the
	/// viewport origin, within 0.7 to 1.0. For example, with a half-width of 100 and an offset of
	/// 150, the scale is 0.85. It reaches 0.7 at an offset of 300 or more. Only the item's first
	/// grandchild is scaled.
	/// </summary>
	private void UpdateScaleItems()
	{
		for (int i = 0; i < m_items.Length; i++)
		{
			Vector3 itemPos = m_scrollRect.viewport.InverseTransformPoint(m_items[i].position);
			float halfWidth = m_items[i].rect.width * 0.5f;
			float offset = 0 - (itemPos.x - halfWidth);
			float offsetAbs = Mathf.Abs(offset);

			float scale = Mathf.Clamp(1.0f - offsetAbs / halfWidth * 0.1f, 0.7f, 1.0f);
			Vector3 itemScale = new Vector3(scale, scale, scale);
			m_items[i].GetChild(0).GetChild(0).localScale = itemScale;
		}
	}

	/// <summary>
	/// With a target, only the target is stored. Otherwise the nearest item is taken from the
	/// content offset in item steps, and a positive offset counts as 0.
	/// </summary>
	private void StartSnapMoving(RectTransform target = null)
	{
		m_isSnapMoving = true;

		// Item selected before
		if (target != null)
		{
			m_targetItem = target;
			return;
		}

		// Snap to nearest item
		int nearestIndex = 0;
		float centerViewport = m_indent + m_itemWidth * 0.5f + m_itemMargin * 0.5f;

		float contentPosX = Mathf.Abs(m_scrollRect.content.anchoredPosition.x);
		if (m_scrollRect.content.anchoredPosition.x > 0)
		{
			contentPosX = 0;
		}
		// Convert.ToInt32 rounds halves to the even number. For example, an offset of 330 with a
		// step of 220 gives 1.5, which becomes 2.
		nearestIndex = Convert.ToInt32(contentPosX / (m_itemWidth + m_itemMargin));
		nearestIndex = Mathf.Clamp(nearestIndex, 0, m_items.Length - 1);

		m_targetItem = m_items[nearestIndex];
	}

	/// <summary>
	/// Returns true only on the frame the target is reached. While the content is past either end,
	/// it returns false and leaves the velocity unchanged.
	/// </summary>
	private bool UpdateSnapMovingItems()
	{
		bool result = false;

		float indentRight = 1;
		float maxConteSizeDeltaX = m_scrollRect.content.rect.width - m_itemWidth - m_itemMargin - m_indent + indentRight;
		if (m_scrollRect.content.localPosition.x > 1 ||
			Mathf.Abs(m_scrollRect.content.localPosition.x) > maxConteSizeDeltaX)
		{
			return result;
		}

		// The target's position is measured in the ScrollRect's own space, so an offset of 0 means
		// it sits at that transform's origin.
		Vector2 targetLocalPos = m_scrollRect.transform.InverseTransformPoint(m_targetItem.position);
		Vector2 velocity = Vector2.zero;

		// Move
		float offset = 0 - (targetLocalPos.x);
		float offsetDirect = (offset < 0) ? -1.0f: 1.0f;
		// The factor nears 0 when the target is half an item width away or more, and 1 when it is
		// centred. EaseInSine turns it into a speed, scaled by 0.9, whose sign points toward the
		// target.
		float offsetFactor = 1.0f - Mathf.Clamp01((Mathf.Abs(offset) + 0.1f) / (m_itemWidth * 0.5f));
		velocity.x = Interpolation.EaseInSine(1500, 5, offsetFactor) * 0.9f * offsetDirect;

		// Finish
		if (Mathf.Abs(offset) < 0.2f)
		{
			// Arrival within 0.2 units stops the motion and fires OnWasItemSnap before the caller
			// selects the item.
			result = true;
			velocity = Vector2.zero;

			OnWasItemSnap(m_targetItem);
		}

		// Keeps the normalized position just inside the 0 to 1 range on every frame of a snap.
		m_scrollRect.horizontalNormalizedPosition = Mathf.Clamp(m_scrollRect.horizontalNormalizedPosition, 0.0001f, 0.9999f);
		m_scrollRect.velocity = velocity;

		return result;
	}

	/// <summary>
	/// Centres child i at indent + width/2 + i*(width + margin) and sizes content to fit. For
	/// example, with an indent of 50, a width of 200, a margin of 20 and 3 items, the centres are
	/// 150, 370 and 590, and the content width is 740. It falls back to GetComponent when called
	/// before Awake.
	/// </summary>
	public void SnapItems()
	{
		RectTransform container = m_scrollRect == null ? GetComponent<ScrollRect>().content : m_scrollRect.content;
		int itemCount = container.transform.childCount;

		float first = m_indent + m_itemWidth * 0.5f;
		Vector3 positionFirst = new Vector3(first, 0, 0);
		for (int i = 0; i < itemCount; i++)
		{
			RectTransform itemRecttrns = container.transform.GetChild(i).GetComponent<RectTransform>();
			itemRecttrns.anchoredPosition = positionFirst;

			positionFirst.x += m_itemWidth + m_itemMargin;
		}

		// Set container rect size
		Vector2 sizeDelta = container.sizeDelta;
		sizeDelta.x = m_indent * 2 + itemCount * m_itemWidth + (itemCount - 1) * m_itemMargin;
		container.sizeDelta = sizeDelta;
	}

	/// <summary>
	/// The handler can veto the selection. When it is allowed, the index is looked up from the
	/// content children before the handler is notified.
	/// </summary>
	public void SelectItem(RectTransform item)
	{
		bool canSelect = ScrollItemHandler.IsCanSelectItem(item);
        if (canSelect)
        {
            m_selectedItem = item;
			m_selectedItemIndex = GetItemIndex(m_selectedItem);
			ScrollItemHandler.HandleItemSelection(item, m_selectedItemIndex);
        }
	}

	/// <summary>
	/// index must be within m_items; there is no bounds check.
	/// </summary>
	public void SelectItemByIndex(int index)
	{
		RectTransform item = m_items[index];
		bool canSelect = ScrollItemHandler.IsCanSelectItem(item);
        if (canSelect)
        {
            m_selectedItem = item;
			m_selectedItemIndex = index;
			ScrollItemHandler.HandleItemSelection(item, m_selectedItemIndex);
        }
	}

	/// <summary>
	/// A click always starts a snap toward the item and selects it. The handler's click action runs
	/// only when the item's left edge is already within 50 units of the viewport origin.
	/// </summary>
	private void OnClickButtonHandler(RectTransform item)
	{
		RectTransform currentItem = item.GetComponent<RectTransform>();
		StartSnapMoving(currentItem);

		// Select item only if it is located in the middle
		Vector3 itemPos = m_scrollRect.viewport.InverseTransformPoint(currentItem.position);
		itemPos.x -= currentItem.rect.width * 0.5f;
		if (Mathf.Abs(itemPos.x) < 50)
		{
			ScrollItemHandler.HandleItemClick(currentItem);
		}
		
		SelectItem(currentItem);
	}
		
	/// <summary>
	/// Returns null when no prefab is set. The layout and selection run in a later frame, and only
	/// when contentRecalculated is true.
	/// </summary>
	public RectTransform AddItem(bool selected, bool contentRecalculated = true)
	{
		if (m_itemPrefab == null)
		{
			return null;
		}

        // Create item
        GameObject newItem = PopItemFromPool();
		newItem.name = m_itemPrefab.name;
        RectTransform itemRectTrns = newItem.GetComponent<RectTransform>();
		Button button = itemRectTrns.GetChild(0).GetComponent<Button>();
		// Each pop adds a listener, so RemoveItem clears them before the instance goes back to the
		// pool.
		button.onClick.AddListener(() => OnClickButtonHandler(itemRectTrns));

		InitializeItems();

		// Recalculate content
		if (contentRecalculated)
		{
			StartCoroutine(RecalculateContent(selected, itemRectTrns));
		}

		return itemRectTrns;
    }

	/// <summary>
	/// Does nothing when no item is selected. After removal, the item that takes the removed index
	/// is selected. For example, removing index 3 of 4 leaves 3 items, so index 2 is selected.
	/// </summary>
	public void RemoveItem()
	{
		if (m_selectedItem != null)
		{		
			// The next item at the removed item's index, or the previous one if it was last,
			// becomes selected.
			int removedIndex = GetItemIndex(m_selectedItem);		

			// Remove item and stop moving to it
			m_isSnapMoving = false;
			Button button = m_selectedItem.transform.GetChild(0).GetComponent<Button>();
			button.onClick.RemoveAllListeners();

			// Detaching first ensures the instance is no longer a content child when
			// InitializeItems rebuilds the list.
			m_selectedItem.transform.SetParent(null);
			PushItemPool(m_selectedItem.gameObject);
			InitializeItems();

			if (removedIndex>= m_items.Length)
			{
				removedIndex--;
			}

			// Recalculate content; with no item left nothing is selected
			RectTransform item = removedIndex >= 0 ? m_items[removedIndex] : null;
            StartCoroutine(RecalculateContent(item != null, item));
		}
	}


	/// <summary>
	/// WaitForSecondsRealtime ignores Time.timeScale and delays the relayout to a later frame.
	/// Selection and the snap run only when an item is given.
	/// </summary>
	private IEnumerator RecalculateContent(bool isSelected, RectTransform item)
	{
		yield return new WaitForSecondsRealtime(0.001f);

		SnapItems();

		if (isSelected)
		{
			SelectItem(item);
			StartSnapMoving(item);
		}
		
		yield return null;
	}
}
