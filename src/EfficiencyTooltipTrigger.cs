/*
 * Drives a woodcutter's efficiency tooltip and range display from a trigger collider under its
 * building. A collider on the Buildings layer that carries a BuildingSelector raises DISPLAY and
 * shows the range when it enters. While such a collider stays, UPDATE is raised at most once per
 * frame, and its exit or disabling this component raises HIDE and hides the range. Awake resolves
 * the components from the parent building, and InitialiseDependencies must supply the EventManager
 * before any of these callbacks run.
 */
using Ixmezo.Buildings;
using Ixmezo.Events;
using Ixmezo.Managers;
using UnityEngine;

namespace Ixmezo
{
    public class EfficiencyTooltipTrigger : MonoBehaviour
    {
        private BuildingComponent _buildingComponent;
        private WoodcutterComponent _woodcutterComponent;
        private BuildingRangeComponent _buildingRangeComponent;
        private EventManager _eventManager;
        private int _buildingLayer;
        /// <summary>
        /// Frame of the last DISPLAY or UPDATE; compared with Time.frameCount so several
        /// overlapping colliders yield at most one UPDATE per frame, and none in the frame DISPLAY
        /// was sent.
        /// </summary>
        private int _frameCount;

        public void InitialiseDependencies(EventManager eventManager)
        {
            _eventManager = eventManager;
        }

        private void Awake()
        {
            _buildingLayer = LayerMask.NameToLayer("Buildings");
            _buildingComponent = GetComponentInParent<BuildingComponent>();
            // Both lookups go through the parent building's object rather than this trigger's own,
            // so that object must hold the woodcutter and range components.
            _woodcutterComponent = _buildingComponent.GetComponent<WoodcutterComponent>();
            _buildingRangeComponent = _buildingComponent.GetComponent<BuildingRangeComponent>();
        }

        private void OnDisable()
        {
            // Sent whether or not anything was inside, so neither tooltip nor range stays shown
            // once the trigger is switched off.
            _eventManager.TriggerEvent(new DisplayEfficiencyTooltipGameEvent(_woodcutterComponent, DisplayEfficiencyTooltipGameEvent.EventStatusType.HIDE));
            _buildingRangeComponent.HideRange();
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.layer == _buildingLayer)
                if (other.TryGetComponent(out BuildingSelector otherBuilding))
                {
                    _eventManager.TriggerEvent(new DisplayEfficiencyTooltipGameEvent(_woodcutterComponent, DisplayEfficiencyTooltipGameEvent.EventStatusType.DISPLAY));
                    _buildingRangeComponent.ShowRange();
                    _frameCount = Time.frameCount;
                }
        }

        private void OnTriggerStay(Collider other)
        {
            if (other.gameObject.layer == _buildingLayer)
                if (_frameCount != Time.frameCount)
                    if (other.TryGetComponent(out BuildingSelector otherBuilding))
                    {
                        _eventManager.TriggerEvent(new DisplayEfficiencyTooltipGameEvent(_woodcutterComponent, DisplayEfficiencyTooltipGameEvent.EventStatusType.UPDATE));
                        _frameCount = Time.frameCount;
                    }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.gameObject.layer != _buildingLayer)
                return;
            if (other.TryGetComponent(out BuildingSelector otherBuilding))
            {
                // Hides on the first qualifying exit even if another building collider is still
                // overlapping.
                _eventManager.TriggerEvent(new DisplayEfficiencyTooltipGameEvent(_woodcutterComponent, DisplayEfficiencyTooltipGameEvent.EventStatusType.HIDE));
                _buildingRangeComponent.HideRange();
            }
        }
    }
}
