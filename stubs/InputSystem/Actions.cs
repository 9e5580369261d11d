// Stand-in for Unity's Input System package (UnityEngine.InputSystem): actions bound to controls by path,
// their maps and the action asset read from Unity's action-asset JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public struct InputBinding
    {
        public string name { get; internal set; }
        public Guid id { get; internal set; }
        public string path { get; internal set; }
        /// <summary>The path set by a rebind or loaded overrides; null when none.</summary>
        public string overridePath { get; internal set; }
        public string effectivePath => string.IsNullOrEmpty(overridePath) ? path : overridePath;
        public string interactions { get; internal set; }
        public string processors { get; internal set; }
        public string groups { get; internal set; }
        /// <summary>The name of the action the binding belongs to.</summary>
        public string action { get; internal set; }
        public bool isComposite { get; internal set; }
        public bool isPartOfComposite { get; internal set; }
    }

    public struct InputControlScheme
    {
        public string name { get; internal set; }
    }

    /// <summary>What a generated input wrapper (and an asset) offers the binding-override calls.</summary>
    public interface IInputActionCollection2 : IEnumerable<InputAction>
    {
        InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false);
    }

    /// <summary>A button action: pressed while one of its bound controls is.</summary>
    public class InputAction
    {
        public struct CallbackContext
        {
            internal CallbackContext(InputAction action, InputControl control)
            {
                this.action = action;
                this.control = control;
            }

            public InputAction action { get; }
            public InputControl control { get; }
        }

        internal readonly List<InputBinding> _bindings = new List<InputBinding>();

        internal InputAction(string name, Guid id)
        {
            this.name = name;
            this.id = id;
        }

        public string name { get; }
        internal Guid id { get; }
        internal InputActionMap actionMap { get; set; }
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(_bindings.ToArray());
        public bool enabled { get; private set; }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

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

        internal void RaiseCallbacks()
        {
            foreach (ButtonControl control in Controls().ToArray())
            {
                if (control.wasPressedThisFrame && enabled)
                {
                    InputFrame.Invoke(started, new CallbackContext(this, control));
                    InputFrame.Invoke(performed, new CallbackContext(this, control));
                }
                if (control.wasReleasedThisFrame && enabled)
                {
                    InputFrame.Invoke(canceled, new CallbackContext(this, control));
                }
            }
        }
    }

    public class InputActionMap
    {
        internal readonly List<InputAction> _actions = new List<InputAction>();

        internal InputActionMap(string name, InputActionAsset asset)
        {
            this.name = name;
            this.asset = asset;
        }

        public string name { get; }
        public InputActionAsset asset { get; }
        public ReadOnlyArray<InputAction> actions => new ReadOnlyArray<InputAction>(_actions.ToArray());
        public bool enabled => _actions.Any(action => action.enabled);

        public void Enable() => _actions.ForEach(action => action.Enable());
        public void Disable() => _actions.ForEach(action => action.Disable());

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
        private InputControlScheme[] _controlSchemes = Array.Empty<InputControlScheme>();

        public ReadOnlyArray<InputControlScheme> controlSchemes => new ReadOnlyArray<InputControlScheme>(_controlSchemes);
        public ReadOnlyArray<InputDevice>? devices { get; set; }
        public InputBinding? bindingMask { get; set; }
        public IEnumerable<InputBinding> bindings => this.SelectMany(action => action._bindings);
        public bool enabled => _maps.Any(map => map.enabled);

        /// <summary>Reads Unity's action-asset JSON: {name, maps:[{name, id, actions:[…], bindings:[…]}], controlSchemes:[…]}.</summary>
        public static InputActionAsset FromJson(string json)
        {
            JObject root = JObject.Parse(json);
            var asset = new InputActionAsset { name = (string)root["name"] ?? "" };
            foreach (JToken mapJson in root["maps"] ?? new JArray())
            {
                var map = new InputActionMap((string)mapJson["name"], asset);
                asset._maps.Add(map);
                foreach (JToken actionJson in mapJson["actions"] ?? new JArray())
                {
                    map._actions.Add(new InputAction((string)actionJson["name"], ReadGuid(actionJson["id"])) { actionMap = map });
                }
                foreach (JToken bindingJson in mapJson["bindings"] ?? new JArray())
                {
                    var binding = new InputBinding
                    {
                        name = (string)bindingJson["name"] ?? "",
                        id = ReadGuid(bindingJson["id"]),
                        path = (string)bindingJson["path"] ?? "",
                        interactions = (string)bindingJson["interactions"] ?? "",
                        processors = (string)bindingJson["processors"] ?? "",
                        groups = (string)bindingJson["groups"] ?? "",
                        action = (string)bindingJson["action"] ?? "",
                        isComposite = (bool?)bindingJson["isComposite"] ?? false,
                        isPartOfComposite = (bool?)bindingJson["isPartOfComposite"] ?? false,
                    };
                    map.FindAction(binding.action)?._bindings.Add(binding);
                }
            }
            asset._controlSchemes = (root["controlSchemes"] ?? new JArray())
                .Select(scheme => new InputControlScheme { name = (string)scheme["name"] }).ToArray();
            return asset;
        }

        private static Guid ReadGuid(JToken token) => Guid.TryParse((string)token, out Guid id) ? id : Guid.NewGuid();

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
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

        /// <summary>The index of the first binding with the mask's id (or else its path) in its action, or -1.</summary>
        public int FindBinding(InputBinding mask, out InputAction action)
        {
            foreach (InputAction candidate in this)
            {
                int index = candidate._bindings.FindIndex(binding =>
                    mask.id != Guid.Empty ? binding.id == mask.id : string.Equals(binding.effectivePath, mask.path, StringComparison.OrdinalIgnoreCase));
                if (index >= 0)
                {
                    action = candidate;
                    return index;
                }
            }
            action = null;
            return -1;
        }

        public bool Contains(InputAction action) => action?.actionMap?.asset == this;

        public void Enable() => _maps.ForEach(map => map.Enable());
        public void Disable() => _maps.ForEach(map => map.Disable());

        public IEnumerator<InputAction> GetEnumerator() => _maps.SelectMany(map => map._actions).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
