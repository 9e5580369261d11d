/*
 * Drives one population-level entry: its icon, and a tooltip naming the level together with the
 * empire-wide count for it. InitialiseDependencies builds the tooltip string around an IntVariable
 * that it keeps. SetEmpirePopulationCount later changes only that variable's value.
 */
using Ixmezo.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.UI;

namespace Ixmezo.Ui
{
    public class PopulationCountLayout : MonoBehaviour
    {
        public Image _populationIcon;
        public TMP_Text _countText;

        LocalizedString _tooltipText;
        IntVariable _empirePopulationCountLocalisationVariable;
        
        /// <summary>
        /// Needs a Tooltipable component on the same object, and must run before
        /// SetEmpirePopulationCount. populationKey chooses both the localised level name and the
        /// icon.
        /// </summary>
        public void InitialiseDependencies(ResourceManager resourceManager, IngameUiLayout ingameUiLayout, int populationKey)
        {
            Tooltipable tooltipable = GetComponent<Tooltipable>();
            tooltipable.InitialiseDependencies(ingameUiLayout);
            
            _empirePopulationCountLocalisationVariable = new IntVariable();
            // The nested LocalizedString resolves the level name from the keyword table. The kept
            // IntVariable is stored inside the string, so later changes to its value reach the
            // tooltip text.
            _tooltipText = new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE, "POPULATION_LEVEL_TOOLTIP_TEXT")
                           {
                               { "_populationType", new LocalizedString(LocalisationManager.KEYWORD_TEXTS_LOCALISATION_TABLE_REFERENCE, LocalisationManager.GetLocalisedPopulationLevelKey(populationKey)) },
                               { "_empirePopulationCount", _empirePopulationCountLocalisationVariable }
                           };
            
            tooltipable.SetTooltipText(_tooltipText);
            _populationIcon.sprite = resourceManager.GetPopulationIcon(populationKey);
        }

        public void SetEmpirePopulationCount(int empirePopulationCount)
        {
            _empirePopulationCountLocalisationVariable.Value = empirePopulationCount;
        }
    }
}
