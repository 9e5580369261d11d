/*
 * Shows, for the selected planet, its population against its limit, its job count, one count entry
 * per population level, and a growth or decline progress bar. InitialiseDependencies stores the
 * managers and sets up the two tooltips. Start caches the two string variables and hides the
 * prototype entry. Update then rebuilds the figures each frame, but only while a planet is
 * selected and the camera is not in the galaxy state. Level entries are cloned from the prototype
 * as they are needed and are kept in _populationCountLayouts.
 */
using System.Collections.Generic;
using Ixmezo.Managers;
using Ixmezo.States;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.UI;

namespace Ixmezo.Ui
{
    public class PopulationInfoUiLayout : MonoBehaviour
    {
        [SerializeField]
        SliderProgressBarLayout _inhabitantProgressBar;

        [SerializeField]
        LocalizeStringEvent _populationText;

        [SerializeField]
        LocalizeStringEvent _jobsText;
        
        [SerializeField]
        RectTransform _populationPanel;

        [SerializeField]
        RectTransform _populationLevelsPanel;

        [SerializeField]
        PopulationCountLayout _populationCountLayoutPrototype;

        /// <summary>
        /// Index i holds the entry for population key i + 1, and the list only grows.
        /// </summary>
        readonly List<PopulationCountLayout> _populationCountLayouts = new List<PopulationCountLayout>();

        GameManager _gameManager;
        ResourceManager _resourceManager;
        IngameUiLayout _ingameUiLayout;

        StringVariable _populationCountLocalisationVariable;
        StringVariable _jobCountLocalisationVariable;

        Tooltipable _populationTextTooltipable;
        Tooltipable _jobsTextTooltipable;

        /// <summary>
        /// Must be called before the first Update, because Update reads _gameManager.
        /// </summary>
        public void InitialiseDependencies(GameManager gameManager, ResourceManager resourceManager, IngameUiLayout ingameUiLayout)
        {
            _gameManager = gameManager;
            _resourceManager = resourceManager;
            _ingameUiLayout = ingameUiLayout;

            _populationTextTooltipable = _populationText.GetComponentInParent<Tooltipable>();
            _populationTextTooltipable.InitialiseDependencies(ingameUiLayout);
            _populationTextTooltipable.SetTooltipText(new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE, "POPULATION_BUTTON_TOOLTIP_TEXT"));

            _jobsTextTooltipable = _jobsText.GetComponentInParent<Tooltipable>();
            _jobsTextTooltipable.InitialiseDependencies(ingameUiLayout);
            _jobsTextTooltipable.SetTooltipText(new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE, "JOBS_BUTTON_TOOLTIP_TEXT"));
        }

        /// <summary>
        /// Both counts start at "0" until Update fills them. The prototype is hidden so that only
        /// its clones appear in the levels panel.
        /// </summary>
        void Start()
        {
            _populationCountLocalisationVariable = _populationText.StringReference["_populationCount"] as StringVariable;
            _populationCountLocalisationVariable.Value = "0";
            
            _jobCountLocalisationVariable = _jobsText.StringReference["_jobCount"] as StringVariable;
            _jobCountLocalisationVariable.Value = "0";
            
            _populationPanel.gameObject.SetActive(true);
            _populationCountLayoutPrototype.gameObject.SetActive(false);
        }

        void Update()
        {
            Planet selectedPlanet = _gameManager.GetSelectedPlanet();
            bool isPlanetViewDisplayed = selectedPlanet != null && !_gameManager.GetCameraController().IsCurrentState<GalaxyCameraState>();
            if (isPlanetViewDisplayed)
            {
                int populationCount = selectedPlanet.GetPopulationManager().GetPopulationCount();
                
                int jobCount =  selectedPlanet.GetJobCount();
                string jobText = $"{jobCount}";
                
                // Job text turns the negative colour when there are more jobs than people.
                if (jobCount > populationCount)
                {
                    jobText = $"<color={Config.NEGATIVE_COLOR}>{jobCount}</color>";
                }

                int maxJobCount = selectedPlanet.GetMaxJobCount();
                // When jobs are below the maximum, the maximum is added in smaller type. For
                // example, 4 jobs with a maximum of 6 gives "4 [MAX: 6]".
                if (jobCount < maxJobCount)
                {
                    jobText += $" <size=75%>[MAX: {maxJobCount}]</size>";
                }

                int populationLimit = selectedPlanet.GetPopulationManager().GetAvailablePopulationLimit();
                // Only the limit part is coloured when population exceeds the limit. For example,
                // 12 people with a limit of 10 shows "12/10", with the 10 in red.
                if (populationLimit < populationCount)
                {
                    _populationCountLocalisationVariable.Value = $"{populationCount}/<color={Config.NEGATIVE_COLOR}>{populationLimit}</color>";
                }
                else
                {
                    _populationCountLocalisationVariable.Value = $"{populationCount}/{populationLimit}";
                }

                _jobCountLocalisationVariable.Value = jobText;

                foreach (KeyValuePair<int, int> keyValuePair in selectedPlanet.GetPopulationManager().GetPopulations())
                {
                    // Keys of 0 or below get no entry.
                    int index = keyValuePair.Key-1;
                    if (keyValuePair.Key > 0)
                    {
                        // Creates every missing entry up to this key. For example, key 3 with one
                        // entry already present creates the entries for keys 2 and 3, each set up
                        // with the key Count + 1.
                        while (index >= _populationCountLayouts.Count)
                        {
                            PopulationCountLayout populationCountLayout = Instantiate(_populationCountLayoutPrototype, _populationLevelsPanel);
                            populationCountLayout.InitialiseDependencies(_resourceManager, _ingameUiLayout, _populationCountLayouts.Count + 1);
                            _populationCountLayouts.Add(populationCountLayout);
                        }

                        _populationCountLayouts[index]._countText.SetText(keyValuePair.Value.ToString());
                        // Entries above the planet's available population level stay hidden,
                        // though their count is still written.
                        _populationCountLayouts[index].gameObject.SetActive(index < selectedPlanet.GetPopulationManager().GetAvailablePopulationLevel());

                        Dictionary<int,int> empirePopulation = _gameManager.GetEmpirePopulation();
                        // The empire count is updated only when the empire dictionary has this
                        // key. Otherwise the tooltip keeps its previous value.
                        if (empirePopulation.TryGetValue(index+1, out int empireCount))
                        {
                            _populationCountLayouts[index].SetEmpirePopulationCount(empireCount);
                        }
                    }
                }

                float inhabitantDecreaseProgression = selectedPlanet.GetPopulationManager().GetInhabitantDecreaseProgress();
                // A decline in progress takes priority. The bar uses the negative colour and is
                // filled with 1 − progress, so a decline of 0.3 shows as 0.7.
                if (inhabitantDecreaseProgression > 0.0f)
                {
                    _inhabitantProgressBar.SetColor(_resourceManager.GetNegativeColor());
                    _inhabitantProgressBar.SetProgress(1-inhabitantDecreaseProgression);
                }
                else
                {
                    _inhabitantProgressBar.SetColor(_resourceManager.GetPositiveColor());
                    // Growth progress is asked for with the remaining room under the limit. This
                    // value is negative when the population is over the limit.
                    _inhabitantProgressBar.SetProgress(selectedPlanet.GetPopulationManager().GetInhabitantIncreaseProgress(populationLimit-populationCount));
                }
            }
        }
    }
}
