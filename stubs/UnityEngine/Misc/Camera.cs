// Stand-in for Unity's camera and culling (UnityEngine.Camera, GeometryUtility, CullingGroup): nothing is
// drawn, but the camera's perspective is real, so screen points, rays, frustum tests and culling-group
// distance bands follow where the camera's transform is and where it looks.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A perspective camera looking along its transform's forward, over the whole screen.</summary>
    public class Camera : Behaviour
    {
        // Scenes are not written, so the camera has Unity's default perspective.
        private const float FieldOfViewDegrees = 60f;
        private const float NearClip = 0.3f;
        private const float FarClip = 1000f;

        /// <summary>The first enabled camera tagged "MainCamera" on an active object.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera")) return camera;
                }
                return null;
            }
        }

        private static float TanHalfFov => (float) Math.Tan(FieldOfViewDegrees * Math.PI / 360.0);

        private static float Aspect => Screen.height > 0 ? (float) Screen.width / Screen.height : 1f;

        /// <summary>Pixel coordinates (origin bottom left) and, in z, the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float z = local.z;
            float depth = Math.Abs(z) < 1e-6f ? 1e-6f : z;
            float ndcX = local.x / (depth * TanHalfFov * Aspect);
            float ndcY = local.y / (depth * TanHalfFov);
            return new Vector3((ndcX + 1f) * 0.5f * Screen.width, (ndcY + 1f) * 0.5f * Screen.height, z);
        }

        /// <summary>The ray from the near plane through a pixel (x, y; z is ignored).</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            float ndcX = Screen.width > 0 ? position.x / Screen.width * 2f - 1f : 0f;
            float ndcY = Screen.height > 0 ? position.y / Screen.height * 2f - 1f : 0f;
            var localDirection = new Vector3(ndcX * TanHalfFov * Aspect, ndcY * TanHalfFov, 1f);
            Vector3 direction = transform.rotation * localDirection;
            return new Ray(transform.position + direction * NearClip, direction);
        }

        /// <summary>The six planes bounding what the camera sees, normals pointing inside.</summary>
        internal Plane[] FrustumPlanes()
        {
            Quaternion rotation = transform.rotation;
            Vector3 position = transform.position;
            float h = TanHalfFov, w = h * Aspect;
            Vector3 forward = rotation * Vector3.forward;
            Plane Through(Vector3 localNormal, Vector3 point)
            {
                Vector3 normal = (rotation * localNormal).normalized;
                return new Plane(normal, -Vector3.Dot(normal, point));
            }
            return new[]
            {
                Through(new Vector3(1f, 0f, w), position),
                Through(new Vector3(-1f, 0f, w), position),
                Through(new Vector3(0f, 1f, h), position),
                Through(new Vector3(0f, -1f, h), position),
                Through(Vector3.forward, position + forward * NearClip),
                Through(-Vector3.forward, position + forward * FarClip),
            };
        }
    }

    public static class GeometryUtility
    {
        public static Plane[] CalculateFrustumPlanes(Camera camera) => camera.FrustumPlanes();

        /// <summary>True when the box is inside or crosses every plane (on the side the normal points to).</summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 extents = bounds.extents;
            foreach (Plane plane in planes)
            {
                Vector3 n = plane.normal;
                var farthest = new Vector3(
                    bounds.center.x + (n.x >= 0f ? extents.x : -extents.x),
                    bounds.center.y + (n.y >= 0f ? extents.y : -extents.y),
                    bounds.center.z + (n.z >= 0f ? extents.z : -extents.z));
                if (Vector3.Dot(n, farthest) + plane.distance < 0f) return false;
            }
            return true;
        }
    }

    /// <summary>What changed for a sphere of a culling group.</summary>
    public struct CullingGroupEvent
    {
    }

    /// <summary>Tracks bounding spheres against a camera: whether each is in view and in which distance
    /// band from a reference point it lies (band i for distances below the i-th bounding distance, the
    /// count of distances beyond them). Updated every frame after Update while enabled; onStateChanged
    /// is raised for a sphere whose visibility or band changed.</summary>
    public class CullingGroup : IDisposable
    {
        public delegate void StateChanged(CullingGroupEvent sphere);

        private static readonly List<CullingGroup> s_live = new List<CullingGroup>();

        private BoundingSphere[] _spheres = new BoundingSphere[0];
        private int _count;
        private float[] _distances = new float[0];
        private Transform _referencePoint;
        private bool[] _visible = new bool[0];
        private int[] _bands = new int[0];

        public StateChanged onStateChanged;

        public Camera targetCamera { get; set; }

        public bool enabled { get; set; } = true;

        static CullingGroup()
        {
            FrameDriver.AfterUpdate += UpdateAll;
            FrameDriver.Resetting += () => s_live.Clear();
        }

        public CullingGroup()
        {
            s_live.Add(this);
        }

        public void SetBoundingSpheres(BoundingSphere[] array) => _spheres = array ?? new BoundingSphere[0];

        public void SetBoundingSphereCount(int count)
        {
            _count = count;
            Array.Resize(ref _visible, count);
            Array.Resize(ref _bands, count);
        }

        public void SetBoundingDistances(float[] distances) => _distances = distances ?? new float[0];

        public void SetDistanceReferencePoint(Transform point) => _referencePoint = point;

        public bool IsVisible(int index) => _visible[index];

        public int GetDistance(int index) => _bands[index];

        public void Dispose()
        {
            s_live.Remove(this);
            onStateChanged = null;
        }

        private static void UpdateAll()
        {
            foreach (CullingGroup group in s_live.ToArray())
            {
                if (group.enabled) group.Refresh();
            }
        }

        private void Refresh()
        {
            Camera camera = targetCamera;
            Plane[] planes = camera ? camera.FrustumPlanes() : null;
            Vector3? reference = _referencePoint ? _referencePoint.position : (camera ? camera.transform.position : (Vector3?) null);
            int count = Math.Min(_count, _spheres.Length);
            for (int i = 0; i < count; i++)
            {
                BoundingSphere sphere = _spheres[i];
                bool visible = planes != null
                    && GeometryUtility.TestPlanesAABB(planes, new Bounds(sphere.position, Vector3.one * (2f * sphere.radius)));
                int band = 0;
                if (reference.HasValue)
                {
                    float distance = Math.Max(0f, Vector3.Distance(reference.Value, sphere.position) - sphere.radius);
                    while (band < _distances.Length && distance >= _distances[band]) band++;
                }
                if (visible == _visible[i] && band == _bands[i]) continue;
                _visible[i] = visible;
                _bands[i] = band;
                onStateChanged?.Invoke(new CullingGroupEvent());
            }
        }
    }
}
