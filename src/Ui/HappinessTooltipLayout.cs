/*
 * Shows the citizen happiness value and the consumption increase for the selected building's
 * planet in one localized tooltip text. Start looks up the two variables by name,
 * SetSelectedBuilding picks the building, and Update refreshes both values from the building's
 * current planet every frame. SetSelectedBuilding must therefore be called before the first
 * Update.
 */
using System;
using Ixmezo.Buildings;
using Ixmezo.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using Object = UnityEngine.Object;

namespace Ixmezo.Ui
{
    public class HappinessTooltipLayout : MonoBehaviour
    {
        [SerializeField] private LocalizeStringEvent _happinessText;

        private float _happiness;
        private BuildingComponent _selectedBuilding;
        
        private FloatVariable _happinessValueLocalisationVariable;
        private FloatVariable _consumptionIncreaseValueLocalisationVariable;

        private void Start()
        {
            // The variable names and types must match those defined on the localized string; a
            // type mismatch leaves the field null.
            _happinessValueLocalisationVariable =
                _happinessText.StringReference["_happinessValue"] as FloatVariable;
            _consumptionIncreaseValueLocalisationVariable =
                _happinessText.StringReference["_consumptionIncreaseValue"] as FloatVariable;
        }

        public void SetSelectedBuilding(BuildingComponent selectedBuilding)
        {
            _selectedBuilding = selectedBuilding;
        }

        private void Update()
        {
            _happinessValueLocalisationVariable.Value = _selectedBuilding.GetCurrentPlanet().GetPollutionManager()
                .GetCitizenHappinessValue();
            _consumptionIncreaseValueLocalisationVariable.Value = _selectedBuilding.GetCurrentPlanet().GetCitizenConsumptionMalus();
        }
    }
}
