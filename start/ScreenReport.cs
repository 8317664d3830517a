/*
 * Builds the text of the `screen` and `bricks` commands. Screen walks the master canvas
 * depth-first through Describe and writes one indented line per active element, button, field or
 * non-empty label. While a game with a tower is playing, it adds a play line. Bricks lists each
 * tower brick with its world position and its main-camera screen point.
 */
using System.Globalization;
using System.Text;
using DoozyUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameStart {
    /// <summary>
    /// What the `screen` and `bricks` commands print.
    /// </summary>
    public static class ScreenReport {
        /// <summary>
        /// The visible UI under the master canvas, an element a line with its texts, buttons and
        /// input fields indented below it; during play the current player, the drag state and the
        /// tower.
        /// </summary>
        public static string Screen() {
            StringBuilder text = new StringBuilder();
            UICanvas canvas = UIManager.GetMasterCanvas(false);

            if (canvas != null) {
                Describe(canvas.transform, 0, text);
            }

            GameManager game = Object.FindObjectOfType<GameManager>();

            // The play line needs a game that is playing and has a tower, and it reads "nobody"
            // without a current player. For example, 54 bricks in 18 layers with brick 7 selected
            // end in "54 bricks in 18 layers, brick 7 selected".
            if (game != null && game.IsPlaying && game.Tower != null) {
                JengaPlayer player = PlayerManager.Instance.CurrPlayer;
                text.AppendFormat("play: turn of {0}, {1}, {2} bricks in {3} layers{4}\n",
                    player != null ? player.m_name : "nobody", game.CurrDragState,
                    game.Tower.Bricks.Count, game.Tower.Layers.Count,
                    game.SelectedBrick != null ? ", brick " + game.SelectedBrick.Index + " selected" : string.Empty);
            }

            return text.ToString();
        }

        public static string Bricks() {
            StringBuilder text = new StringBuilder();
            GameManager game = Object.FindObjectOfType<GameManager>();

            if (game == null || game.Tower == null) {
                return "no tower\n";
            }

            foreach (JengaBrick brick in game.Tower.Bricks) {
                Vector3 position = brick.Transform.position;
                Vector3 point = Camera.main.WorldToScreenPoint(position);

                // InvariantCulture keeps a dot as the decimal mark in every locale, so x = 1.5
                // prints as 1.50. Screen coordinates are rounded to whole pixels.
                text.AppendFormat(CultureInfo.InvariantCulture, "{0} layer {1} at ({2:0.00}, {3:0.00}, {4:0.00}) screen ({5:0}, {6:0})\n",
                    brick.Index, game.Tower.Layers.IndexOf(brick.Layer), position.x, position.y, position.z, point.x, point.y);
            }

            return text.ToString();
        }

        private static void Describe(Transform node, int depth, StringBuilder text) {
            // activeInHierarchy is false under any inactive ancestor, so a hidden branch is
            // skipped whole. Elements that Make.Element builds hidden start inactive and are left
            // out this way.
            if (!node.gameObject.activeInHierarchy) {
                return;
            }

            UIElement element = node.GetComponent<UIElement>();

            if (element != null) {
                // An empty elementName falls back to the object name. Because depth is passed by
                // value, the raised depth applies only to this node's lines and its subtree.
                Line(text, depth, "[" + (element.elementName.Length > 0 ? element.elementName : node.name) + "]");
                depth++;
            }

            Button button = node.GetComponent<Button>();
            InputField field = node.GetComponent<InputField>();
            Text label = node.GetComponent<Text>();
            TextMeshProUGUI proLabel = node.GetComponent<TextMeshProUGUI>();

            if (button != null) {
                Line(text, depth, "(" + node.name + (button.interactable ? ")" : ", disabled)"));
            }
            else if (field != null) {
                Line(text, depth, "<" + node.name + ": " + field.text + ">");
                // A field prints its text and returns before its children, so nothing under it is
                // listed. A node with both a button and a field shows only as a button.
                return;
            }

            if (label != null && !string.IsNullOrEmpty(label.text)) {
                Line(text, depth, "\"" + label.text + "\"");
            }

            if (proLabel != null && !string.IsNullOrEmpty(proLabel.text)) {
                Line(text, depth, "\"" + proLabel.text + "\"");
            }

            foreach (Transform child in node) {
                Describe(child, depth, text);
            }
        }

        private static void Line(StringBuilder text, int depth, string value) {
            text.Append(' ', depth * 2).Append(value).Append('\n');
        }
    }
}
