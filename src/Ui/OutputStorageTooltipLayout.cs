/*
 * Refreshes the output stock display every frame for the building given to SelectBuilding, and
 * shows a warning text when a producer's output storage is full. Producers and landing pads are
 * told apart by the components they carry. A building with neither component leaves the display
 * unchanged. SelectBuilding must be called before Update runs, because Update asserts that a
 * building has been selected.
 */
using Ixmezo.Buildings;
using Ixmezo.Events.Ui;
using Ixmezo.Managers;
using Ixmezo.Utilities;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;
using Ixmezo.Types;
using Ixmezo.Events;

namespace Ixmezo.Ui
{
    /** 
     * Tooltip displayed to indicate the output storage of a building.
     * Serialised fields are set in the Unity Editor.
     */
    public class OutputStorageTooltipLayout : MonoBehaviour
    {
        [SerializeField]
        private ProductionUiLayout _stockProductionUiLayout;

        [SerializeField]
        private UnityEngine.Localization.Components.LocalizeStringEvent _outputStorageErrorTooltipText;

        private ResourceManager _resourceManager;
        private BuildingComponent _selectedBuilding;       

        public void InitialiseDependencies(ResourceManager resourceManager)
        {
            _resourceManager = resourceManager;
        }

        public void SelectBuilding(BuildingComponent building)
        {
            _selectedBuilding = building;
        }

        private void Update()
        {
            Assert.IsNotNull(_selectedBuilding);

            if (_selectedBuilding.TryGetComponent(out ResourceProducerComponent resourceProducerComponent))
            {
                _stockProductionUiLayout.DisplayProducerOutputStockValue(resourceProducerComponent, _resourceManager);
                // The warning appears once the counted output stock reaches the maximum; with a
                // maximum of 10, holding 10 already shows it.
                if (ResourceUtilities.GetStorageCount(resourceProducerComponent.GetOutputStorage()) >= resourceProducerComponent.GetMaxStorage())
                {
                    _outputStorageErrorTooltipText.gameObject.SetActive(true);
                }
                else
                {
                    _outputStorageErrorTooltipText.gameObject.SetActive(false);
                }
            }
            else if(_selectedBuilding.TryGetComponent(out LandingPadComponent landingPad))
            {
                _stockProductionUiLayout.DisplayLandingPadOutputStockValue(landingPad, _resourceManager);
                // Landing pads never show the full-storage warning, which also clears one left
                // over from a producer shown earlier.
                _outputStorageErrorTooltipText.gameObject.SetActive(false);
            }
        }
    }
}
