// Stand-in for Unity's Input System package (UnityEngine.InputSystem.InputActionRebindingExtensions): binding
// overrides saved and loaded as JSON, and the interactive rebinding that takes the next key pressed.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Keeps binding overrides on the action's own bindings and saves and loads them as JSON, and a
    /// started rebind is checked once per frame by the frame driver; unlike Unity, Start does not
    /// refuse an action that is still enabled.
    /// </summary>
    public static class InputActionRebindingExtensions
    {
        /// <summary>Waits, once started, for the next control pressed and makes it the override of the action's binding.</summary>
        public sealed class RebindingOperation : IDisposable
        {
            private readonly int _bindingIndex;
            private readonly List<string> _excludedPaths = new List<string>();
            private InputControl _cancelControl;
            private Action<RebindingOperation> _onComplete;
            private Action<RebindingOperation> _onCancel;

            internal RebindingOperation(InputAction action, int bindingIndex)
            {
                this.action = action;
                _bindingIndex = bindingIndex >= 0 ? bindingIndex : Math.Max(0, action._bindings.FindIndex(binding => !binding.isComposite));
            }

            public InputAction action { get; }

            public RebindingOperation WithControlsExcluding(string path)
            {
                _excludedPaths.Add(path);
                return this;
            }

            public RebindingOperation WithCancelingThrough(InputControl control)
            {
                _cancelControl = control;
                return this;
            }

            public RebindingOperation OnComplete(Action<RebindingOperation> callback)
            {
                _onComplete = callback;
                return this;
            }

            public RebindingOperation OnCancel(Action<RebindingOperation> callback)
            {
                _onCancel = callback;
                return this;
            }

            public RebindingOperation Start()
            {
                if (!InputFrame.rebindings.Contains(this)) InputFrame.rebindings.Add(this);
                return this;
            }

            public void Dispose() => InputFrame.rebindings.Remove(this);

            private bool IsExcluded(InputControl control) => _excludedPaths.Any(path =>
                string.Equals(control.path, path, StringComparison.OrdinalIgnoreCase) ||
                control.path.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase));

            /// <summary>Run by the frame driver after the devices advanced.</summary>
            internal void Check()
            {
                if (_cancelControl is ButtonControl cancel && cancel.wasPressedThisFrame)
                {
                    InputFrame.rebindings.Remove(this);
                    InputFrame.Invoke(_onCancel, this);
                    return;
                }
                // Only button presses can become the new binding here, while Unity's rebinding
                // also accepts axes and other controls that move past a threshold.
                ButtonControl pressed = InputFrame.AllButtons().FirstOrDefault(control => control.wasPressedThisFrame && !IsExcluded(control));
                if (pressed == null) return;
                InputFrame.rebindings.Remove(this);
                if (_bindingIndex < action._bindings.Count)
                {
                    InputBinding binding = action._bindings[_bindingIndex];
                    binding.overridePath = pressed.path;
                    action._bindings[_bindingIndex] = binding;
                }
                InputFrame.Invoke(_onComplete, this);
            }
        }

        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1)
        {
            return new RebindingOperation(action, bindingIndex);
        }

        /// <summary>{"bindings":[{"action":"Map/Action","id":"…","path":"&lt;Keyboard&gt;/k","interactions":"","processors":""}]} for every overridden binding.</summary>
        public static string SaveBindingOverridesAsJson(this IInputActionCollection2 actions)
        {
            var list = new JArray();
            foreach (InputAction action in actions)
            {
                foreach (InputBinding binding in action._bindings.Where(binding => binding.overridePath != null))
                {
                    // Interaction and processor overrides are always written as empty strings and
                    // are never read back, while Unity saves and restores them too.
                    list.Add(new JObject
                    {
                        ["action"] = action.fullName,
                        ["id"] = binding.id.ToString(),
                        ["path"] = binding.overridePath,
                        ["interactions"] = "",
                        ["processors"] = "",
                    });
                }
            }
            return new JObject { ["bindings"] = list }.ToString(Newtonsoft.Json.Formatting.None);
        }

        public static void LoadBindingOverridesFromJson(this IInputActionCollection2 actions, string json, bool removeExisting = true)
        {
            if (removeExisting) actions.RemoveAllBindingOverrides();
            if (string.IsNullOrWhiteSpace(json)) return;
            foreach (JToken entry in JObject.Parse(json)["bindings"] ?? new JArray())
            {
                InputAction action = actions.FindAction((string)entry["action"] ?? "");
                if (action == null || !Guid.TryParse((string)entry["id"], out Guid id)) continue;
                int index = action._bindings.FindIndex(binding => binding.id == id);
                if (index < 0) continue;
                InputBinding found = action._bindings[index];
                found.overridePath = (string)entry["path"];
                action._bindings[index] = found;
            }
        }

        public static void RemoveAllBindingOverrides(this IInputActionCollection2 actions)
        {
            foreach (InputAction action in actions)
            {
                for (int i = 0; i < action._bindings.Count; i++)
                {
                    InputBinding binding = action._bindings[i];
                    binding.overridePath = null;
                    action._bindings[i] = binding;
                }
            }
        }
    }
}
