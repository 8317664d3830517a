/*
 * Drives one run of the game from typed commands. The constructor resets the player loop,
 * registers the project only for the first session in the process, and loads the main scene.
 * Execute then splits each line into words and dispatches on the first word. Clicks and typing
 * find a UI component by name through Candidates and fire its events through Raise. Taps, drags
 * and pinches feed touches to Input frame by frame. Missing words and unparsable numbers come back
 * as printed messages rather than exceptions.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using DoozyUI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace GameStart {
    /// <summary>
    /// One run of the game: the engine is reset, the project's settings, scenes and resources are
    /// registered, the main scene is built, and typed commands drive it (see the README).
    /// </summary>
    public class GameSession {
        /// <summary>
        /// One frame at 60 frames a second; drag and pinch durations are divided by it to get their
        /// frame count.
        /// </summary>
        private const float FRAME = 1f / 60f;

        /// <summary>
        /// Static, so Project.Register runs once per process even when several sessions are made;
        /// PlayerLoop.Reset and the scene load still happen for each session.
        /// </summary>
        private static bool ms_registered;

        public GameSession() {
            PlayerLoop.Reset();

            if (!ms_registered) {
                Project.Register();
                ms_registered = true;
            }

            SceneManager.LoadScene(Project.MAIN_SCENE);
        }

        /// <summary>
        /// Runs one command and returns what it prints.
        /// </summary>
        public string Execute(string line) {
            // Runs of spaces give no empty words, so "click  Play" still has two words.
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);

            // Blank lines and lines starting with # print nothing.
            if (words.Length == 0 || words[0].StartsWith("#")) {
                return string.Empty;
            }

            try {
                switch (words[0]) {
                    case "wait":
                        PlayerLoop.Run(Number(words[1]));
                        return string.Empty;
                    case "click":
                        return Click(words[1]);
                    case "type":
                        // The text is every word after the name, joined by single spaces, so
                        // repeated spaces in it collapse; with no words after the name the field
                        // gets an empty string.
                        return Type(words[1], string.Join(" ", words, 2, words.Length - 2));
                    case "key":
                        Input.PressKey(KeyCode.Escape);
                        PlayerLoop.RunFrame();
                        return string.Empty;
                    case "tap":
                        // A tap is a drag to the same point over one frame: Began, one Stationary
                        // frame, then Ended.
                        Drag(new Vector2(Number(words[1]), Number(words[2])), new Vector2(Number(words[1]), Number(words[2])), FRAME);
                        return string.Empty;
                    case "drag":
                        Drag(new Vector2(Number(words[1]), Number(words[2])), new Vector2(Number(words[3]), Number(words[4])), Number(words[5]));
                        return string.Empty;
                    case "pinch":
                        Pinch(new Vector2(Number(words[1]), Number(words[2])), Number(words[3]), Number(words[4]), Number(words[5]));
                        return string.Empty;
                    case "screen":
                        return ScreenReport.Screen();
                    case "bricks":
                        return ScreenReport.Bricks();
                    default:
                        return "unknown command: " + words[0] + "\n";
                }
            }
            catch (IndexOutOfRangeException) {
                return "missing value in: " + line + "\n";
            }
            catch (FormatException) {
                // Thrown by float.Parse in Number, also when the part after # in a name is not a
                // number.
                return "not a number in: " + line + "\n";
            }
        }

        private static float Number(string word) {
            return float.Parse(word, CultureInfo.InvariantCulture);
        }

        private static string Click(string name) {
            // Without #, every Button in the scene is tried, and only the first one with the exact
            // name that is interactable and active in the hierarchy is clicked.
            foreach (Button button in Candidates<Button>(name, out string baseName)) {
                if (button.name == baseName && button.interactable && button.gameObject.activeInHierarchy) {
                    Raise(button.onClick.Invoke);

                    // One frame lets the click take effect before the next command.
                    PlayerLoop.RunFrame();
                    return string.Empty;
                }
            }

            return "no button to click: " + name + "\n";
        }

        private static string Type(string name, string text) {
            foreach (InputField field in Candidates<InputField>(name, out string baseName)) {
                if (field.name == baseName && field.gameObject.activeInHierarchy && !field.readOnly) {
                    field.text = text;
                    // Raised after the text is set, so handlers read the new value both from the
                    // argument and from the field.
                    Raise(() => field.onEndEdit.Invoke(text));
                    PlayerLoop.RunFrame();
                    return string.Empty;
                }
            }

            return "no input field to type in: " + name + "\n";
        }

        /// <summary>
        /// NAME#N is only the Nth active object of that name in the order `screen` prints them, from
        /// 1; a bare NAME is the first of them that can be used.
        /// </summary>
        private static T[] Candidates<T>(string name, out string baseName) where T : Component {
            int hash = name.IndexOf('#');
            baseName = hash < 0 ? name : name.Substring(0, hash);

            if (hash < 0) {
                return UnityEngine.Object.FindObjectsOfType<T>();
            }

            // Copied because an out parameter cannot be used inside a lambda.
            string wanted = baseName;
            // GetComponentsInChildren without includeInactive gives only active objects.
            // ElementAtOrDefault gives null outside the range, so with one active Play, "Play#2"
            // finds nothing, and "Play#0" asks for index -1 and also finds nothing.
            T nth = UIManager.GetMasterCanvas(false).GetComponentsInChildren<T>().Where(c => c.name == wanted).ElementAtOrDefault((int)Number(name.Substring(hash + 1)) - 1);
            return nth != null ? new[] { nth } : new T[0];
        }

        /// <summary>
        /// As the engine's event system does, a handler's exception is logged and the game goes on.
        /// </summary>
        private static void Raise(Action handlers) {
            try {
                handlers();
            }
            catch (Exception e) {
                Debug.LogError(e.ToString());
            }
        }

        /// <summary>
        /// One finger down at the start, moved evenly over the time given, lifted at the end.
        /// </summary>
        private static void Drag(Vector2 from, Vector2 to, float seconds) {
            // For example, 0.5 seconds makes 30 moves; a zero or very short duration still makes
            // one.
            int frames = Math.Max(1, (int)Math.Round(seconds / FRAME));
            Vector2 last = from;

            Input.SetTouches(new Touch(0, from, Vector2.zero, TouchPhase.Began));
            PlayerLoop.RunFrame();

            for (int i = 1; i <= frames; i++) {
                Vector2 point = Vector2.Lerp(from, to, (float)i / frames);
                // The delta is the move since the previous frame, and a move of zero is reported
                // as Stationary.
                Input.SetTouches(new Touch(0, point, point - last, point == last ? TouchPhase.Stationary : TouchPhase.Moved));
                PlayerLoop.RunFrame();
                last = point;
            }

            // The finger lifts at the end point with no delta, so the gesture runs frames + 2
            // frames in all.
            Input.SetTouches(new Touch(0, to, Vector2.zero, TouchPhase.Ended));
            PlayerLoop.RunFrame();
        }

        /// <summary>
        /// Two fingers on a level line through the centre, their spread going from one distance to
        /// the other.
        /// </summary>
        private static void Pinch(Vector2 centre, float fromSpread, float toSpread, float seconds) {
            int frames = Math.Max(1, (int)Math.Round(seconds / FRAME));
            float last = fromSpread;

            Input.SetTouches(PinchTouches(centre, fromSpread, 0f, TouchPhase.Began));
            PlayerLoop.RunFrame();

            for (int i = 1; i <= frames; i++) {
                float spread = Mathf.Lerp(fromSpread, toSpread, (float)i / frames);
                // Every step is reported as Moved, even when both spreads are equal and the step
                // is zero.
                Input.SetTouches(PinchTouches(centre, spread, spread - last, TouchPhase.Moved));
                PlayerLoop.RunFrame();
                last = spread;
            }

            Input.SetTouches(PinchTouches(centre, toSpread, 0f, TouchPhase.Ended));
            PlayerLoop.RunFrame();
        }

        private static Touch[] PinchTouches(Vector2 centre, float spread, float change, TouchPhase phase) {
            // For example, centre (100, 100) with spread 40 puts finger 0 at (80, 100) and finger
            // 1 at (120, 100), each moving by half the change in opposite directions.
            Vector2 half = new Vector2(spread / 2f, 0f);
            Vector2 halfChange = new Vector2(change / 2f, 0f);

            return new Touch[] {
                new Touch(0, centre - half, -halfChange, phase),
                new Touch(1, centre + half, halfChange, phase)
            };
        }
    }
}
