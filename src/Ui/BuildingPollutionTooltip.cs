/*
 * Shows a pollution breakdown for one selected building in one of three modes: pollution cleaner,
 * house, or plain polluter. Awake binds the float variables from the three localised texts once.
 * SetSelectedBuilding chooses the mode, shows the matching text and sets the title key. Update
 * then rewrites the chosen mode's variables every frame, so the figures follow changes in
 * efficiency, pollution rate and inhabitant count.
 */
using TMPro;
using Ixmezo.Buildings;
using Ixmezo.Managers;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace Ixmezo.Ui
{
    public class BuildingPollutionTooltip : MonoBehaviour
    {
        [SerializeField] private LocalizeStringEvent _titleText;
        [SerializeField] private LocalizeStringEvent _cleanerText;
        [SerializeField] private LocalizeStringEvent _polluterText;
        [SerializeField] private LocalizeStringEvent _housePollutionText;

        private BuildingComponent _selectedBuilding;
        private HouseComponent _houseComponent;
        private PollutionCollectorComponent _pollutionCollectorComponent;

        private FloatVariable _baseCleaningValueLocalisationVariable;
        private FloatVariable _buildingEfficiencyMalusLocalisationVariable;
        private FloatVariable _effectiveCleaningValueLocalisationVariable;

        private FloatVariable _basePollutionLocalisationVariable;
        private FloatVariable _pollutionEfficiencyBonusLocalisationVariable;
        private FloatVariable _effectivePollutionLocalisationVariable;

        private FloatVariable _inhabitantCountLocalisationVariable;
        private FloatVariable _pollutionLevelLocalisationVariable;
        private FloatVariable _generatedPollutionLocalisationVariable;

        private void Awake()
        {
            // Each variable is looked up by name in its localised string. Setting its Value later
            // updates the displayed text without any further lookup.
            _baseCleaningValueLocalisationVariable = _cleanerText.StringReference["_baseCleaningValue"] as FloatVariable;
            _buildingEfficiencyMalusLocalisationVariable = _cleanerText.StringReference["_buildingEfficiencyMalus"] as FloatVariable;
            _effectiveCleaningValueLocalisationVariable = _cleanerText.StringReference["_effectiveCleaningValue"] as FloatVariable;

            _basePollutionLocalisationVariable = _polluterText.StringReference["_basePollution"] as FloatVariable;
            _pollutionEfficiencyBonusLocalisationVariable = _polluterText.StringReference["_pollutionEfficiencyBonus"] as FloatVariable;
            _effectivePollutionLocalisationVariable = _polluterText.StringReference["_effectivePollution"] as FloatVariable;

            _inhabitantCountLocalisationVariable = _housePollutionText.StringReference["_inhabitantCount"] as FloatVariable;
            _pollutionLevelLocalisationVariable = _housePollutionText.StringReference["_pollutionLevel"] as FloatVariable;
            _generatedPollutionLocalisationVariable = _housePollutionText.StringReference["_generatedPollution"] as FloatVariable;
        }

        public void SetSelectedBuilding(BuildingComponent selectedBuilding)
        {
            _selectedBuilding = selectedBuilding;
            _pollutionCollectorComponent = _selectedBuilding.GetComponent<PollutionCollectorComponent>();
            _houseComponent = _selectedBuilding.GetComponent<HouseComponent>();
            // A building counts as a cleaner when it has a PollutionCollectorComponent. In Update
            // the cleaner branch is tested before the house branch.
            bool isPollutionCleaner = _pollutionCollectorComponent != null;
            bool isHouse = _houseComponent != null;

            _cleanerText.gameObject.SetActive(isPollutionCleaner);
            // The polluter text is the fallback, shown only when the building is neither a cleaner
            // nor a house.
            _polluterText.gameObject.SetActive(!isPollutionCleaner && !isHouse);
            _housePollutionText.gameObject.SetActive(isHouse);

            // The title reads "cleaned" only for collectors. Houses and polluters both get the
            // "produced" title.
            if (isPollutionCleaner) _titleText.StringReference.TableEntryReference = "UI_TOOLTIP_POLLUTION_CLEANED";
            else _titleText.StringReference.TableEntryReference = "UI_TOOLTIP_POLLUTION_PRODUCED";
        }

        private void Update()
        {
            if (_pollutionCollectorComponent != null)
            {
                // The base cleaning value is shown as the negated maximum pollution rate.
                _baseCleaningValueLocalisationVariable.Value = -_selectedBuilding.GetMaxPollutionRate();
                // The malus is the part of the maximum rate lost to inefficiency. For example, a
                // maximum rate of 10 at efficiency 0.75 gives 10 × 0.25 = 2.5.
                float buildingEfficiencyMalus = _selectedBuilding.GetMaxPollutionRate() * (1f - _selectedBuilding.GetBuildingEfficiency());
                _buildingEfficiencyMalusLocalisationVariable.Value = buildingEfficiencyMalus;
                _effectiveCleaningValueLocalisationVariable.Value = _pollutionCollectorComponent.GetPollutionCleaningRate();
            }
            else if (_houseComponent != null)
            {
                _inhabitantCountLocalisationVariable.Value = _houseComponent.GetInhabitantCount();
                // For houses, the maximum pollution rate is shown as the per-inhabitant pollution
                // level.
                _pollutionLevelLocalisationVariable.Value = _selectedBuilding.GetMaxPollutionRate();
                // Generated pollution is inhabitants times the per-inhabitant rate. For example, 4
                // inhabitants at 1.5 give 6.
                _generatedPollutionLocalisationVariable.Value = _houseComponent.GetInhabitantCount() * _selectedBuilding.GetMaxPollutionRate();
            }
            else
            {
                _basePollutionLocalisationVariable.Value = _selectedBuilding.GetMaxPollutionRate();
                // The bonus is the current rate minus the maximum rate. For example, a maximum of
                // 8 and a current rate of 6 show -2, so it is negative whenever the building
                // pollutes below its maximum.
                _pollutionEfficiencyBonusLocalisationVariable.Value = _selectedBuilding.GetPollutionRate() - _selectedBuilding.GetMaxPollutionRate();
                _effectivePollutionLocalisationVariable.Value = _selectedBuilding.GetPollutionRate();
            }
        }
    }
}
