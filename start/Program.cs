using System;
using System.IO;
using UnityEngine;

namespace GameStart {
    /// <summary>
    /// The start: builds the game's main scene and runs typed commands, one a line, read from standard
    /// input or from the file named on the command line, until the game quits or the input ends, which quits it.
    /// </summary>
    public static class Program {
        public static int Main(string[] args) {
            TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            GameSession session = new GameSession();

            string line;
            while (!Application.IsQuitRequested && (line = input.ReadLine()) != null) {
                string output = session.Execute(line);

                if (!string.IsNullOrEmpty(output)) {
                    Console.Write(output);
                }
            }

            // The end of the input closes the game as a person would, so it saves as it quits.
            if (!Application.IsQuitRequested) {
                Application.Quit();
            }

            return 0;
        }
    }
}
