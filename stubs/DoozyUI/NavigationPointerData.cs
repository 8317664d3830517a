// Working replacement for DoozyUI: the navigation data a screen keeps (no navigation history here).
namespace DoozyUI {
    public class NavigationPointerData {
        private bool m_addToNavigationHistory;

        public NavigationPointerData(bool addToNavigationHistory) {
            m_addToNavigationHistory = addToNavigationHistory;
        }
    }
}
