/*
 * Wraps a player entry whose text lives in a child InputField.
 */
using UnityEngine;
using UnityEngine.UI;
using Velralix.Common;

public class UIPlayerItem : MonoBehaviour
{
    public bool m_isComputer;

    private InputField m_itemInputField;


    /// <summary>
    /// Lazily finds and caches the first InputField among its children, including inactive ones.
    /// </summary>
    public InputField ItemInputField
    {
        get
        {
            if (m_itemInputField == null)
            {
                m_itemInputField = GetComponentInChildren<InputField>(true);
            }
            return m_itemInputField;
        }
    }

    public string InputText
    {
        get { return ItemInputField.text; }
        set { ItemInputField.text = value; }
    }
}
