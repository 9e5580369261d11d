/*
 * Shows one unmet need, either a resource or a service, along with the planets that lack it, and
 * moves the selected planet through those planets on each click. InitialiseDependencies builds a
 * single localised tooltip string whose two variables are kept as fields. SetData then only swaps
 * the variables' contents, and the tooltip text follows. The public SetData overloads turn a type
 * into a sprite and a localisation key, then share one private routine. InitialiseDependencies
 * must run before SetData or any click, and the GameObject needs a Tooltipable component.
 */
using System.Collections.Generic;
using Ixmezo.Managers;
using Ixmezo.Types;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;

namespace Ixmezo.Ui
{
    /** 
     * Layout for showing individual natifications on the centre bottom of the screen.
     * Serialised fields are set in the Unity Editor.
     */
    public class NotificationLayout : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        private Image _resourceIcon;

        [SerializeField]
        private Image _greenPlanetIcon;

        [SerializeField]
        private Image _redPlanetIcon;

        [SerializeField]
        private Image _bluePlanetIcon;

        private GameManager _gameManager;
        private ResourceManager _resourceManager;
        private Tooltipable _tooltipable;

        /// <summary>
        /// Holds the comma-separated planet names that are injected into the tooltip as
        /// _planetNames.
        /// </summary>
        private StringVariable _planetNamesLocalisationVariable;
        /// <summary>
        /// Nested localised string injected as _needName. Its entry key points into the resources
        /// table and is replaced on each SetData.
        /// </summary>
        private LocalizedString _needNameLocalisationVariable;

        private List<Planet> _planets;
        /// <summary>
        /// Index of the planet last selected by a click. It starts at -1 so that the first click
        /// lands on index 0.
        /// </summary>
        private int _planetIndex = -1;

        public void InitialiseDependencies(GameManager gameManager, ResourceManager resourceManager, IngameUiLayout ingameUiLayout)
        {
            _gameManager = gameManager;
            _resourceManager = resourceManager;
            _tooltipable = GetComponent<Tooltipable>();
            _tooltipable.InitialiseDependencies(ingameUiLayout);

            _planetNamesLocalisationVariable = new StringVariable();
            // The entry key is left empty here and filled in later by SetData.
            _needNameLocalisationVariable = new LocalizedString(LocalisationManager.RESOURCES_TEXT_LOCALISATION_TABLE_REFERENCE, "");

            // Both variables are attached by reference, so changing their values later refreshes
            // this text without building a new string.
            LocalizedString localizedStringToBeDisplayed = new LocalizedString(LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE, "NEED_NOT_SATISFIED_NOTIFICATION_TOOLTIP_TEXT")
            {
                { "_needName", _needNameLocalisationVariable },
                { "_planetNames", _planetNamesLocalisationVariable },
            };

            _tooltipable.SetTooltipText(localizedStringToBeDisplayed);
        }

        // Displays a notification for the resource type it couldn't be satisfied.
        public void SetData(ResourceType resourceType, List<Planet> planets)
        {
            SetData(_resourceManager.GetResourceSprite(resourceType), LocalisationManager.GetResourceLocalisationKey(resourceType), planets);
        }

        // Displays a notification for the service type it couldn't be satisfied.
        public void SetData(ServiceType serviceType, List<Planet> planets)
        {
            // Services use the small sprite variant, while resources use the regular one.
            SetData(_resourceManager.GetServiceSmallSprite(serviceType), LocalisationManager.GetServiceLocalisationKey(serviceType), planets);
        }
        private void SetData(Sprite iconSprite, TableEntryReference localisationKey, List<Planet> planets)
        {
            _resourceIcon.sprite = iconSprite;
            _planets = planets;

            // Joins the names with commas; three planets give "A, B, C". Only the first name is
            // coalesced to an empty string when it is null.
            string namesOfPlanets = planets[0].GetPlanetName() ?? "";

            for (int i = 1; i < planets.Count; i++)
            {
                namesOfPlanets += ", " + planets[i].GetPlanetName();
            }
            SolarSystem solarSystem = _gameManager.GetSolarSystem();
            // Each coloured planet icon is shown only when that planet, looked up by its reference
            // key, is among the affected planets.
            _greenPlanetIcon.gameObject.SetActive(planets.Contains(solarSystem.GetPlanetByReference("GREEN_PLANET")));
            _redPlanetIcon.gameObject.SetActive(planets.Contains(solarSystem.GetPlanetByReference("RED_PLANET")));
            _bluePlanetIcon.gameObject.SetActive(planets.Contains(solarSystem.GetPlanetByReference("BLUE_PLANET")));

            // Updating these persistent variables refreshes the tooltip built in
            // InitialiseDependencies.
            _needNameLocalisationVariable.TableEntryReference = localisationKey;
            _planetNamesLocalisationVariable.Value = namesOfPlanets;
        }

        // When clicked, the player will be moved to see a planet which has missing resources.
        // On each click, the selected planet will change to the next one of the notification's planets.
        public void OnPointerClick(PointerEventData eventData)
        {
            if (_planets.Count > 0)
            {
                // Advances cyclically; with 3 planets, the index goes from -1 to 0, 1, 2, then
                // back to 0. The modulo keeps the index in range even if a later SetData supplied
                // a shorter list.
                _planetIndex = (_planetIndex + 1) % _planets.Count;
                Planet nextPlanet = _planets[_planetIndex];

                // When the next planet is already selected, the index steps once more so that the
                // click changes the view. With a single planet it wraps back to the same planet,
                // which is selected again.
                if (_gameManager.GetSelectedPlanet() == nextPlanet)
                {
                    _planetIndex = (_planetIndex + 1) % _planets.Count;
                    nextPlanet = _planets[_planetIndex];
                }

                _gameManager.SetSelectedPlanet(nextPlanet);
            }
        }
    }
}
