/*
 * Drives the galaxy-view overlay: each frame while the camera is in GalaxyCameraState it places a
 * pooled icon over every spaceship and updates the per-level population counts and the empire
 * total. It also shows a spaceship info panel on request and a button that opens the trade route
 * overview. InitialiseDependencies must run before the first Update, since the managers it stores
 * are used there; Start hides the prototypes and reads the population count variable. Event
 * subscriptions go through a lifecycle helper that is torn down in OnDestroy.
 */
using System.Collections.Generic;
using Ixmezo.Events;
using Ixmezo.Events.Ui;
using Ixmezo.Managers;
using Ixmezo.States;
using Ixmezo.Types;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.UI;

namespace Ixmezo.Ui
{
    public class GalaxyUiLayout : MonoBehaviour
    {
        [SerializeField] private Button _globalSpaceRoutesViewButton;
        [SerializeField] private SpaceshipInfoLayout _spaceshipGalaxyInfo;
        [SerializeField] private SpaceshipIconLayout _spaceshipGalaxyIconPrototype;
        [SerializeField] private RectTransform _populationLevelsPanel;
        [SerializeField] private PopulationCountLayout _populationCountLayoutPrototype;
        [SerializeField] private LocalizeStringEvent _galaxyInfoText;

        /// <summary>
        /// Grows to the largest spaceship count seen and never shrinks; surplus icons are only
        /// hidden.
        /// </summary>
        private readonly List<SpaceshipIconLayout> _spaceshipGalaxyIcons = new List<SpaceshipIconLayout>();
        /// <summary>
        /// One row per population level at index level minus 1; rows are added but never removed or
        /// hidden.
        /// </summary>
        private readonly List<PopulationCountLayout> _populationCountLayouts = new List<PopulationCountLayout>();

        private GameManager _gameManager;
        private ResourceManager _resourceManager;
        private EventManager _eventManager;
        private LocalisationManager _localisationManager;
        private IngameUiLayout _ingameUiLayout;

        private EventManager.EventLifecycleManagerHelper _eventLifecycleManagerHelper;

        private IntVariable _populationCountLocalisationVariable;

        public void InitialiseDependencies(GameManager gameManager, ResourceManager resourceManager,
            EventManager eventManager, LocalisationManager localisationManager, IngameUiLayout ingameUiLayout)
        {
            _gameManager = gameManager;
            _resourceManager = resourceManager;
            _eventManager = eventManager;
            _localisationManager = localisationManager;
            _ingameUiLayout = ingameUiLayout;

            _spaceshipGalaxyInfo.InitialiseDependencies(resourceManager, ingameUiLayout);
            _globalSpaceRoutesViewButton.onClick.AddListener(OnSpaceRoutesOverviewButton);

            // A launch shows the route button at once; on game start its visibility follows
            // GetTakeOffCount, shown only when that is above 0.
            _eventLifecycleManagerHelper = new EventManager.EventLifecycleManagerHelper(eventManager);
            _eventLifecycleManagerHelper.RegisterManagedEvent<LaunchSpaceshipEvent>(
                _ => _globalSpaceRoutesViewButton.gameObject.SetActive(true));
            _eventLifecycleManagerHelper.RegisterManagedEvent<GameStartedEvent>(OnGameStartedEvent);
        }

        private void OnGameStartedEvent(GameEvent gameEvent)
        {
            _globalSpaceRoutesViewButton.gameObject.SetActive(_gameManager.GetTakeOffCount() > 0);
        }

        private void OnSpaceRoutesOverviewButton()
        {
            _eventManager.TriggerEvent(new DisplayTradeRouteOverviewScreenEvent(_gameManager, _resourceManager,
                _localisationManager, _ingameUiLayout));
        }

        private void Start()
        {
            _populationCountLocalisationVariable = _galaxyInfoText.StringReference["_populationCount"] as IntVariable;

            _spaceshipGalaxyIconPrototype.gameObject.SetActive(false);
            _spaceshipGalaxyInfo.gameObject.SetActive(false);
            _populationCountLayoutPrototype.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            // The null check covers an object destroyed before InitialiseDependencies created the
            // helper.
            _eventLifecycleManagerHelper?.Destroy();
        }

