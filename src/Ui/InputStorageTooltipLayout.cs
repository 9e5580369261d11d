/*
 * Keeps an input-storage tooltip in step with whichever building the game manager reports as
 * selected, refreshing every frame. InitialiseDependencies must run first: it stores the managers
 * and tints the error text with the negative colour. Update then passes the building's producer or
 * landing pad component to the shared production layout. It shows the error line only for a
 * producer with no input in storage.
 */
using Ixmezo.Buildings;
using Ixmezo.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace Ixmezo.Ui
{
    public class InputStorageTooltipLayout : MonoBehaviour
    {
        [SerializeField]
        private ProductionUiLayout _inputStorageUiLayout;
        [SerializeField]
        private LocalizeStringEvent _inputStorageErrorTooltipText;

        private GameManager _gameManager;
        private ResourceManager _resourceManager;

        public void InitialiseDependencies(GameManager gameManager, ResourceManager resourceManager)
        {
            _gameManager = gameManager;
            _resourceManager = resourceManager;
            _inputStorageErrorTooltipText.GetComponent<TMP_Text>().color = resourceManager.GetNegativeColor();
        }

        private void Update()
        {
            BuildingComponent buildingComponent = _gameManager.GetSelectedBuilding();
            // The producer check comes first, so a building with both components is shown as a
            // producer. If a building has neither, nothing is refreshed and the tooltip keeps its
            // previous values.
            if (buildingComponent.TryGetComponent(out ResourceProducerComponent resourceProducerComponent))
            {
                _inputStorageUiLayout.DisplayProducerInputStockValue(resourceProducerComponent, _resourceManager);
                _inputStorageErrorTooltipText.gameObject.SetActive(!resourceProducerComponent.HasInputInStorage());
            }
            else if (buildingComponent.TryGetComponent(out LandingPadComponent landingPadComponent))
            {
                _inputStorageUiLayout.DisplayLandingPadInputStockValue(landingPadComponent, _resourceManager);
                // Landing pads never show the missing-input error.
                _inputStorageErrorTooltipText.gameObject.SetActive(false);
            }
        }
    }
}
