/*
 * Holds a purchase button's product ids, its price and reward labels, and cached lookups of the
 * DoozyUI and Unity button components on the same object. UIGemStoreController matches m_productId
 * against store product and catalog item ids and passes it to the purchase manager.
 */
using DoozyUI;
using UnityEngine;
using UnityEngine.UI;

public class UIPurchaseButton : MonoBehaviour
{
    public string m_productId;
    public string m_playFabProductId;

    public Text m_priceLabel;
    public Text m_rewardLable;

    private UIButton m_doozyButton;
    private Button m_unityButton;

    public string PriceText
    {
        set
        {
             m_priceLabel.text = value;
        }
    }

    public string RewardAmountText
    {
        set
        {
            m_rewardLable.text = value;
        }
    }

    public UIButton DoozyButton
    {
        get
        {
            if (m_doozyButton == null)
            {
                m_doozyButton = GetComponent<UIButton>();
            }

            return m_doozyButton;
        }
    }

    public Button UnityButton
    {
        get
        {
            if (m_unityButton == null)
            {
                m_unityButton = GetComponent<Button>();
            }

            return m_unityButton;
        }
    }
}
