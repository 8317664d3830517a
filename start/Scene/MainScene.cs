using DoozyUI;
using UnityEngine;

namespace GameStart {
    /// <summary>
    /// The main scene, built in code as a scene file would hold it. Each part of the game adds its
    /// objects in its own file; the order here lets every Awake find what it needs: the managers and
    /// the world first, then the master canvas with every screen, and the StateMachine with one
    /// child per state last (Authentication first, MultiplayerPrepare before Play).
    /// </summary>
    internal static partial class MainScene {
        public static Transform Managers;
        public static Transform Canvas;
        public static Transform States;

        public static void Build() {
            Managers = Make.Object("Managers").transform;
            BuildManagers();
            BuildWorld();
            BuildNetwork();

            Canvas = Make.Add<UICanvas>("MasterCanvas").transform;
            BuildCanvas();
            BuildMenuScreens();
            BuildPresetupScreens();
            BuildPlayScreens();
            BuildOnlineScreens();

            States = Make.Add<StateMachine>("StateMachine").transform;
            BuildMenuStates();
            BuildPresetupStates();
            BuildOnlineStates();
            BuildPlayStates();
        }

        static partial void BuildManagers();
        static partial void BuildWorld();
        static partial void BuildNetwork();
        static partial void BuildCanvas();
        static partial void BuildMenuScreens();
        static partial void BuildPresetupScreens();
        static partial void BuildPlayScreens();
        static partial void BuildOnlineScreens();
        static partial void BuildMenuStates();
        static partial void BuildPresetupStates();
        static partial void BuildOnlineStates();
        static partial void BuildPlayStates();
    }
}
