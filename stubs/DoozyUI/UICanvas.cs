// Working replacement for DoozyUI: marks the master canvas that UIManager finds.
using UnityEngine;

namespace DoozyUI {
    public class UICanvas : MonoBehaviour {
    }
}
