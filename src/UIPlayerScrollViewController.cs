/*
 * Builds and edits the list of player names in a UIScrollCarousel, with buttons to add and remove
 * players. Start fills the carousel from names saved in PlayerPrefs under a key derived from
 * m_scrollType, then lays the items out once. After that, adding, removing or finishing an edit
 * rewrites the saved list and refreshes the two buttons. The list holds from one to four items,
 * and both the click handlers and the button states enforce these limits. GetItems lets other code
 * read the players rotated so the selected one comes first.
 */
using DoozyUI;
using Lean.Localization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIPlayerScrollViewController : MonoBehaviour
{
	public UIScrollType m_scrollType;
	public ScrollRect m_scrollRect;
	public UIButton m_addPlayerButton;
	public UIButton m_removePlayerButton;

	// Internal vars
	private UIScrollCarousel m_scrollCarousel;
	private const string POSTFIX_SAVE_DATA_KEY = ".plrnames";
	private string m_saveDataKey;
	/// <summary>
	/// Built once and cached. For example, a scroll type PlayerEachOther gives the key
	/// "playereachother.plrnames".
	/// </summary>
	private string SaveDataKey
	{
		get
		{
			if (m_saveDataKey == null)
			{
				m_saveDataKey = m_scrollType.ToString().ToLower() + POSTFIX_SAVE_DATA_KEY;
			}
			return m_saveDataKey;
		}
	}

	/// <summary>
	/// Runs after every Awake in the scene load, so the carousel's Awake has already set up its
	/// ScrollRect and item pool. Items are added without layout, and InitializeItemsAtBegining then
	/// positions and selects them all in one pass.
	/// </summary>
	void Start()
	{
		m_scrollCarousel = m_scrollRect.GetComponent<UIScrollCarousel>();

		// Subscribe the button events
		if (m_addPlayerButton != null)
		{
			m_addPlayerButton.OnClick.AddListener(OnAddPlayerClick);
		}
		if (m_removePlayerButton != null)
		{
			m_removePlayerButton.OnClick.AddListener(OnRemovePlayerClick);
		}

		// Create players
		string playerText = LeanLocalization.GetTranslationText("Player");
		string[] playerNames = GetSavedPlayerNames();
		// Player-vs-computer always has exactly two items. The first is the human, named from the
		// first saved name if there is one. The second is the computer and is read-only.
		if (m_scrollType == UIScrollType.PlayerVSComputer)
		{
			string compText = LeanLocalization.GetTranslationText("Computer");
			if (playerNames.Length > 0)
			{
				playerText = playerNames[0];
			}
			AddItem(playerText, false, false, false, false);
			AddItem(compText, true, true, false, false);
		}
		else if (m_scrollType == UIScrollType.PlayerEachOther)
		{
			if (playerNames.Length == 0)
			{
				// Create default player value
				AddItem(playerText, false, false, false, false);
			}
			else
			{
				// Create player by current list
				for (int i = 0; (i < playerNames.Length) && (i < 4); i++)
				{
					AddItem(playerNames[i], false, false, false, false);
				}
			}
		}

		m_scrollCarousel.InitializeItemsAtBegining();

		UpdateStateButtons();
	}

	void OnEnable()
	{
		string[] playerNames = GetSavedPlayerNames();
	}

	/// <summary>
	/// An absent key gives an empty array. RemoveEmptyEntries drops the empty piece after the
	/// trailing separator and any names saved empty.
	/// </summary>
	private string[] GetSavedPlayerNames()
	{
		string dataString = PlayerPrefs.GetString(SaveDataKey, string.Empty);
		string[] playerNames = new string[0];
		if (dataString != string.Empty)
		{
			playerNames = dataString.Split(new char[] { '\b' }, System.StringSplitOptions.RemoveEmptyEntries);
		}

		return playerNames;
	}

	/// <summary>
	/// Names are written in carousel child order, not rotated from the selected item, and each name
	/// is followed by a '\b' separator.
	/// </summary>
	private void SavePlayerNames()
	{
		UIPlayerItem[] playerItems = GetItems(false);
		StringBuilder dataValue = new StringBuilder();
		for (int i = 0, len = playerItems.Length; i < len; i++)
		{
			UIPlayerItem item = playerItems[i];
			dataValue.Append(item.InputText);
			if (i != len)
			{
				dataValue.Append('\b');
			}
		}

		PlayerPrefs.SetString(SaveDataKey, dataValue.ToString());
	}

	/// <summary>
	/// The number is the count after adding. With two items, this gives the translated "Player"
	/// text followed by " 3".
	/// </summary>
	private string GeneratePlayerName()
	{
		string playerText = LeanLocalization.GetTranslationText("Player");
		return playerText + " " + (m_scrollCarousel.Items.Length + 1).ToString();
	}

	/// <summary>
	/// New items are selected and laid out by the carousel's deferred recalculation. The name list
	/// is saved at once.
	/// </summary>
	private void OnAddPlayerClick()
	{
		if (m_scrollCarousel.Items.Length >= 4)
		{
			return;
		}
		AddItem(GeneratePlayerName(), false, false, true, true);
		SavePlayerNames();
		UpdateStateButtons();
	}

	/// <summary>
	/// At least one item is always kept.
	/// </summary>
	private void OnRemovePlayerClick()
	{
		if (m_scrollCarousel.Items.Length == 1)
		{
			return;
		}
		m_scrollCarousel.RemoveItem();
		SavePlayerNames();
		UpdateStateButtons();
	}

	/// <summary>
	/// By default the items are rotated so the selected one comes first; passing false keeps the
	/// plain child order.
	/// </summary>
	public UIPlayerItem[] GetItems(bool orderFromSelected = true)
	{
		RectTransform[] items = m_scrollCarousel.Items;
		UIPlayerItem[] playerItems = new UIPlayerItem[items.Length];
		for (int i = 0; i < playerItems.Length; i++)
		{
			playerItems[i] = items[i].GetComponent<UIPlayerItem>();
		}
		if (orderFromSelected)
		{
			playerItems = GetOrderFromSelectedItems(playerItems);
		}
		return playerItems;
	}

	/// <summary>
	/// Copies the items in a circular order that starts at the selected item. If the selected item
	/// is not found, the order starts at index 0.
	/// </summary>
	private UIPlayerItem[] GetOrderFromSelectedItems(UIPlayerItem[] items)
	{
		int len = items.Length;
		UIPlayerItem[] actualItems = new UIPlayerItem[len];

		// Get actual index
		UIPlayerItem currentItem = m_scrollCarousel.SelectedItem.GetComponent<UIPlayerItem>();
		int actualIndex = 0;
		for (int i = 0; i < len; i++)
		{
			if (items[i] == currentItem)
			{
				actualIndex = i;
				break;
			}
		}

		// Run by actual index
		int preActualIndex = actualIndex == 0 ? len - 1 : actualIndex - 1;
		// The walk stops at the item just before the start. For example, with 4 items and index 2
		// selected, the order is 2, 3, 0, 1. With a single item, the start and stop indexes are
		// both 0, so one copy is made.
		int count = 0;
		for (int i = actualIndex; ; i++)
		{
			actualItems[count] = items[i];
			count++;

			if (i == preActualIndex)
			{
				break;
			}

			// Setting -1 lets the loop increment wrap the walk back to index 0.
			if (i >= (len - 1))
			{
				i = -1;
			}
		}

		return actualItems;
	}

	/// <summary>
	/// The add button is disabled at four items, and the remove button at one, matching the guards
	/// in the click handlers.
	/// </summary>
	private void UpdateStateButtons()
	{
		if (m_addPlayerButton != null)
		{
			if (m_scrollCarousel.Items.Length == 4)
			{
				m_addPlayerButton.Interactable = false;
			}
			else
			{
				m_addPlayerButton.Interactable = true;
			}
		}
		if (m_removePlayerButton != null)
		{
			if (m_scrollCarousel.Items.Length == 1)
			{
				m_removePlayerButton.Interactable = false;
			}
			else
			{
				m_removePlayerButton.Interactable = true;
			}
		}
	}

	private void DisableInteractableAddButton()
	{
		m_addPlayerButton.Interactable = false;
	}

	private void DisableInteractableRemoveButton()
	{
		m_removePlayerButton.Interactable = false;
	}

	/// <summary>
	/// Returns the new item's UIPlayerItem. selected and contentRecalculated are passed straight to
	/// the carousel. When contentRecalculated is false, the caller must lay the items out, as Start
	/// does.
	/// </summary>
	private UIPlayerItem AddItem(string labelText, bool isComputer = false, bool isReadOnly = false, bool selected = true, bool contentRecalculated = true)
	{
		RectTransform itemRectTrns = m_scrollCarousel.AddItem(selected, contentRecalculated);
		UIPlayerItem playerItem = itemRectTrns.GetComponent<UIPlayerItem>();
		playerItem.ItemInputField.readOnly = isReadOnly;
		// The lambda captures this item, so an edit is reported against the field that raised it.
		playerItem.ItemInputField.onEndEdit.AddListener(value => OnInputFieldEndEdit(playerItem, value));
		playerItem.InputText = labelText;
		playerItem.m_isComputer = isComputer;

		return playerItem;
	}

	/// <summary>
	/// An emptied name falls back to the translated "Player" text before the whole list is saved
	/// again.
	/// </summary>
	private void OnInputFieldEndEdit(UIPlayerItem item, string value)
	{
		if (value.Length == 0)
		{
			item.InputText = LeanLocalization.GetTranslationText("Player");
		}

		SavePlayerNames();
	}
}
