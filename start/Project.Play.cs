using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameStart {
    /// <summary>
    /// The play part of the project's assets: one location scene a location skin and the brick
    /// prefabs of each brick skin.
    /// </summary>
    internal static partial class Project {
        /// <summary>
        /// Location skins by scene name (the m_skinName of their skin buttons).
        /// </summary>
        public static readonly string[] LOCATIONS = { "Pavilion", "Garden" };

        /// <summary>
        /// Brick skins by folder name under "Bricks/"; each has BRICK_PREFABS prefabs.
        /// </summary>
        public static readonly string[] BRICK_SKINS = { "Wooden", "Marble" };
        public const int BRICK_PREFABS = 3;

        static partial void RegisterLocations() {
            foreach (string location in LOCATIONS) {
                string name = location;
                SceneManager.RegisterScene(name, () => BuildLocation(name));
            }
        }

        /// <summary>
        /// A pedestal whose top is at y = 0 with the tower's first brick target on it, and the floor
        /// around it one unit lower; both on the Location layer, so a brick landing on either
        /// (outside the first layer) is a fall.
        /// </summary>
        private static void BuildLocation(string name) {
            JengaLocation location = Make.Add<JengaLocation>(name);
            location.m_skaybox = new Material(Shader.Find("Skybox/Procedural"));
            location.m_ambientLight = new Color(0.5f, 0.5f, 0.5f, 1f);

            GameObject pedestal = Make.Object("Pedestal", location.transform);
            pedestal.layer = LOCATION_LAYER;
            pedestal.transform.position = new Vector3(0f, -0.5f, 0f);
            BoxCollider pedestalBox = pedestal.AddComponent<BoxCollider>();
            pedestalBox.size = new Vector3(5f, 1f, 5f);
            location.m_towerPedestal = pedestalBox;

            GameObject floor = Make.Object("Floor", location.transform);
            floor.layer = LOCATION_LAYER;
            floor.transform.position = new Vector3(0f, -1.5f, 0f);
            floor.AddComponent<BoxCollider>().size = new Vector3(100f, 1f, 100f);

            GameObject target = Make.Object("FirstBrickTarget", location.transform);
            target.tag = "FirstBrickTarget";
            target.transform.position = new Vector3(-1f, 0.3f, 0f);
        }

        /// <summary>
        /// Brick prefabs: 1 x 0.6 x 3. At mass 0.15 the computer's put-up drag can lift a brick
        /// (its force stays near 2.5 N); heavier bricks rest on the top short of its approach point.
        /// </summary>
        static partial void RegisterPlayResources() {
            foreach (string skin in BRICK_SKINS) {
                for (int i = 0; i < BRICK_PREFABS; i++) {
                    GameObject prefab = PlayerLoop.CreatePrefab("Brick" + i);
                    prefab.layer = BRICK_LAYER;
                    prefab.tag = "Brick";
                    prefab.AddComponent<BoxCollider>().size = new Vector3(1f, 0.6f, 3f);

                    Rigidbody body = prefab.AddComponent<Rigidbody>();
                    body.mass = 0.15f;
                    body.drag = 0.1f;
                    body.angularDrag = 0.5f;

                    prefab.AddComponent<AudioSource>();
                    prefab.AddComponent<JengaBrick>().m_audioClipHit = AudioClip.Create("BrickHit", 4410, 1, 44100, false);
                    Resources.Register("Bricks/" + skin + "/Brick" + i, prefab);
                }
            }
        }
    }
}
