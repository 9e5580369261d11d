// Stand-in for Unity's Input System package (UnityEngine.InputSystem): actions bound to controls by path,
// their maps and the action asset read from Unity's action-asset JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public struct InputBinding
    {
        public Guid id { get; internal set; }
        public string path { get; internal set; }
        /// <summary>The path set by a rebind or loaded overrides; null when none.</summary>
        public string overridePath { get; internal set; }
        /// <summary>
        /// An empty override falls back to the path here, whereas in Unity effectivePath is
        /// overridePath ?? path, so an empty override there leaves the binding bound to nothing.
        /// </summary>
        public string effectivePath => string.IsNullOrEmpty(overridePath) ? path : overridePath;
        /// <summary>The name of the action the binding belongs to.</summary>
        public string action { get; internal set; }
        public bool isComposite { get; internal set; }
    }

    /// <summary>What a generated input wrapper (and an asset) offers the binding-override calls.</summary>
    public interface IInputActionCollection2 : IEnumerable<InputAction>
    {
        /// <summary>
        /// Unity's interface also has bindings and FindBinding, and, through
        /// IInputActionCollection, Enable, Disable, Contains, devices and bindingMask; this stub
        /// keeps FindAction alone.
        /// </summary>
        InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false);
    }

    /// <summary>A button action: pressed while one of its bound controls is.</summary>
    public class InputAction
    {
        internal readonly List<InputBinding> _bindings = new List<InputBinding>();

        internal InputAction(string name, Guid id)
        {
            this.name = name;
            this.id = id;
        }

        public string name { get; }
        internal Guid id { get; }
        internal InputActionMap actionMap { get; set; }
        public bool enabled { get; private set; }

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            InputFrame.enabledActions.Add(this);
        }

        public void Disable()
        {
            if (!enabled) return;
            enabled = false;
            InputFrame.enabledActions.Remove(this);
        }

        public bool IsPressed() => enabled && Controls().Any(control => control.isPressed);
        public bool WasReleasedThisFrame() => enabled && Controls().Any(control => control.wasReleasedThisFrame);

        /// <summary>The display names of the bound keys, e.g. "W".</summary>
        public string GetBindingDisplayString()
        {
            return string.Join(" | ", _bindings.Where(binding => !binding.isComposite).Select(binding =>
                InputFrame.Resolve(binding.effectivePath)?.displayName ?? binding.effectivePath));
        }

        internal string fullName => actionMap == null ? name : actionMap.name + "/" + name;

        internal IEnumerable<ButtonControl> Controls()
        {
            return _bindings.Where(binding => !binding.isComposite)
                .Select(binding => InputFrame.Resolve(binding.effectivePath))
                .Where(control => control != null);
        }
    }

    public class InputActionMap
    {
        internal readonly List<InputAction> _actions = new List<InputAction>();

        internal InputActionMap(string name)
        {
            this.name = name;
        }

        public string name { get; }

        public void Enable() => _actions.ForEach(action => action.Enable());

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction found = _actions.FirstOrDefault(action =>
                string.Equals(action.name, actionNameOrId, StringComparison.OrdinalIgnoreCase) ||
                (Guid.TryParse(actionNameOrId, out Guid id) && action.id == id));
            if (found == null && throwIfNotFound)
                throw new ArgumentException($"Cannot find action '{actionNameOrId}' in map '{name}'");
            return found;
        }
    }

    public class InputActionAsset : ScriptableObject, IInputActionCollection2
    {
        private readonly List<InputActionMap> _maps = new List<InputActionMap>();

        /// <summary>Reads Unity's action-asset JSON: {name, maps:[{name, id, actions:[…], bindings:[…]}]}.</summary>
        public static InputActionAsset FromJson(string json)
        {
            JObject root = JObject.Parse(json);
            var asset = new InputActionAsset { name = (string)root["name"] ?? "" };
            foreach (JToken mapJson in root["maps"] ?? new JArray())
            {
                var map = new InputActionMap((string)mapJson["name"]);
                asset._maps.Add(map);
                foreach (JToken actionJson in mapJson["actions"] ?? new JArray())
                {
                    // The action's type and expected control type in the JSON are not read, so
                    // every action here works as a button, whereas Unity also has value and
                    // pass-through actions.
                    map._actions.Add(new InputAction((string)actionJson["name"], ReadGuid(actionJson["id"])) { actionMap = map });
                }
                foreach (JToken bindingJson in mapJson["bindings"] ?? new JArray())
                {
                    var binding = new InputBinding
                    {
                        id = ReadGuid(bindingJson["id"]),
                        path = (string)bindingJson["path"] ?? "",
                        action = (string)bindingJson["action"] ?? "",
                        isComposite = (bool?)bindingJson["isComposite"] ?? false,
                    };
                    map.FindAction(binding.action)?._bindings.Add(binding);
                }
            }
            return asset;
        }

        private static Guid ReadGuid(JToken token) => Guid.TryParse((string)token, out Guid id) ? id : Guid.NewGuid();

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            // Only map names match here; Unity's FindActionMap also accepts a map id.
            InputActionMap found = _maps.FirstOrDefault(map => string.Equals(map.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (found == null && throwIfNotFound)
                throw new ArgumentException($"Cannot find action map '{nameOrId}' in '{name}'");
            return found;
        }

        /// <summary>Finds "Action", "Map/Action" or an action id.</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            int slash = actionNameOrId.IndexOf('/');
            InputAction found = slash >= 0
                ? FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1))
                : _maps.Select(map => map.FindAction(actionNameOrId)).FirstOrDefault(action => action != null);
            if (found == null && throwIfNotFound)
                throw new ArgumentException($"Cannot find action '{actionNameOrId}' in '{name}'");
            return found;
        }

        public void Enable() => _maps.ForEach(map => map.Enable());

        public IEnumerator<InputAction> GetEnumerator() => _maps.SelectMany(map => map._actions).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
