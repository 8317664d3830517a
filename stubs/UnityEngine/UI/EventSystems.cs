// Stand-in for the Unity engine (plain): UnityEngine.EventSystems, the pointer event data and the
// drag/scroll handler interfaces the scripts name (no pointer events are sent).
namespace UnityEngine.EventSystems {
    public interface IBeginDragHandler {
    }

    public interface IDragHandler {
    }

    public interface IEndDragHandler {
    }

    public interface IScrollHandler {
    }

    public class PointerEventData {
    }
}
