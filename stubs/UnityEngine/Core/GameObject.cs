// Stand-in for UnityEngine.GameObject (Unity's engine core): components, activation with the
// lifecycle calls Unity makes, and the hierarchy clone behind Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_allGameObjects = new List<GameObject>();

        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal string _sceneName;
        private Transform _transform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            _sceneName = SceneManager.GetActiveScene().name;
            s_allGameObjects.Add(this);
            bool isRect = components.Contains(typeof(RectTransform));
            AttachTransform(isRect ? new RectTransform() : new Transform());
            foreach (Type type in components)
            {
                if (type != typeof(Transform) && type != typeof(RectTransform)) AddComponent(type);
            }
        }

        private GameObject(string name, bool registered)
        {
            this.name = name;
            s_allGameObjects.Add(this);
        }

        public Transform transform => _transform;

        public GameObject gameObject => this;

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => !_isDestroyed && _activeSelf && (_transform.parent == null ? !_isAsset : _transform.parent.gameObject.activeInHierarchy);

        /// <summary>A prefab asset: never active, updated or found, and kept across scene loads; Instantiate clones it.</summary>
        internal bool _isAsset;

        internal bool IsAsset => _transform.root.gameObject._isAsset;

        /// <summary>
        /// Any string is accepted and kept here; Unity throws for a tag that is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>
        /// Any int is accepted here; Unity rejects a layer outside 0 to 31 with an error.
        /// </summary>
        public int layer { get; set; }

        public bool CompareTag(string otherTag) => tag == otherTag;

        private void AttachTransform(Transform newTransform)
        {
            newTransform._gameObject = this;
            if (_transform != null)
            {
                newTransform.TakePlaceOf(_transform);
                _components.Remove(_transform);
                _transform._isDestroyed = true;
            }
            _transform = newTransform;
            _components.Insert(0, newTransform);
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool wasActive = activeInHierarchy;
            if (!value && wasActive) Lifecycle.Deactivate(this);
            _activeSelf = value;
            if (value && activeInHierarchy) Lifecycle.Activate(this);
        }

        public T AddComponent<T>() where T : Component => (T) AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform)) return _transform;
            if (componentType == typeof(RectTransform))
            {
                if (!(_transform is RectTransform)) AttachTransform(new RectTransform());
                return _transform;
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes<RequireComponent>(true))
            {
                foreach (Type required in require.Types)
                {
                    if (required != null && GetComponent(required) == null) AddComponent(required);
                }
            }
            var component = (Component) Activator.CreateInstance(componentType, true);
            component._gameObject = this;
            _components.Add(component);
            if (activeInHierarchy) Lifecycle.Awaken(component);
            return component;
        }

        public Component GetComponent(Type type) => _components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c._isDestroyed);

        public T GetComponent<T>()
        {
            foreach (Component component in _components)
            {
                if (component is T found && !component._isDestroyed) return found;
            }
            return default;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => _components.Where(c => !c._isDestroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        // The object itself is always searched; includeInactive only decides about inactive children.
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponent<T>() ?? GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var results = new List<T>();
            CollectInChildren(includeInactive, results);
            return results.ToArray();
        }

        private void CollectInChildren<T>(bool includeInactive, List<T> results)
        {
            if (!includeInactive && !activeInHierarchy) return;
            results.AddRange(GetComponents<T>());
            foreach (Transform child in _transform._children.ToArray())
            {
                child.gameObject.CollectInChildren(includeInactive, results);
            }
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform current = _transform; current != null; current = current.parent)
            {
                if (!includeInactive && !current.gameObject.activeInHierarchy) continue;
                T found = current.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        internal override void DestroyNow()
        {
            if (_isDestroyed) return;
            if (activeInHierarchy) Lifecycle.Deactivate(this);
            foreach (Transform child in _transform._children.ToArray()) child.gameObject.DestroyNow();
            foreach (Component component in _components.ToArray()) Lifecycle.DestroyComponent(component, false);
            _transform.SetParent(null, false);
            _isDestroyed = true;
            s_allGameObjects.Remove(this);
        }

        internal void RemoveComponent(Component component)
        {
            _components.Remove(component);
        }

        /// <summary>Clones this object and its children, inactive, and records old → new in the map.</summary>
        internal GameObject CloneHierarchy(Dictionary<object, object> map)
        {
            GameObject root = CloneObjectsOnly(map, null);
            foreach (var pair in map.ToArray())
            {
                if (pair.Key is Component source && !(source is Transform))
                {
                    FieldCopier.CopySerializedFields(source, (Component) pair.Value, map);
                }
            }
            return root;
        }

        private GameObject CloneObjectsOnly(Dictionary<object, object> map, Transform parent)
        {
            var clone = new GameObject(name, true)
            {
                _activeSelf = _activeSelf,
                _sceneName = SceneManager.GetActiveScene().name,
                tag = tag,
                layer = layer,
                _suspended = true
            };
            map[this] = clone;
            foreach (Component component in _components.Where(c => !c._isDestroyed))
            {
                if (component is Transform sourceTransform)
                {
                    var newTransform = (Transform) Activator.CreateInstance(sourceTransform.GetType(), true);
                    clone.AttachTransform(newTransform);
                    newTransform.CopyFrom(sourceTransform);
                    map[sourceTransform] = newTransform;
                    continue;
                }
                var componentClone = (Component) Activator.CreateInstance(component.GetType(), true);
                componentClone._gameObject = clone;
                if (component is Behaviour behaviour) ((Behaviour) componentClone)._enabled = behaviour._enabled;
                clone._components.Add(componentClone);
                map[component] = componentClone;
            }
            if (parent != null) clone._transform.SetParent(parent, false);
            foreach (Transform child in _transform._children.ToArray())
            {
                child.gameObject.CloneObjectsOnly(map, clone._transform);
            }
            return clone;
        }

        /// <summary>True while a clone is being built: no lifecycle call reaches it yet.</summary>
        internal bool _suspended;

        internal void ActivateHierarchyAfterClone()
        {
            var all = new List<GameObject>();
            CollectSelfAndChildren(all);
            foreach (GameObject gameObject in all) gameObject._suspended = false;
            if (activeInHierarchy) Lifecycle.Activate(this);
        }

        internal void CollectSelfAndChildren(List<GameObject> list)
        {
            list.Add(this);
            foreach (Transform child in _transform._children) child.gameObject.CollectSelfAndChildren(list);
        }
    }

    /// <summary>Copies the fields Unity serialises from one component to its clone, remapping references
    /// that point inside the cloned hierarchy.</summary>
    internal static class FieldCopier
    {
        internal static void CopySerializedFields(object source, object target, Dictionary<object, object> map)
        {
            for (Type type = source.GetType(); type != null && type != typeof(Component) && type != typeof(Object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(field)) continue;
                    field.SetValue(target, CloneValue(field.GetValue(source), map));
                }
            }
        }

        private static bool IsSerialized(FieldInfo field)
        {
            if (field.IsInitOnly || field.IsLiteral || field.IsNotSerialized) return false;
            // Every auto-property backing field is skipped, even one marked with field:
            // SerializeField, which Unity does serialise and so copies to a clone.
            if (field.Name.Contains("k__BackingField")) return false;
            return field.IsPublic || field.IsDefined(typeof(SerializeField), true)
                || field.GetCustomAttributes(true).Any(a => a.GetType().Name == "OdinSerializeAttribute");
        }

        private static object CloneValue(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            if (value is Object unityObject)
            {
                return map.TryGetValue(unityObject, out object mapped) ? mapped : value;
            }
            Type type = value.GetType();
            // A struct is returned whole whatever its attributes; Unity copies a custom struct
            // only when it is marked Serializable, and otherwise the clone keeps its default.
            if (type.IsPrimitive || type.IsEnum || value is string || type.IsValueType) return value;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CloneValue(array.GetValue(i), map), i);
                return copy;
            }
            // Dictionaries are copied entry by entry here; Unity's serialiser skips dictionary
            // fields, so in Unity a clone keeps what its own initialisers set.
            if (value is IDictionary dictionary && type.IsGenericType)
            {
                var copy = (IDictionary) Activator.CreateInstance(type);
                foreach (DictionaryEntry entry in dictionary) copy[CloneValue(entry.Key, map)] = CloneValue(entry.Value, map);
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                var copy = (IList) Activator.CreateInstance(type);
                foreach (object item in list) copy.Add(CloneValue(item, map));
                return copy;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                // Fields that share one instance share one copy through the map here; Unity
                // serialises such classes by value, so each field of its clone gets its own copy.
                if (map.TryGetValue(value, out object already)) return already;
                object copy = Activator.CreateInstance(type, true);
                map[value] = copy;
                CopySerializedFields(value, copy, map);
                return copy;
            }
            // An object of a type not marked Serializable is shared with the source here; Unity
            // does not serialise such a field, so its clone keeps the value its own initialisers
            // set.
            return value;
        }
    }
}
