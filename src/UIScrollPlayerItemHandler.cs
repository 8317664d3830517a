/*
 * Scroll list handler for player entries that remembers the selected index in PlayerPrefs. The key
 * ends with m_postfixSaveKey, so separate lists can keep separate selections. Clicking an entry
 * focuses its input field unless the field is read-only.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIScrollPlayerItemHandler : UIScrollItemHandler
{
    public string m_postfixSaveKey;


    private bool m_initialized;
    private string m_saveKey;

    /// <summary>
    /// Built once and cached, so changing m_postfixSaveKey afterward does not change the key.
    /// </summary>
    private string SaveKey
    {
        get 
        {
            if (m_saveKey == null)
            {
                m_saveKey = "plrscrl.slcitm." + m_postfixSaveKey;
            }

            return m_saveKey;
        }
    }

    /// <summary>
    /// Loads the saved index on the first call and reports true only for the item at that index,
    /// which defaults to 0.
    /// </summary>
    public override bool InitializeItem(RectTransform item, int index)
    {
        Initialized();

        return m_selectedItemIndex == index;
    }

    public override void HandleItemClick(RectTransform item)
    {
        var inputField = item.GetComponentInChildren<InputField>(true);

        if (!inputField.readOnly)
        {
            inputField.ActivateInputField();
        }
    }

    public override void HandleItemSelection(RectTransform item, int index)
    {
        base.HandleItemSelection(item, index);

        // Each selection is saved right away under the list's key.
        PlayerPrefs.SetInt(SaveKey, index);
    }

    private void Initialized()
    {
        if(!m_initialized)
        {
            m_initialized = true;
            m_selectedItemIndex = PlayerPrefs.GetInt(SaveKey, 0);
        }
    }
}
