// Stand-in for Unity's physics module (UnityEngine.Collider and its kinds, Rigidbody, Physics, LayerMask,
// SpherecastCommand): no physics engine is rebuilt, so queries find nothing and Simulate does nothing;
// components keep the values set on them.
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Jobs;

namespace UnityEngine
{
    /// <summary>A collider's shape is the unit box of its transform (centred on it, scaled by it),
    /// the box the game itself measures building colliders by.</summary>
    public class Collider : Component
    {
        [SerializeField] private bool _enabled = true;
        [SerializeField] private bool _isTrigger;

        public bool enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public bool isTrigger
        {
            get => _isTrigger;
            set => _isTrigger = value;
        }

        /// <summary>The point of the shape nearest to the given point (the point itself when inside).</summary>
        public Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector3 half = transform.lossyScale * 0.5f;
            var clamped = new Vector3(
                Clamp(local.x, Math.Abs(half.x)), Clamp(local.y, Math.Abs(half.y)), Clamp(local.z, Math.Abs(half.z)));
            return transform.position + transform.rotation * clamped;
        }

        private static float Clamp(float value, float limit) => Math.Max(-limit, Math.Min(limit, value));
    }

    public class BoxCollider : Collider
    {
    }

    public class CapsuleCollider : Collider
    {
    }

    public class Rigidbody : Component
    {
        [SerializeField] private bool _isKinematic;
        [SerializeField] private bool _useGravity = true;

        public bool isKinematic
        {
            get => _isKinematic;
            set => _isKinematic = value;
        }

        public bool useGravity
        {
            get => _useGravity;
            set => _useGravity = value;
        }
    }

    /// <summary>Scene queries. There is no physics world: nothing is ever hit or overlapped.</summary>
    public static class Physics
    {
        private static bool s_autoSimulation = true;

        static Physics()
        {
            FrameDriver.Resetting += () => s_autoSimulation = true;
        }

        public static bool autoSimulation
        {
            get => s_autoSimulation;
            set => s_autoSimulation = value;
        }

        public static void Simulate(float step)
        {
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray.origin, ray.direction, out hitInfo);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(ray.origin, ray.direction, out hitInfo);

        public static Collider[] OverlapSphere(Vector3 position, float radius) => new Collider[0];

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) => new Collider[0];

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation) => new Collider[0];

        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation, float maxDistance, int layerMask) => false;
    }

    /// <summary>One sphere cast of a batch; run with ScheduleBatch.</summary>
    public struct SpherecastCommand
    {
        public SpherecastCommand(Vector3 origin, float radius, Vector3 direction, float distance, int layerMask)
        {
        }

        /// <summary>Runs the casts at once: with no physics world, every result is an empty hit.</summary>
        public static JobHandle ScheduleBatch(NativeArray<SpherecastCommand> commands, NativeArray<RaycastHit> results, int minCommandsPerJob)
        {
            for (int i = 0; i < results.Length && i < commands.Length; i++) results[i] = new RaycastHit();
            return new JobHandle();
        }
    }

    /// <summary>Layer names and indices. The project's layer table is not shipped: Unity's built-in layers
    /// keep their indices and every other name gets the next free user layer (from 8) the first time it
    /// is asked for, then keeps it.</summary>
    public struct LayerMask
    {
        private static readonly Dictionary<string, int> s_layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 },
        };
        private static int s_nextUserLayer = 8;

        public static int NameToLayer(string layerName)
        {
            lock (s_layers)
            {
                if (string.IsNullOrEmpty(layerName)) return -1;
                if (s_layers.TryGetValue(layerName, out int layer)) return layer;
                if (s_nextUserLayer > 31) return -1;
                s_layers[layerName] = s_nextUserLayer;
                return s_nextUserLayer++;
            }
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
