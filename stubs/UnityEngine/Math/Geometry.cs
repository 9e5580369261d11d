// Stand-in for UnityEngine's geometry value types: Rect, Bounds, Ray, RaycastHit, Plane, BoundingSphere
// (plain data; physics queries that fill RaycastHit belong to the physics stand-in).
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>A 2D rectangle from its corner (x, y) and its size.</summary>
    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        [JsonIgnore] public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);
    }

    /// <summary>An axis-aligned box from its centre and size.</summary>
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }

        [JsonIgnore] public Vector3 extents => size * 0.5f;
    }

    /// <summary>A half-line from origin along a unit direction.</summary>
    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }

        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    /// <summary>What a physics query hit; empty (no collider) when nothing was hit.</summary>
    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;

        public Transform transform => collider != null ? collider.transform : null;
    }

    /// <summary>A plane: the points p with Dot(normal, p) + distance == 0.</summary>
    public struct Plane
    {
        public Vector3 normal;
        public float distance;

        public Plane(Vector3 inNormal, float d) { normal = inNormal.normalized; distance = d; }
    }

    public struct BoundingSphere
    {
        public Vector3 position;
        public float radius;

        public BoundingSphere(Vector3 pos, float rad) { position = pos; radius = rad; }
    }
}