        private void Update()
        {
            if (_gameManager.GetCameraController().IsCurrentState<GalaxyCameraState>())
            {
                List<VehicleComponent> currentSpaceships = _gameManager.GetSpaceships();

                int index = 0;
                for (; index < currentSpaceships.Count; index++)
                {
                    if (index >= _spaceshipGalaxyIcons.Count)
                    {
                        // Clones are parented to this layout and moved to the prototype's sibling
                        // index, which places each new icon just before the prototype in draw
                        // order.
                        SpaceshipIconLayout spaceshipIcon = Instantiate(_spaceshipGalaxyIconPrototype, transform);
                        spaceshipIcon.InitialiseDependencies(_gameManager, this);
                        _spaceshipGalaxyIcons.Add(spaceshipIcon);
                        spaceshipIcon.transform.SetSiblingIndex(_spaceshipGalaxyIconPrototype.transform
                            .GetSiblingIndex());
                    }

                    VehicleComponent spaceshipComponent = currentSpaceships[index];
                    // The icon follows the ship's screen position; z is zeroed so the camera depth
                    // from WorldToScreenPoint is not carried into the UI position.
                    Vector3 spaceshipPosition =
                        Camera.main.WorldToScreenPoint(spaceshipComponent.transform.position);
                    spaceshipPosition.z = 0.0f;
                    _spaceshipGalaxyIcons[index].transform.position = spaceshipPosition;

                    _spaceshipGalaxyIcons[index].SetSpaceship(spaceshipComponent);
                    _spaceshipGalaxyIcons[index].gameObject.SetActive(true);
                }

                for (int j = index; j < _spaceshipGalaxyIcons.Count; j++)
                {
                    _spaceshipGalaxyIcons[j].gameObject.SetActive(false);
                }

                int populationCount = 0;
                foreach (KeyValuePair<int, int> citizenCountData in _gameManager.GetEmpirePopulation())
                {
                    populationCount += citizenCountData.Value;

                    // Keys are population levels; every entry adds to the total, but only levels
                    // above 0 get a row.
                    if (citizenCountData.Key > 0)
                    {
                        int populationRowIndex = citizenCountData.Key - 1;
                        // Builds rows for every level up to this one: with no rows yet, a key of 3
                        // creates rows for levels 1, 2 and 3, each with its own tooltip and icon,
                        // then writes the count into row index 2.
                        while (populationRowIndex >= _populationCountLayouts.Count)
                        {
                            int rowLevel = _populationCountLayouts.Count + 1;
                            PopulationCountLayout populationCountLayout =
                                Instantiate(_populationCountLayoutPrototype, _populationLevelsPanel);
                            Tooltipable tooltipable = populationCountLayout.GetComponent<Tooltipable>();
                            tooltipable.InitialiseDependencies(_ingameUiLayout);
                            tooltipable.SetTooltipText(new LocalizedString(
                                LocalisationManager.KEYWORD_TEXTS_LOCALISATION_TABLE_REFERENCE,
                                LocalisationManager.GetLocalisedPopulationLevelKey(rowLevel)));
                            populationCountLayout._populationIcon.sprite =
                                _resourceManager.GetPopulationIcon(rowLevel);
                            populationCountLayout.gameObject.SetActive(true);
                            _populationCountLayouts.Add(populationCountLayout);
                        }

                        _populationCountLayouts[populationRowIndex]._countText.SetText(citizenCountData.Value.ToString());
                    }
                }

                _populationCountLocalisationVariable.Value = populationCount;
            }
            else
            {
                // Outside the galaxy view only spaceship icons are hidden; population rows and the
                // info panel keep their state.
                foreach (SpaceshipIconLayout spaceshipGalaxyIcon in _spaceshipGalaxyIcons)
                {
                    spaceshipGalaxyIcon.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Places the info panel at the spaceship's screen point once; Update does not move it
        /// afterwards.
        /// </summary>
        public void ShowVehicleInfo(VehicleComponent currentSpaceship)
        {
            _spaceshipGalaxyInfo.gameObject.SetActive(true);
            Vector3 spaceshipInfoPosition =
                Camera.main.WorldToScreenPoint(currentSpaceship.transform.position);
            spaceshipInfoPosition.z = 0.0f;
            _spaceshipGalaxyInfo.transform.position = spaceshipInfoPosition;

            _spaceshipGalaxyInfo.SetSpaceship(currentSpaceship);
        }

        public void HideVehicleInfo()
        {
            _spaceshipGalaxyInfo.gameObject.SetActive(false);
        }
    }
}
