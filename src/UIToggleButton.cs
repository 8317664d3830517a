using UnityEngine;

/// <summary>
/// A button with an on and an off look; one of the two shows, by ToggleValue.
/// </summary>
public class UIToggleButton : MonoBehaviour {
    public GameObject m_onView;
    public GameObject m_offView;

    private bool m_toggleValue;

    public bool ToggleValue {
        get { return m_toggleValue; }
        set {
            m_toggleValue = value;
            m_onView.SetActive(m_toggleValue);
            m_offView.SetActive(!m_toggleValue);
        }
    }

    public void Toggle() {
        ToggleValue = !m_toggleValue;
    }
}
