/*
 * Positions a tooltip at the mouse cursor while a building is being placed and refreshes it every
 * frame with the building's costs, checked against the selected planet's stored resources. For
 * woodcutters it also shows a theoretical area efficiency. InitialiseDependencies binds the cost
 * layout and the localisation variable. Update reads the selected building and planet without
 * checks, so SetSelectedBuilding must be called before the tooltip is active.
 */
using System.Collections.Generic;
using Ixmezo.Buildings;
using Ixmezo.Managers;
using Ixmezo.Types;
using Ixmezo.Utilities;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using ResourceMap = System.Collections.Generic.Dictionary<Ixmezo.Types.ResourceType, int>;

namespace Ixmezo.Ui
{
    public class BuildingPlacementTooltipLayout : MonoBehaviour
    {
        [SerializeField] private ResourceCostsLayout _resourceCostsLayout;
        [SerializeField] private LocalizeStringEvent _woodcutterEfficiencyText;

        private Canvas _parentCanvas;
        private RectTransform _rectTransform;

        private BuildingComponent _selectedBuilding;
        private Planet _selectedPlanet;
        private WoodcutterComponent _woodcutterComponent;

        private FloatVariable _areaEfficiencyLocalisationVariable;

        private void Awake()
        {
            // The canvas and rect transform are cached once here because Update uses both on every
            // frame.
            _parentCanvas = GetComponentInParent<Canvas>();
            _rectTransform = transform as RectTransform;
        }

        public void InitialiseDependencies(ResourceManager resourceManager)
        {
            _resourceCostsLayout.InitialiseDependencies(resourceManager);

            // Assigning this variable's Value makes the localised string re-format, which is how
            // Update pushes the efficiency into the text.
            _areaEfficiencyLocalisationVariable = _woodcutterEfficiencyText.StringReference["_areaEfficiency"] as FloatVariable;
        }

        public void SetSelectedBuilding(BuildingComponent selectedBuilding, Planet selectedPlanet)
        {
            _selectedBuilding = selectedBuilding;
            _selectedPlanet = selectedPlanet;
            _woodcutterComponent = _selectedBuilding.GetComponent<WoodcutterComponent>();

            // The efficiency line is shown only when the building has a WoodcutterComponent, which
            // matches the guard in Update.
            _woodcutterEfficiencyText.gameObject.SetActive(_woodcutterComponent != null);
        }

        private void Update()
        {
            float scaleFactor = _parentCanvas.scaleFactor;
            // Dividing the screen-pixel mouse position by the canvas scale factor turns it into
            // canvas units. For example, a mouse at (800, 400) on a canvas scaled by 2 gives an
            // anchored position of (400, 200).
            _rectTransform.anchoredPosition = Mouse.current.position.ReadValue() / scaleFactor;

            ResourceMap buildingCosts = _selectedBuilding.GetBuildingCosts();
            ResourceMap colonyStoredResources = _selectedPlanet.GetStoredResources();
            // Costs and missing amounts are recomputed every frame, so the display follows stock
            // changes during placement.
            ResourceMap missingResources = ResourceUtilities.GetMissingResources(colonyStoredResources, buildingCosts);
            _resourceCostsLayout.SetCosts(buildingCosts, missingResources);

            if (_woodcutterComponent != null)
            {
                // The efficiency depends on both the building and the planet, so it is
                // recalculated each frame instead of once at selection.
                float areaEfficiency = _woodcutterComponent.GetTheoreticalAreaEfficiency(_selectedBuilding, _selectedPlanet);
                _areaEfficiencyLocalisationVariable.Value = areaEfficiency;
            }
        }
    }
}
