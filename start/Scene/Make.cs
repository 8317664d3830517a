/*
 * Builds scene objects in code. Object creates, names and parents a GameObject, and every other
 * helper goes through it, directly or through Add, before attaching components. Element, Button
 * and State also set the names scripts look objects up by. State parents under MainScene.States,
 * so it is meant to run after MainScene.Build has created the StateMachine.
 */
using DoozyUI;
using UnityEngine;
using UnityEngine.UI;

namespace GameStart {
    /// <summary>
    /// Creates objects as a scene file would hold them: named, under a parent, with their
    /// components. UI objects get a RectTransform from their UI components.
    /// </summary>
    internal static class Make {
        public static GameObject Object(string name, Transform parent = null, bool active = true) {
            GameObject obj = new GameObject(name);

            if (parent != null) {
                // With worldPositionStays false, the new object keeps its default local position,
                // rotation and scale under the parent instead of being adjusted to hold its world
                // placement.
                obj.transform.SetParent(parent, false);
            }

            obj.SetActive(active);
            return obj;
        }

        public static T Add<T>(string name, Transform parent = null) where T : Component {
            return Object(name, parent).AddComponent<T>();
        }

        /// <summary>
        /// A DoozyUI element of the category the scripts use; hidden ones start inactive.
        /// </summary>
        public static UIElement Element(string name, Transform parent, string elementName = null, bool visible = false) {
            UIElement element = Add<UIElement>(name, parent);
            // Without an elementName the object name is used, so Element("GemStore", ...) is named
            // "GemStore". Every element gets the category "Jenga", which a caller such as the gem
            // store overwrites afterwards.
            element.elementName = elementName ?? name;
            element.elementCategory = "Jenga";
            element.isVisible = visible;
            element.gameObject.SetActive(visible);
            return element;
        }

        public static Text Text(string name, Transform parent, string text = "") {
            Text label = Add<Text>(name, parent);
            label.text = text;
            return label;
        }

        /// <summary>
        /// A Button with its DoozyUI button of the same name, and a label Text when one is given.
        /// </summary>
        public static UIButton Button(string name, Transform parent, string label = null) {
            GameObject obj = Object(name, parent);
            obj.AddComponent<Image>();
            obj.AddComponent<Button>();
            UIButton button = obj.AddComponent<UIButton>();
            button.buttonName = name;

            // The label is a child object named "Text". The gem store's rewarded button finds its
            // label by that name with Find("Text").
            if (label != null) {
                Text("Text", obj.transform, label);
            }

            return button;
        }

        public static InputField Field(string name, Transform parent, string text = "") {
            InputField field = Add<InputField>(name, parent);
            field.text = text;
            return field;
        }

        public static ChangeStateOptionsContainer Change(GameObject owner, string containerName, string nextState, bool useFade,
                                                        IState.AnimationMode hideMode = IState.AnimationMode.AnimateImmediately,
                                                        IState.AnimationMode showMode = IState.AnimationMode.AnimateImmediately) {
            // Each call adds a new container to owner, so one object can hold several, told apart
            // by containerName. Both animation modes default to AnimateImmediately.
            ChangeStateOptionsContainer container = owner.AddComponent<ChangeStateOptionsContainer>();
            container.m_containerName = containerName;
            container.m_changeStateOptions.m_nextStateName = nextState;
            container.m_changeStateOptions.m_useFade = useFade;
            container.m_changeStateOptions.m_currStateHideAnimMode = hideMode;
            container.m_changeStateOptions.m_nextStateShowAnimMode = showMode;
            return container;
        }

        public static T State<T>(string stateName, string uiElementName) where T : IState {
            // MainScene.States is null until MainScene.Build creates the StateMachine; before
            // that, Object leaves the state at the scene root.
            T state = Add<T>(stateName, MainScene.States);
            state.m_stateName = stateName;
            state.m_uiElementName = uiElementName;
            state.m_subScreens = new UIElement[0];
            return state;
        }
    }
}
