// Working replacement for DoozyUI: the notification type the scripts name in their handlers.
using UnityEngine;

namespace DoozyUI {
    public class UINotification : MonoBehaviour {
    }
}
