// Stand-in for the Unity assets the scripts' serialized fields point at (prefabs, child objects, clips,
// sprites), which are not shipped: a component's empty serialized fields get plain objects carrying the
// real component types, blank assets, and empty lists.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using Object = UnityEngine.Object;

namespace Ixmezo.Host
{
    public static partial class Placeholders
    {
        private static readonly Dictionary<Type, Component> s_prefabs = new Dictionary<Type, Component>();

        static Placeholders()
        {
            FrameDriver.Resetting += s_prefabs.Clear;
        }

        /// <summary>A prefab asset holding a T, its serialized fields filled (one per type, shared).</summary>
        public static T Prefab<T>() where T : Component => (T) Prefab(typeof(T));

        public static Component Prefab(Type type)
        {
            if (s_prefabs.TryGetValue(type, out Component prefab)) return prefab;
            GameObject root = PrefabAsset.Create(type.Name);
            prefab = root.AddComponent(type);
            s_prefabs[type] = prefab;
            Fill(prefab, 0);
            return prefab;
        }

        /// <summary>Adds a T on a new child of the parent and fills its serialized fields.</summary>
        public static T Child<T>(Transform parent, string name = null) where T : Component => (T) Child(typeof(T), parent, name ?? typeof(T).Name, 0);

        private static Component Child(Type type, Transform parent, string name, int depth)
        {
            GameObject gameObject = NewChild(name, parent);
            Component component = gameObject.AddComponent(type);
            Fill(component, depth);
            return component;
        }

        /// <summary>A new child object; below a UI element (a RectTransform) it is a UI element too.</summary>
        private static GameObject NewChild(string name, Transform parent)
        {
            GameObject child = parent is RectTransform ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            child.transform.SetParent(parent, false);
            return child;
        }

        /// <summary>Gives each empty serialized field of the component a placeholder.</summary>
        public static void Fill(object target, int depth)
        {
            Transform owner = (target as Component)?.transform;
            for (Type type = target.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsNotSerialized || (!field.IsPublic && !field.IsDefined(typeof(SerializeField)))) continue;
                    object value = field.GetValue(target);
                    if (value is Object unityObject ? unityObject : value != null) continue;
                    object placeholder = Create(field.FieldType, field.Name, owner, depth);
                    if (placeholder != null) field.SetValue(target, placeholder);
                    if (placeholder is LocalizeStringEvent label && s_labelVariables.TryGetValue(field.Name, out var variables))
                    {
                        foreach (var (name, variableType) in variables) label.StringReference.Add(name, (IVariable) Activator.CreateInstance(variableType));
                    }
                }
            }
        }

        private static object Create(Type type, string name, Transform owner, int depth)
        {
            if (type == typeof(GameObject))
            {
                if (owner == null) return null;
                return NewChild(name, owner);
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (type.IsAbstract || depth > 6) return null;
                // A prefab is a shared asset; a prototype is the layout's own template child, as in the scenes.
                if (name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0 || owner == null) return Prefab(type);
                if (type == typeof(Transform) || type == typeof(RectTransform))
                {
                    GameObject child = NewChild(name, owner);
                    return type == typeof(RectTransform) ? child.AddComponent<RectTransform>() : child.transform;
                }
                return Child(type, owner, name, depth + 1);
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null) return null;
                var asset = (Object) Activator.CreateInstance(type);
                asset.name = name;
                return asset;
            }
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var dictionary = (IDictionary) Activator.CreateInstance(type);
                Type[] arguments = type.GetGenericArguments();
                if (arguments[0].IsEnum)
                {
                    foreach (object key in Enum.GetValues(arguments[0]))
                    {
                        object entry = Create(arguments[1], $"{name}_{key}", owner, depth);
                        if (entry != null) dictionary[key] = entry;
                    }
                }
                return dictionary;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (type.IsClass && type != typeof(string) && type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                object instance = Activator.CreateInstance(type);
                Fill(instance, depth + 1);
                return instance;
            }
            return null;
        }
    }
}
