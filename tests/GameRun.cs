using System;
using System.IO;
using System.Text;
using GameStart;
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
            Session = new GameSession();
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
