// Stand-in for the Unity engine (plain): UnityEngine.EventSystems, the UI base behaviour, the pointer
// event data and the drag/scroll/click handler interfaces (the start sends the events itself).
namespace UnityEngine.EventSystems {
    public interface IEventSystemHandler {
    }

    public interface IPointerClickHandler : IEventSystemHandler {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler {
        void OnEndDrag(PointerEventData eventData);
    }

    public interface IScrollHandler : IEventSystemHandler {
        void OnScroll(PointerEventData eventData);
    }

    public abstract class UIBehaviour : MonoBehaviour {
        public virtual bool IsActive() {
            return isActiveAndEnabled;
        }
    }

    public class EventSystem : UIBehaviour {
    }

    public class BaseEventData {
        private readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem) {
            m_EventSystem = eventSystem;
        }
    }

    public class PointerEventData : BaseEventData {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) {
        }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
    }
}
