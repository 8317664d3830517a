// Working replacement for DoozyUI: finds the master canvas and shows or hides UIElements by name
// and category. Elements are looked up under the master canvas, inactive ones included, so they
// need not have woken or registered.
using System.Collections.Generic;
using UnityEngine;

namespace DoozyUI {
    public static class UIManager {
        private static UICanvas ms_masterCanvas;

        public static UICanvas GetMasterCanvas(bool showDebug = true) {
            if (ms_masterCanvas == null) {
                ms_masterCanvas = Object.FindObjectOfType<UICanvas>();
                if (ms_masterCanvas == null && showDebug) {
                    Debug.LogWarning("UIManager: no UICanvas found");
                }
            }
            return ms_masterCanvas;
        }

        public static List<UIElement> GetUiElements(string elementName, string elementCategory) {
            List<UIElement> list = new List<UIElement>();
            UICanvas canvas = GetMasterCanvas(false);
            if (canvas == null) {
                return list;
            }
            foreach (UIElement element in canvas.GetComponentsInChildren<UIElement>(true)) {
                if (element.elementName == elementName && element.elementCategory == elementCategory) {
                    list.Add(element);
                }
            }
            return list;
        }

        public static void ShowUiElement(string elementName, string elementCategory, bool instantAction = false) {
            foreach (UIElement element in GetUiElements(elementName, elementCategory)) {
                element.Show(instantAction);
            }
        }

        public static void HideUiElement(string elementName, string elementCategory, bool instantAction = false) {
            foreach (UIElement element in GetUiElements(elementName, elementCategory)) {
                element.Hide(instantAction);
            }
        }
    }
}
