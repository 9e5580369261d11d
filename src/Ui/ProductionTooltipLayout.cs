/*
 * Fills a production tooltip for one selected building. The tooltip shows its resource, its
 * maximum daily output, its maluses, its effective output, and woodcutter-only efficiency lines.
 * Awake caches the variables of three localised strings. SetSelectedBuilding picks the producer
 * and its single output resource. Update then refreshes the numbers each frame while a producer is
 * present.
 */
using System.Collections.Generic;
using Ixmezo.Buildings;
using Ixmezo.Managers;
using Ixmezo.Types;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.UI;

namespace Ixmezo.Ui
{
    public class ProductionTooltipLayout : MonoBehaviour
    {
        [SerializeField]
        LocalizeStringEvent _headerProductionText;

        [SerializeField]
        LocalizeStringEvent _specialProductionText;
        
        [SerializeField]
        LocalizeStringEvent _footerProductionText;

        BuildingComponent _selectedBuilding;
        ResourceProducerComponent _resourceProducerComponent;

        LocalizedString _resourceTypeLocalisationVariable;
        FloatVariable _maxProductionValueLocalisationVariable;
        FloatVariable _understaffedMalusLocalisationVariable;
        FloatVariable _pollutionMalusLocalisationVariable;
        FloatVariable _effectiveProductionValueLocalisationVariable;
        
        ResourceType _producedResource;

        FloatVariable _yieldEfficiencyLocalisationVariable;
        FloatVariable _treeGrownEfficiencyLocalisationVariable;

        /// <summary>
        /// The _resourceType entry is a nested LocalizedString. Its table entry is changed later,
        /// rather than a value being set.
        /// </summary>
        void Awake()
        {
            _resourceTypeLocalisationVariable = _headerProductionText.StringReference["_resourceType"] as LocalizedString;
            _maxProductionValueLocalisationVariable = _headerProductionText.StringReference["_maxProductionValue"] as FloatVariable;

            _yieldEfficiencyLocalisationVariable = _specialProductionText.StringReference["_yieldEfficiency"] as FloatVariable;
            _treeGrownEfficiencyLocalisationVariable = _specialProductionText.StringReference["_treeGrownEfficiency"] as FloatVariable;
            
            _understaffedMalusLocalisationVariable = _footerProductionText.StringReference["_understaffedMalus"] as FloatVariable;
            _pollutionMalusLocalisationVariable = _footerProductionText.StringReference["_pollutionMalus"] as FloatVariable;
            _effectiveProductionValueLocalisationVariable = _footerProductionText.StringReference["_effectiveProductionValue"] as FloatVariable;
        }

        /// <summary>
        /// Must run before Update shows anything. If the building has no ResourceProducerComponent,
        /// the produced resource stays NONE, the header gets NONE's key, and Update does nothing.
        /// </summary>
        public void SetSelectedBuilding(BuildingComponent selectedBuilding)
        {
            _selectedBuilding = selectedBuilding;
            _resourceProducerComponent = _selectedBuilding.GetComponent<ResourceProducerComponent>();

            _producedResource = ResourceType.NONE;
            
            if (_resourceProducerComponent != null)
            {
                Dictionary<ResourceType, int> outputs = _resourceProducerComponent.GetProductionData()._outputs;
                foreach (KeyValuePair<ResourceType, int> output in outputs)
                {
                    // The asserts require at most one output entry, with a positive amount. With
                    // several outputs, the last one enumerated would be the one named.
                    Assert.AreEqual(ResourceType.NONE, _producedResource);
                    Assert.IsTrue(output.Value > 0);
                    _producedResource = output.Key;
                }
            }

            _resourceTypeLocalisationVariable.TableEntryReference = LocalisationManager.GetResourceLocalisationKey(_producedResource);
        }

        void Update()
        {
            if (_resourceProducerComponent != null)
            {
                float efficiency = _selectedBuilding.GetBuildingEfficiency();

                _maxProductionValueLocalisationVariable.Value = _resourceProducerComponent.GetProductionData()._productionEachDay;
                // The understaffed malus is the part of efficiency that is missing. For example,
                // efficiency 0.75 gives 0.25.
                _understaffedMalusLocalisationVariable.Value =  1-efficiency;
                
                WoodcutterComponent woodcutterComponent;
                // The special efficiency line is shown only for woodcutters. It is hidden again
                // when the selected building changes to one that is not a woodcutter.
                if (_selectedBuilding.TryGetComponent(out woodcutterComponent))
                {
                    _yieldEfficiencyLocalisationVariable.Value = woodcutterComponent.GetAreaEfficiency();
                    _treeGrownEfficiencyLocalisationVariable.Value = woodcutterComponent.GetTreesEfficiency();
                    _specialProductionText.gameObject.SetActive(true);
                }
                else
                {
                    _specialProductionText.gameObject.SetActive(false);
                }

                float pollutionMalus = _selectedBuilding.GetPollutionMalus();
                _pollutionMalusLocalisationVariable.Value = pollutionMalus;
                _effectiveProductionValueLocalisationVariable.Value = _resourceProducerComponent.GetCurrentProductionEachDay();
            }
        }
    }
}
