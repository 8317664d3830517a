/*
 * Default selection rules for items in a scroll list, which subclasses override. By default the
 * first item offered is selected, every item can be selected, clicks do nothing, and selecting an
 * item just records it and its index.
 */
using UnityEngine;

public class UIScrollItemHandler : MonoBehaviour
{
    protected RectTransform m_selectedItem;
    protected int m_selectedItemIndex;

    /// <summary>
    /// Returns true only for the first item offered while nothing is selected; every later call
    /// returns false.
    /// </summary>
    public virtual bool InitializeItem(RectTransform item, int index)
    {
        if (m_selectedItem == null)
        {
            m_selectedItem = item;
            m_selectedItemIndex = index;
            return true;
        }
        return false;
    }

    public virtual RectTransform GetCurrItem()
    {
        return m_selectedItem;
    }

    public virtual bool IsCanSelectItem(RectTransform item)
    {
        return true;
    }

    public virtual void HandleItemClick(RectTransform item)
    {

    }

    public virtual void HandleItemSelection(RectTransform item, int index)
    {
        m_selectedItem = item;
        m_selectedItemIndex = index;
    }
}
