// Stand-in for the Unity engine (plain): Camera, a perspective projection from its transform, vertical
// field of view and the screen size; GeometryUtility's frustum planes and box test.
using System;

namespace UnityEngine {
    public sealed class Camera : Behaviour {
        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private float m_NearClipPlane = 0.3f;
        [SerializeField] private float m_FarClipPlane = 1000f;
        [SerializeField] private bool m_Orthographic;
        [SerializeField] private float m_OrthographicSize = 5f;

        public float nearClipPlane {
            get { return m_NearClipPlane; }
            set { m_NearClipPlane = value; }
        }

        public float farClipPlane {
            get { return m_FarClipPlane; }
            set { m_FarClipPlane = value; }
        }

        // An orthographic camera (half height in world units) converts screen points to world
        // points only (ScreenToWorldPoint).
        public bool orthographic {
            get { return m_Orthographic; }
            set { m_Orthographic = value; }
        }

        public float orthographicSize {
            get { return m_OrthographicSize; }
            set { m_OrthographicSize = value; }
        }

        public float aspect {
            get { return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f; }
        }

        // The first enabled camera on an active object tagged MainCamera.
        public static Camera main {
            get {
                foreach (Camera camera in FindObjectsOfType<Camera>()) {
                    if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera")) {
                        return camera;
                    }
                }
                return null;
            }
        }

        public Ray ScreenPointToRay(Vector3 pos) {
            Vector3 dir = ViewDirection(pos);
            Quaternion rotation = transform.rotation;
            Vector3 origin = transform.position + rotation * (dir * m_NearClipPlane);
            return new Ray(origin, rotation * dir);
        }

        // position.z is the distance in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 position) {
            if (m_Orthographic) {
                float half = m_OrthographicSize;
                Vector3 local = new Vector3((position.x / Screen.width * 2f - 1f) * half * aspect, (position.y / Screen.height * 2f - 1f) * half, position.z);
                return transform.position + transform.rotation * local;
            }
            Vector3 dir = ViewDirection(position);
            return transform.position + transform.rotation * (dir * position.z);
        }

        // Screen pixels, with z the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position) {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float tanV = TanHalfFov();
            float tanH = tanV * aspect;
            float z = local.z;
            if (Math.Abs(z) < 1e-6f) {
                z = z < 0f ? -1e-6f : 1e-6f;
            }
            float u = local.x / (z * tanH);
            float v = local.y / (z * tanV);
            return new Vector3((u + 1f) * 0.5f * Screen.width, (v + 1f) * 0.5f * Screen.height, local.z);
        }

        // Camera-space direction through a screen point, scaled so that its z is 1.
        private Vector3 ViewDirection(Vector3 screen) {
            float tanV = TanHalfFov();
            float tanH = tanV * aspect;
            float nx = Screen.width > 0 ? screen.x / Screen.width * 2f - 1f : 0f;
            float ny = Screen.height > 0 ? screen.y / Screen.height * 2f - 1f : 0f;
            return new Vector3(nx * tanH, ny * tanV, 1f);
        }

        internal float TanHalfFov() {
            return (float)Math.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
        }
    }

    public static class GeometryUtility {
        // Left, right, bottom, top, near, far; the normals point into the frustum.
        public static Plane[] CalculateFrustumPlanes(Camera camera) {
            Vector3 pos = camera.transform.position;
            Quaternion rot = camera.transform.rotation;
            Vector3 forward = rot * Vector3.forward;
            Vector3 right = rot * Vector3.right;
            Vector3 up = rot * Vector3.up;
            float tanV = camera.TanHalfFov();
            float tanH = tanV * camera.aspect;
            Plane[] planes = new Plane[6];
            planes[0] = new Plane(right + forward * tanH, pos);
            planes[1] = new Plane(-right + forward * tanH, pos);
            planes[2] = new Plane(up + forward * tanV, pos);
            planes[3] = new Plane(-up + forward * tanV, pos);
            planes[4] = new Plane(forward, pos + forward * camera.nearClipPlane);
            planes[5] = new Plane(-forward, pos + forward * camera.farClipPlane);
            return planes;
        }

        // True unless the box lies wholly behind one of the planes.
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds) {
            Vector3 c = bounds.center;
            Vector3 e = bounds.extents;
            foreach (Plane plane in planes) {
                Vector3 n = plane.normal;
                float reach = e.x * Math.Abs(n.x) + e.y * Math.Abs(n.y) + e.z * Math.Abs(n.z);
                if (plane.GetDistanceToPoint(c) + reach < 0f) {
                    return false;
                }
            }
            return true;
        }
    }
}
