// Stand-in for what the game's label prefabs hold: the local variables of the localised string of each
// LocalizeStringEvent field, by field name, as the inspector sets them on the prefabs (not shipped).
using System;
using System.Collections.Generic;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace Ixmezo.Host
{
    public static partial class Placeholders
    {
        /// <summary>
        /// Keys are LocalizeStringEvent field names, compared case-sensitively. Each value lists
        /// the local variables of that field's localised string, with the persistent-variable type
        /// each one holds. A LocalizedString entry is a variable that is itself a localised string,
        /// not a plain value.
        /// </summary>
        private static readonly Dictionary<string, (string name, Type type)[]> s_labelVariables = new Dictionary<string, (string, Type)[]>
        {
            // The same variable name can carry different types under different fields.
            // _populationCount is an IntVariable for _elementPopulationCountText and
            // _galaxyInfoText but a StringVariable for _populationText, so look a type up by field
            // and name together, never by name alone. The initializer uses the indexer, so a
            // repeated key silently replaces the earlier entry instead of throwing as Add would.
            ["_citizenInfoText"] = new[] { ("_citizenCategory", typeof(LocalizedString)), ("_arrivalDate", typeof(StringVariable)) },
            ["_citizenJobInfoText"] = new[] { ("_buildingName", typeof(LocalizedString)) },
            ["_cleanerText"] = new[] { ("_baseCleaningValue", typeof(FloatVariable)), ("_buildingEfficiencyMalus", typeof(FloatVariable)), ("_effectiveCleaningValue", typeof(FloatVariable)) },
            ["_clockButtonText"] = new[] { ("_year", typeof(IntVariable)), ("_day", typeof(IntVariable)), ("_hour", typeof(IntVariable)) },
            ["_consumptionRateValueText"] = new[] { ("_consumptionValue", typeof(FloatVariable)) },
            ["_editMissionQueueButtonText"] = new[] { ("_missionQueueSize", typeof(IntVariable)) },
            ["_elementPopulationCountText"] = new[] { ("_populationCount", typeof(IntVariable)) },
            ["_emergencySavegameText"] = new[] { ("_savegameName", typeof(StringVariable)) },
            ["_footerProductionText"] = new[] { ("_understaffedMalus", typeof(FloatVariable)), ("_pollutionMalus", typeof(FloatVariable)), ("_effectiveProductionValue", typeof(FloatVariable)) },
            ["_galaxyInfoText"] = new[] { ("_populationCount", typeof(IntVariable)) },
            ["_happinessText"] = new[] { ("_happinessValue", typeof(FloatVariable)), ("_consumptionIncreaseValue", typeof(FloatVariable)) },
            ["_headerProductionText"] = new[] { ("_resourceType", typeof(LocalizedString)), ("_maxProductionValue", typeof(FloatVariable)) },
            ["_housePollutionText"] = new[] { ("_inhabitantCount", typeof(FloatVariable)), ("_pollutionLevel", typeof(FloatVariable)), ("_generatedPollution", typeof(FloatVariable)) },
            ["_jobsText"] = new[] { ("_jobCount", typeof(StringVariable)) },
            ["_milestoneText"] = new[] { ("_nextMilestone", typeof(LocalizedString)) },
            ["_missionSummaryText"] = new[] { ("_destinationPlanetName", typeof(StringVariable)), ("_routeStatus", typeof(LocalizedString)), ("_spaceshipType", typeof(LocalizedString)) },
            ["_pendingResourcesValueText"] = new[] { ("_storedResourceCount", typeof(IntVariable)), ("_transportedResourceCount", typeof(IntVariable)), ("_storedResourceColor", typeof(StringVariable)) },
            ["_polluterText"] = new[] { ("_basePollution", typeof(FloatVariable)), ("_pollutionEfficiencyBonus", typeof(FloatVariable)), ("_effectivePollution", typeof(FloatVariable)) },
            ["_pollutionLocalisedText"] = new[] { ("_generatedPollution", typeof(FloatVariable)), ("_producersPollution", typeof(FloatVariable)), ("_citizensPollution", typeof(FloatVariable)), ("_dissipatedPollution", typeof(FloatVariable)), ("_moonPollutionDissipation", typeof(FloatVariable)), ("_pollutionScrubbersDissipation", typeof(FloatVariable)), ("_pollutionProgression", typeof(FloatVariable)), ("_globalPollution", typeof(FloatVariable)) },
            ["_populationText"] = new[] { ("_populationCount", typeof(StringVariable)) },
            ["_producerCountText"] = new[] { ("_producerCount", typeof(IntVariable)), ("_shutdownProducerCount", typeof(IntVariable)), ("_shutdownProducerCountColor", typeof(StringVariable)), ("_producerCountColor", typeof(StringVariable)) },
            ["_productionCapText"] = new[] { ("_productionValue", typeof(FloatVariable)) },
            ["_productionValueText"] = new[] { ("_productionValue", typeof(FloatVariable)), ("_productionColor", typeof(StringVariable)) },
            ["_rangeCapText"] = new[] { ("_rangeValue", typeof(FloatVariable)) },
            ["_serviceLocalisedText"] = new[] { ("_serviceType", typeof(LocalizedString)), ("_range", typeof(FloatVariable)) },
            ["_serviceRangeText"] = new[] { ("_rangeValue", typeof(FloatVariable)) },
            ["_spaceshipInfoText"] = new[] { ("_originPlanetName", typeof(StringVariable)), ("_destinationPlanetName", typeof(StringVariable)) },
            ["_specialProductionText"] = new[] { ("_yieldEfficiency", typeof(FloatVariable)), ("_treeGrownEfficiency", typeof(FloatVariable)) },
            ["_stopoverLabel"] = new[] { ("_stopoverIndex", typeof(IntVariable)) },
            ["_storageLocalisedText"] = new[] { ("_storageSize", typeof(IntVariable)) },
            ["_topUpgradeText"] = new[] { ("_shortcut", typeof(StringVariable)) },
            ["_transportLocalisedText"] = new[] { ("_transporterCount", typeof(IntVariable)), ("_range", typeof(FloatVariable)) },
            ["_woodcutterEfficiencyText"] = new[] { ("_areaEfficiency", typeof(FloatVariable)) },
        };
    }
}
