using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The look of a button: whether it can be pressed, and which of its labels shows.
/// </summary>
public class UIButtonView : MonoBehaviour {
    /// <summary>
    /// Alternative labels of the button; one shows at a time.
    /// </summary>
    public GameObject[] m_labels;

    private Button m_button;

    public bool Interacteble {
        set { Button.interactable = value; }
    }

    private Button Button {
        get {
            if (m_button == null) {
                m_button = GetComponent<Button>();
            }

            return m_button;
        }
    }

    /// <summary>
    /// Shows label index and hides the others.
    /// </summary>
    public void SetLableTypeIndex(int index) {
        for (int i = 0; i < m_labels.Length; i++) {
            m_labels[i].SetActive(i == index);
        }
    }
}
