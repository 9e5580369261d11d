/*
 * Passes a planet's pollution figures into the named variables of one localised tooltip string.
 * Awake looks up each variable once by name, and SetPollutionValues writes fresh numbers into
 * them. The string then shows both the totals and their parts. Awake must run before
 * SetPollutionValues, or the cached variables are still null.
 */
using Ixmezo.Buildings;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.Serialization;

namespace Ixmezo.Ui
{
    public class PlanetPollutionTooltip : MonoBehaviour
    {
        [SerializeField]
        LocalizeStringEvent _pollutionLocalisedText;

        FloatVariable _generatedPollutionLocalisationVariable;
        FloatVariable _producersPollutionLocalisationVariable;
        FloatVariable _citizensPollutionLocalisationVariable;

        FloatVariable _dissipatedPollutionLocalisationVariable;
        FloatVariable _moonPollutionDissipationLocalisationVariable;
        FloatVariable _pollutionScrubbersDissipationLocalisationVariable;

        FloatVariable _pollutionProgressionLocalisationVariable;
        FloatVariable _globalPollutionLocalisationVariable;

        /// <summary>
        /// Each lookup uses `as`, so if a named entry exists but is not a FloatVariable, the field
        /// stays null and SetPollutionValues fails when it writes to it.
        /// </summary>
        void Awake()
        {
            _generatedPollutionLocalisationVariable = _pollutionLocalisedText.StringReference["_generatedPollution"] as FloatVariable;
            _producersPollutionLocalisationVariable = _pollutionLocalisedText.StringReference["_producersPollution"] as FloatVariable;
            _citizensPollutionLocalisationVariable = _pollutionLocalisedText.StringReference["_citizensPollution"] as FloatVariable;
            
            _dissipatedPollutionLocalisationVariable = _pollutionLocalisedText.StringReference["_dissipatedPollution"] as FloatVariable;
            _moonPollutionDissipationLocalisationVariable = _pollutionLocalisedText.StringReference["_moonPollutionDissipation"] as FloatVariable;
            _pollutionScrubbersDissipationLocalisationVariable = _pollutionLocalisedText.StringReference["_pollutionScrubbersDissipation"] as FloatVariable;
            
            _pollutionProgressionLocalisationVariable = _pollutionLocalisedText.StringReference["_pollutionProgression"] as FloatVariable;
            _globalPollutionLocalisationVariable = _pollutionLocalisedText.StringReference["_globalPollution"] as FloatVariable;
        }

        /// <summary>
        /// The two totals are computed here and are not passed in. For example, buildings 3 and
        /// houses 2 give a generated pollution of 5, and planet 1 plus scrubbers 4 give a
        /// dissipated pollution of 5. Each part is also shown on its own.
        /// </summary>
        public void SetPollutionValues(float pollutionVariation, float buildingsPollutionRate, float housesPollutionRate, float planetDissipationValue, float scrubbersDissipationValue, float pollutionValue)
        {
            _generatedPollutionLocalisationVariable.Value = buildingsPollutionRate + housesPollutionRate;
            _producersPollutionLocalisationVariable.Value = buildingsPollutionRate;
            _citizensPollutionLocalisationVariable.Value = housesPollutionRate;
            _dissipatedPollutionLocalisationVariable.Value = planetDissipationValue + scrubbersDissipationValue;
            // The planet dissipation argument feeds the variable named for the moon.
            _moonPollutionDissipationLocalisationVariable.Value = planetDissipationValue;
            _pollutionScrubbersDissipationLocalisationVariable.Value = scrubbersDissipationValue;
            _pollutionProgressionLocalisationVariable.Value = pollutionVariation;
            _globalPollutionLocalisationVariable.Value = pollutionValue;
        }
    }
}
