// Stand-in for UnityEngine.Object (Unity's engine core): the base of every engine object, with
// Unity's "destroyed equals null" rule, Destroy at the end of the frame, Instantiate and the Find calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private static int s_nextInstanceId = 1;
        private readonly int _instanceId = s_nextInstanceId++;
        private string _name = "";
        internal bool _isDestroyed;

        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        public override string ToString() => $"{name} ({GetType().FullName})";

        public override bool Equals(object other) => ReferenceEquals(this, other) || (other == null && _isDestroyed);

        public override int GetHashCode() => _instanceId;

        public static implicit operator bool(Object obj) => !IsNull(obj);

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        private static bool IsNull(Object obj) => ReferenceEquals(obj, null) || obj._isDestroyed;

        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            FrameDriver.ScheduleDestroy(obj);
        }

        /// <summary>Destroys this object at once, running OnDisable/OnDestroy where Unity would.</summary>
        internal virtual void DestroyNow()
        {
            _isDestroyed = true;
        }

        /// <summary>
        /// Unity logs a warning and changes nothing when the target is not on a root GameObject,
        /// whereas this stub keeps the target's whole root alive instead.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject gameObject = target as GameObject ?? (target as Component)?.gameObject;
            if (gameObject == null) return;
            gameObject.transform.root.gameObject._sceneName = SceneManagement.SceneManager.DontDestroyOnLoadSceneName;
        }

        public static T Instantiate<T>(T original) where T : Object => (T) CloneObject(original, null, false, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T) CloneObject(original, parent, worldPositionStays, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T) CloneObject(original, null, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T) CloneObject(original, parent, true, position, rotation);
        }

        public static Object Instantiate(Object original) => CloneObject(original, null, false, null, null);

        private static Object CloneObject(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceObject = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceObject == null)
            {
                // For objects that are neither a GameObject nor a Component, this stub makes a
                // shallow MemberwiseClone: the copy shares referenced objects and keeps the same
                // _instanceId and hash code. Unity instead gives the copy a new instance ID and
                // copies its serialized fields.
                Object copy = (Object) original.MemberwiseClone();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = sourceObject.CloneHierarchy(map);
            clone.name = sourceObject.name + "(Clone)";
            if (position.HasValue)
            {
                clone.transform.SetParent(parent, false);
                clone.transform.position = position.Value;
                clone.transform.rotation = rotation.Value;
            }
            else if (parent != null)
            {
                clone.transform.SetParent(parent, worldPositionStays);
            }
            clone.ActivateHierarchyAfterClone();
            return original is GameObject ? clone : (Object) map[original];
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
        {
            return FindObjectsOfType<T>(includeInactive).FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var result = new List<T>();
            foreach (GameObject gameObject in GameObject.s_allGameObjects.ToArray())
            {
                if (gameObject._isDestroyed || gameObject.IsAsset || (!includeInactive && !gameObject.activeInHierarchy)) continue;
                if (gameObject is T asObject) result.Add(asObject);
                foreach (Component component in gameObject._components)
                {
                    if (component is T found && !component._isDestroyed) result.Add(found);
                }
            }
            return result.ToArray();
        }
    }

    /// <summary>Stand-in for UnityEngine.ScriptableObject: a data asset object.</summary>
    public class ScriptableObject : Object
    {
    }
}
