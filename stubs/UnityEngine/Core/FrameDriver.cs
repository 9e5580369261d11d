// Stand-in for Unity's player loop: the frame driver that the host and the tests call. One Step is one
// frame: Time advances, then input, FixedUpdate, Start, Update, coroutines, tweens, LateUpdate, the end of
// the frame, and the objects destroyed during the frame go. Lifecycle messages are called by name, as
// Unity does, and an exception thrown in one is logged through Debug.LogException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class FrameDriver
    {
        private static readonly List<Object> s_pendingDestroys = new List<Object>();
        private static float s_fixedTimeAccumulator;

        /// <summary>Raised at the start of each frame once Time has advanced (the input stand-in uses it).</summary>
        public static event Action BeforeUpdate;

        /// <summary>Raised after Update and the coroutines, before LateUpdate (the tween stand-in uses it).</summary>
        public static event Action AfterUpdate;

        /// <summary>Raised by Reset: stand-ins clear their static state.</summary>
        public static event Action Resetting;

        /// <summary>Runs one frame of the given real duration in seconds.</summary>
        public static void Step(float deltaTime)
        {
            Time.Advance(deltaTime);
            SceneManagement.SceneManager.ProcessPendingLoads();
            BeforeUpdate?.Invoke();

            s_fixedTimeAccumulator += Time.deltaTime;
            int fixedSteps = 0;
            while (s_fixedTimeAccumulator >= Time.fixedDeltaTime && fixedSteps < 10)
            {
                s_fixedTimeAccumulator -= Time.fixedDeltaTime;
                fixedSteps++;
                ForEachActive(b => Lifecycle.Call(b, "FixedUpdate"));
            }
            if (fixedSteps == 10) s_fixedTimeAccumulator = 0f;

            ForEachActive(b =>
            {
                Lifecycle.StartIfNeeded(b);
                if (b.isActiveAndEnabled) Lifecycle.Call(b, "Update");
            });
            CoroutineRunner.ResumeAll(false);
            AfterUpdate?.Invoke();
            // As in Unity, a behaviour gets its Start before its first LateUpdate (one activated by a coroutine this frame).
            ForEachActive(b =>
            {
                Lifecycle.StartIfNeeded(b);
                if (b.isActiveAndEnabled) Lifecycle.Call(b, "LateUpdate");
            });
            CoroutineRunner.ResumeAll(true);
            ProcessDestroys();
        }

        /// <summary>Runs frames of the given duration until the time has passed (unscaled).</summary>
        public static void Run(float seconds, float deltaTime = 1f / 30f)
        {
            for (float elapsed = 0f; elapsed < seconds; elapsed += deltaTime) Step(deltaTime);
        }

        /// <summary>Ends the current "process": every object goes without callbacks and static state is cleared.</summary>
        public static void Reset()
        {
            foreach (GameObject gameObject in GameObject.s_allGameObjects.ToArray())
            {
                gameObject._isDestroyed = true;
                foreach (Component component in gameObject._components) component._isDestroyed = true;
            }
            GameObject.s_allGameObjects.Clear();
            s_pendingDestroys.Clear();
            s_fixedTimeAccumulator = 0f;
            CoroutineRunner.Clear();
            Time.Reset();
            Application.Reset();
            PlayerPrefs.Reset();
            SceneManagement.SceneManager.Reset();
            Resetting?.Invoke();
        }

        private static void ForEachActive(Action<MonoBehaviour> action)
        {
            foreach (GameObject gameObject in GameObject.s_allGameObjects.ToArray())
            {
                if (gameObject._isDestroyed || gameObject._suspended || !gameObject.activeInHierarchy) continue;
                foreach (Component component in gameObject._components.ToArray())
                {
                    if (component is MonoBehaviour behaviour && !behaviour._isDestroyed && behaviour.isActiveAndEnabled) action(behaviour);
                }
            }
        }

        internal static void ScheduleDestroy(Object target)
        {
            s_pendingDestroys.Add(target);
        }

        private static void ProcessDestroys()
        {
            foreach (Object target in s_pendingDestroys.ToArray())
            {
                s_pendingDestroys.Remove(target);
                if (target) target.DestroyNow();
            }
        }
    }

    /// <summary>Calls the lifecycle messages of components the way Unity orders them.</summary>
    internal static class Lifecycle
    {
        private static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

        private static MethodInfo Find(Type type, string name)
        {
            if (s_methods.TryGetValue((type, name), out MethodInfo cached)) return cached;
            MethodInfo found = null;
            for (Type current = type; current != null && current != typeof(MonoBehaviour) && found == null; current = current.BaseType)
            {
                found = current.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            }
            s_methods[(type, name)] = found;
            return found;
        }

        internal static void Call(Component component, string message)
        {
            if (!(component is MonoBehaviour behaviour)) return;
            MethodInfo method = Find(component.GetType(), message);
            if (method == null) return;
            try
            {
                object result = method.Invoke(component, null);
                if (result is IEnumerator routine && behaviour._gameObject.activeInHierarchy) behaviour.StartCoroutine(routine);
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogException(exception.InnerException ?? exception, component);
            }
        }

        internal static void Awaken(Component component)
        {
            if (!component._awoken)
            {
                component._awoken = true;
                Call(component, "Awake");
            }
            if (component is Behaviour behaviour && behaviour._enabled && !component._isDestroyed && component._gameObject.activeInHierarchy)
            {
                Call(component, "OnEnable");
            }
        }

        internal static void StartIfNeeded(MonoBehaviour behaviour)
        {
            if (behaviour._started || !behaviour._awoken) return;
            behaviour._started = true;
            Call(behaviour, "Start");
        }

        /// <summary>The object became active in the hierarchy: Awake and OnEnable for each component below it.</summary>
        internal static void Activate(GameObject root) => ForEachActiveComponentBelow(root, Awaken);

        /// <summary>The object is leaving the active hierarchy: OnDisable for its enabled behaviours, coroutines stop.</summary>
        internal static void Deactivate(GameObject root)
        {
            ForEachActiveComponentBelow(root, component =>
            {
                if (component is MonoBehaviour behaviour) behaviour.StopAllCoroutines();
                if (component is Behaviour b && b._enabled && component._awoken) Call(component, "OnDisable");
            });
        }

        /// <summary>Each live component of the root and its children while its object stays active in the hierarchy.</summary>
        private static void ForEachActiveComponentBelow(GameObject root, Action<Component> action)
        {
            var all = new List<GameObject>();
            root.CollectSelfAndChildren(all);
            foreach (GameObject gameObject in all)
            {
                foreach (Component component in gameObject._components.ToArray())
                {
                    if (!gameObject._isDestroyed && !component._isDestroyed && gameObject.activeInHierarchy) action(component);
                }
            }
        }

        internal static void DestroyComponent(Component component, bool disable)
        {
            if (component._isDestroyed) return;
            if (disable && component is Behaviour b && b._enabled && component._awoken && component._gameObject.activeInHierarchy)
            {
                Call(component, "OnDisable");
            }
            if (component is MonoBehaviour behaviour) behaviour.StopAllCoroutines();
            if (component._awoken) Call(component, "OnDestroy");
            component._isDestroyed = true;
            component._gameObject.RemoveComponent(component);
        }
    }
}
