// Stand-in for the Unity engine (plain): Renderer and LineRenderer (materials, line
// points and bounds kept; nothing is drawn), Material, Shader, Skybox and RenderSettings.
using System;

namespace UnityEngine {
    public class Shader : Object {
        /// <summary>
        /// This stub always returns a new shader with the requested name, unlike Unity, which
        /// returns null when no shader of that name exists.
        /// </summary>
        public static Shader Find(string name) {
            Shader shader = new Shader();
            shader.name = name;
            return shader;
        }
    }

    public class Material : Object {
        public Material(Shader shader) {
            this.shader = shader;
            name = "New Material";
        }

        /// <summary>
        /// Only the shader and name are copied here, whereas Unity's copy constructor also copies
        /// the source material's properties.
        /// </summary>
        public Material(Material source) {
            shader = source.shader;
            name = source.name;
        }

        public Shader shader { get; set; }
    }

    public class Renderer : Component {
        [SerializeField] private Material m_SharedMaterial;
        private bool m_Instanced;

        // Reading gives this renderer its own copy of the shared material, once.
        public Material material {
            get {
                if (!m_Instanced && m_SharedMaterial != null) {
                    Material copy = new Material(m_SharedMaterial);
                    copy.name = m_SharedMaterial.name + " (Instance)";
                    m_SharedMaterial = copy;
                    m_Instanced = true;
                }
                return m_SharedMaterial;
            }
            set {
                m_SharedMaterial = value;
                m_Instanced = true;
            }
        }

        // World box: the placeholder mesh is a unit cube through the transform.
        public Bounds bounds {
            get { return ComputeBounds(); }
        }

        internal virtual Bounds ComputeBounds() {
            Bounds b = new Bounds(transform.TransformPoint(new Vector3(-0.5f, -0.5f, -0.5f)), Vector3.zero);
            for (int i = 1; i < 8; i++) {
                Vector3 corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                b.Encapsulate(transform.TransformPoint(corner));
            }
            return b;
        }
    }

    public sealed class LineRenderer : Renderer {
        [SerializeField] private Vector3[] m_Positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };

        public int positionCount {
            get { return m_Positions.Length; }
            set { Array.Resize(ref m_Positions, Math.Max(0, value)); }
        }

        public Vector3 GetPosition(int index) {
            return m_Positions[index];
        }

        public void SetPosition(int index, Vector3 position) {
            m_Positions[index] = position;
        }

        // World-space points.
        internal override Bounds ComputeBounds() {
            if (m_Positions.Length == 0) {
                return new Bounds(transform.position, Vector3.zero);
            }
            Bounds b = new Bounds(m_Positions[0], Vector3.zero);
            foreach (Vector3 p in m_Positions) {
                b.Encapsulate(p);
            }
            return b;
        }
    }

    public sealed class Skybox : Behaviour {
        [SerializeField] private Material m_Material;

        public Material material {
            get { return m_Material; }
            set { m_Material = value; }
        }
    }

    public static class RenderSettings {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
    }
}
