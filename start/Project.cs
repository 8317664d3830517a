using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameStart {
    /// <summary>
    /// The project's settings and assets as the engine would hold them: its own layers, the scenes
    /// (the main scene is build index 0, then one scene a location skin) and the resources the
    /// scripts load by path.
    /// </summary>
    internal static partial class Project {
        public const string MAIN_SCENE = "Main";

        public const int BRICK_LAYER = 8;
        public const int RAYCAST_PLANE_LAYER = 9;
        public const int LOCATION_LAYER = 10;

        public static void Register() {
            LayerMask.DefineLayer(BRICK_LAYER, "Brick");
            LayerMask.DefineLayer(RAYCAST_PLANE_LAYER, "RaycastPlane");
            LayerMask.DefineLayer(LOCATION_LAYER, "Location");

            SceneManager.RegisterScene(MAIN_SCENE, MainScene.Build);
            RegisterLocations();
            RegisterResources();
        }

        static partial void RegisterLocations();
        static partial void RegisterResources();
    }
}
