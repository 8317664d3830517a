/*
 * One skin entry in a shop carousel. It shows a selection mark, a locked or unlocked look, and a
 * price. The price is kept in PlayerPrefs under the item id, and the saved value overrides the
 * serialized cost when the entry initializes. BuySkin charges the player through PlayerData,
 * unlocks the entry, marks it purchased in SkinManager, and raises OnBuySkinHandled whether or not
 * the payment succeeded. LockSkin reverses this, with an optional refund.
 */
using DoozyUI;
using UnityEngine;
using UnityEngine.UI;
using Velralix.Common;

public class UISkinItemButton : MonoBehaviour
{
	/// <summary>
	/// Static and shared by every entry. It starts as a no-op, so it can be invoked without a null
	/// check.
	/// </summary>
	public static System.Action<bool> OnBuySkinHandled = p => { };

	public Image m_selectedImage;
	public Text m_costText;
	public Color m_lockedColor = Color.white;
	public bool m_isDefaultOpened;
	public SkinManager.SkinType m_skinType;
	public string m_skinName;
	public string m_itemId;
	public int m_cost;

	// Internal vars
	private bool m_isSelected;
	private bool m_isLocked;
	private bool m_isInitialized;
	private Button m_button;
	private Transform m_viewportTransform;
	private RectTransform m_parentItem;

	// Public properties
	public bool IsSelected
	{
		get
		{
			return m_isSelected;
		}
		set
		{
			m_isSelected = value;
			m_selectedImage.gameObject.SetActive(m_isSelected);
		}
	}
	/// <summary>
	/// When locked, the normal, highlighted and pressed colours all become m_lockedColor. When
	/// unlocked, the first two become white, and pressed becomes the locked colour with its RGB
	/// multiplied by 1.2 and alpha kept, so 0.5 becomes 0.6. The price's parent object is shown
	/// only while locked.
	/// </summary>
	public bool IsLocked
	{
		get
		{
			return m_isLocked;
		}
		set
		{
			m_isLocked = value;

			// Block button
			var colors = MainButton.colors;
			if (m_isLocked)
			{
				colors.normalColor = m_lockedColor;
				colors.highlightedColor = m_lockedColor;
				colors.pressedColor = m_lockedColor;
			}
			else
			{
				colors.normalColor = Color.white;
				colors.highlightedColor = Color.white;
				colors.pressedColor = new Color( m_lockedColor.r * 1.2f, 
												 m_lockedColor.g * 1.2f, 
												 m_lockedColor.b * 1.2f,
												 m_lockedColor.a );
			}

			// Block price text
			m_costText.transform.parent.gameObject.SetActive(m_isLocked);

			MainButton.colors = colors;
		}
	}
	/// <summary>
	/// It writes to the text and PlayerPrefs only when the value changes.
	/// </summary>
	public int Price
	{
		set
		{
			if (m_cost != value)
			{
				m_cost = value;
				m_costText.text = m_cost.ToString();
				PlayerPrefs.SetInt(SaveKey, m_cost);
			}
		}
	}
	private string SaveKey
	{
		get { return m_itemId + ".price"; }
	}
    private Button MainButton
    {
        get
        {
            if (m_button == null)
            {
                m_button = GetComponent<Button>();
            }
            return m_button;
        }
    }
    private Transform ViewportTransform
    {
        get
        {
            if (m_viewportTransform == null)
            {
				// Assumes the button sits two levels below the viewport.
				m_viewportTransform = transform.parent.parent;
            }
            return m_viewportTransform;
        }
    }
	public RectTransform ParentItem
    {
        get
        {
            if (m_parentItem == null)
            {
                m_parentItem = transform.parent.GetComponent<RectTransform>();
            }
            return m_parentItem;
        }
    }

    void Start()
    {
		Initialize();
    }

	/// <summary>
	/// Runs only once; Start calls it, and other code may call it earlier. Entries opened by
	/// default are unlocked without loading a price. Other entries load any saved price first, then
	/// take their lock state from SkinManager.
	/// </summary>
	public void Initialize()
	{
		if (!m_isInitialized)
		{
			m_isInitialized = true;

			m_button = GetComponent<Button>();

			// Init choose items
			if (m_isDefaultOpened)
			{
				IsLocked = false;	
			}
			else
			{
				// Reinit price
				if (PlayerPrefs.HasKey(SaveKey))
				{
					m_cost = PlayerPrefs.GetInt(SaveKey, m_cost);
				}
				m_costText.text = m_cost.ToString();

				// Refresh lock state
				IsLocked = !Singleton<SkinManager>.Instance.IsSkinPurchased(m_skinType, m_itemId);
			}
		}
	}

	/// <summary>
	/// Returns whether the payment went through. The event is raised in both cases.
	/// </summary>
	public bool BuySkin()
	{
		bool paymentSuccess = Singleton<PlayerData>.Instance.PerformPayment(m_cost);
		if (paymentSuccess)
		{
			IsLocked = false;

			// Setup purchased
			Singleton<SkinManager>.Instance.SetupSkinAsPurchased(m_itemId, true);
		}
		NotifyBuySkinHandled(paymentSuccess);

		return paymentSuccess;
	}

	/// <summary>
	/// The refund adds m_cost, which is the saved price if one was loaded.
	/// </summary>
	public void LockSkin(bool isRefundMoney=false)
	{
		if (isRefundMoney)
		{
			// Refund
			Singleton<PlayerData>.Instance.MoneyCout += m_cost;
		}
		IsLocked = true;

		// Setup unpurchased
		Singleton<SkinManager>.Instance.SetupSkinUnpurchased(m_itemId, true);
	}

	public void NotifyBuySkinHandled(bool purchaseSuccess)
	{
		OnBuySkinHandled(purchaseSuccess);
	}
}
