using System;
using System.IO;
using System.Reflection;
using System.Text;
using GameStart;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests {
    /// <summary>
    /// The game as the start runs it, its saved data in a folder of its own, driven by the start's
    /// typed commands.
    /// </summary>
    public class GameRun {
        public readonly string DataDir;
        public readonly GameSession Session;

        /// <summary>
        /// A new start; given the folder of an earlier run it reads that run's saved data.
        /// </summary>
        public GameRun(string dataDir = null) {
            DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
            PlayerLoop.Reset();
            ForgetDestroyedListeners();
            // The save system loads once a process, into static fields: a new start loads again.
            typeof(SaveSystem).GetField("m_isLoaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            Session = new GameSession();
        }

        /// <summary>
        /// A new process starts without the listeners that the last run's objects (destroyed by the
        /// reset, without OnDestroy or OnDisable) left on the static events of the game and the
        /// stand-ins; a destroyed one's handler would throw and stop the others.
        /// </summary>
        private static void ForgetDestroyedListeners() {
            foreach (Assembly assembly in new[] { typeof(StateMachine).Assembly, typeof(UnityEngine.Object).Assembly }) {
                foreach (Type type in assembly.GetTypes()) {
                    if (type.ContainsGenericParameters) {
                        continue;
                    }

                    foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)) {
                        if (!typeof(Delegate).IsAssignableFrom(field.FieldType) || field.IsInitOnly || field.IsLiteral) {
                            continue;
                        }

                        Delegate listeners = (Delegate)field.GetValue(null);

                        if (listeners == null) {
                            continue;
                        }

                        Delegate kept = null;

                        foreach (Delegate listener in listeners.GetInvocationList()) {
                            UnityEngine.Object target = listener.Target as UnityEngine.Object;

                            if (ReferenceEquals(target, null) || target != null) {
                                kept = Delegate.Combine(kept, listener);
                            }
                        }

                        field.SetValue(null, kept);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the commands in turn and returns all they printed.
        /// </summary>
        public string Do(params string[] commands) {
            StringBuilder output = new StringBuilder();

            foreach (string command in commands) {
                output.Append(Session.Execute(command));
            }

            return output.ToString();
        }

        public string Screen() {
            return Session.Execute("screen");
        }
    }
}
