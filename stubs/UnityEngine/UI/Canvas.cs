// Stand-in for the Unity engine (plain): Canvas, keeping its sorting order.
namespace UnityEngine {
    public sealed class Canvas : Behaviour {
        [SerializeField] private int m_SortingOrder;

        public int sortingOrder {
            get { return m_SortingOrder; }
            set { m_SortingOrder = value; }
        }
    }
}
