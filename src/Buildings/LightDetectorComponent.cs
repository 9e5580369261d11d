/*
 * Switches a building's child lights off when the building is shut down or a raycast from above it
 * hits a collider carrying a Light, and switches them back on otherwise. A detector can control
 * others: RegisterLight disables the other detector's own Update, copies the controller's current
 * state to it, and from then on switches it together with the controller whenever the state
 * changes. UnregisterController detaches a detector from its controller and leaves its lights off.
 * Lights are collected on first use, including inactive children, and UpdateLights collects them
 * again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Ixmezo.Buildings {
    public class LightDetectorComponent : MonoBehaviour {
        private bool _areLightTurnedOn = true;
        private Light[] _lights;

        private readonly List<LightDetectorComponent> _controlledLights = new List<LightDetectorComponent>();
        private BuildingComponent _buildingComponent;

        private LightDetectorComponent _lightController;

        private void Awake() {
            _buildingComponent = GetComponentInParent<BuildingComponent>();
        }

        private void Update() {
            // && binds tighter than ||, so the lights go off either on shutdown or when the ray
            // hits a Light. The ray starts two units along the object's up axis and points along
            // world left.
            if ( _buildingComponent.GetIsShutdown() || Physics.Raycast(transform.position + transform.up * 2, Vector3.left, out var hit) && hit.collider.TryGetComponent(out Light _) ) {
                // Lights switch only when the state changes, not on every frame.
                if ( _areLightTurnedOn ) {
                    TurnOff();

                    foreach ( var controlledLight in _controlledLights ) {
                        controlledLight.TurnOff();
                    }
                }
            }
            else {
                if ( !_areLightTurnedOn ) {
                    TurnOn();

                    foreach ( var controlledLight in _controlledLights ) {
                        controlledLight.TurnOn();
                    }
                }
            }
        }

        public void RegisterLight(LightDetectorComponent lightDetectorComponent) {
            _controlledLights.Add(lightDetectorComponent);
            lightDetectorComponent._lightController = this;
            // Disabling the registered detector stops its Update, so only the controller decides
            // its state from then on.
            lightDetectorComponent.enabled = false;

            if ( _areLightTurnedOn ) {
                lightDetectorComponent.TurnOn();
            }
            else {
                lightDetectorComponent.TurnOff();
            }
        }

        private void UnregisterLight(LightDetectorComponent lightDetectorComponent) {
            _controlledLights.Remove(lightDetectorComponent);
        }

        public void UnregisterController() {
            // Requires a prior RegisterLight call; otherwise _lightController is null and this
            // throws.
            _lightController.UnregisterLight(this);

            TurnOff();
        }

        private void TurnOn() {
            // Collected on first use; passing true includes lights on inactive children.
            if ( _lights == null ) {
                _lights = gameObject.GetComponentsInChildren<Light>(true);
            }

            for ( var index = 0; index < _lights.Length; index++ ) {
                var controlledLight = _lights[index];
                controlledLight.enabled = true;
            }

            _areLightTurnedOn = true;
        }

        public void TurnOff() {
            if ( _lights == null ) {
                _lights = gameObject.GetComponentsInChildren<Light>(true);
            }

            for ( var index = 0; index < _lights.Length; index++ ) {
                var controlledLight = _lights[index];
                controlledLight.enabled = false;
            }

            _areLightTurnedOn = false;
        }

        public List<LightDetectorComponent> GetControlledLights() {
            return _controlledLights;
        }

        public void UpdateLights() {
            // Collects the lights again, for use after child objects change, then reapplies the
            // current on or off state to the new set.
            _lights = gameObject.GetComponentsInChildren<Light>(true);

            if ( _areLightTurnedOn ) {
                TurnOn();
            }
            else {
                TurnOff();
            }
        }
    }
}
