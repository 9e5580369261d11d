/*
 * Rebuilds the notification strip at the bottom of the screen every frame from the current state
 * of all planets. Update groups the planets that are losing population by each unmet resource need
 * and by each unmet service need, then gives each group to one NotificationLayout. These layouts
 * form a pool that starts with the editor prototype, added in Start, and grows by cloning it.
 * Entries are reused across frames, and surplus ones are hidden rather than destroyed.
 * InitialiseDependencies must run before the first Update, because Update reads the game manager
 * and each clone receives the stored managers.
 */
using System.Collections.Generic;
using Ixmezo.Managers;
using Ixmezo.Types;
using UnityEngine;

namespace Ixmezo.Ui
{
    /**
     * Layout for displaying the notifications at the bottom of the screen.
     * Serialized fields are set in the Unity Editor.
     */
    public class NotificationBarLayout : MonoBehaviour
    {
        /// <summary>
        /// Pool of notification views reused across frames. After Start, index 0 is the prototype
        /// itself, so the prototype also serves as the first visible notification.
        /// </summary>
        private readonly List<NotificationLayout> _notificationLayouts = new List<NotificationLayout>();

        /// <summary>
        /// Editor-assigned template, cloned under _notificationPanel whenever the pool runs out of
        /// entries.
        /// </summary>
        [SerializeField]
        private NotificationLayout _notificationPrototype;

        [SerializeField]
        private RectTransform _notificationPanel;

        /// <summary>
        /// Shown only while at least one notification is active.
        /// </summary>
        [SerializeField]
        private RectTransform _notificationPanelBackground;

        private IngameUiLayout _ingameUiLayout;
        private GameManager _gameManager;
        private ResourceManager _resourceManager;

        public void InitialiseDependencies(GameManager gameManager, ResourceManager resourceManager, IngameUiLayout ingameUiLayout)
        {
            _gameManager = gameManager;
            _resourceManager = resourceManager;
            _ingameUiLayout = ingameUiLayout;
            // The prototype is wired here because it is also a live pool entry. Clones are wired
            // in Update as they are created.
            _notificationPrototype.InitialiseDependencies(gameManager, _resourceManager, _ingameUiLayout);
        }

        private void Start()
        {
            // Kept hidden until Update gives it data, and added to the pool as its first entry.
            _notificationPrototype.gameObject.SetActive(false);
            _notificationLayouts.Add(_notificationPrototype);
        }

        // Checks if we are missing resources on any planet and displays the notifications accordingly.
        private void Update()
        {
            // Rebuilt each frame and maps a need type to the planets that lack it. A planet
            // lacking two resources appears in two lists.
            Dictionary<ResourceType, List<Planet>> resourceToPlanet = new Dictionary<ResourceType, List<Planet>>();
            Dictionary<ServiceType, List<Planet>> serviceToPlanet = new Dictionary<ServiceType, List<Planet>>();

            // We identify the missing resources or services across all planets.
            HashSet<ResourceType> unsatisfiedResourceNeeds;

            foreach (Planet planet in _gameManager.GetSolarSystem().GetPlanets())
            {
                // Only planets whose population is shrinking produce notifications. Unmet needs on
                // stable or growing planets are ignored.
                if (planet.GetPopulationManager().GetPopulationTrend() == PopulationVariationType.LOSING_POPULATION)
                {
                    unsatisfiedResourceNeeds = planet.GetPopulationManager().GetUnsatisfiedResourceNeeds();

                    foreach (ResourceType unsatisfiedResourceNeed in unsatisfiedResourceNeeds)
                    {
                        // Creates the list the first time a need is seen. For example, if two
                        // planets both lack WATER, the result is WATER mapped to both planets,
                        // giving one notification that lists both.
                        if (!resourceToPlanet.TryGetValue(unsatisfiedResourceNeed, out List<Planet> associatedPlanets))
                        {
                            associatedPlanets = new List<Planet>();
                            resourceToPlanet.Add(unsatisfiedResourceNeed, associatedPlanets);
                        }
                        associatedPlanets.Add(planet);
                    }

                    foreach (ServiceType unsatisfiedServiceNeed in planet.GetPopulationManager().GetUnsatisfiedServiceNeeds())
                    {
                        if (!serviceToPlanet.TryGetValue(unsatisfiedServiceNeed, out List<Planet> associatedPlanets))
                        {
                            associatedPlanets = new List<Planet>();
                            serviceToPlanet.Add(unsatisfiedServiceNeed, associatedPlanets);
                        }
                        associatedPlanets.Add(planet);
                    }

                }
            }

            // We display the notifications, based on the number of notifications we need and the number we have.
            int index = 0;
            // Resource notifications fill the pool first, and service notifications continue from
            // the same index, so each slot holds one need. For example, 2 resource needs and 1
            // service need with a pool of 2 use slots 0 and 1, then clone slot 2.
            foreach (KeyValuePair<ResourceType, List<Planet>> resourceToPlanetPair in resourceToPlanet)
            {
                if (index >= _notificationLayouts.Count)
                {
                    // The clone is parented to the panel and wired at once, because SetData below
                    // reads the managers it receives.
                    NotificationLayout notificationLayout = Instantiate(_notificationPrototype, _notificationPanel);
                    notificationLayout.InitialiseDependencies(_gameManager, _resourceManager, _ingameUiLayout);
                    _notificationLayouts.Add(notificationLayout);
                }

                _notificationLayouts[index].gameObject.SetActive(true);
                _notificationLayouts[index].SetData(resourceToPlanetPair.Key, resourceToPlanetPair.Value);
                index++;
            }
            
            foreach (KeyValuePair<ServiceType, List<Planet>> serviceToPlanetPair in serviceToPlanet)
            {
                if (index >= _notificationLayouts.Count)
                {
                    NotificationLayout notificationLayout = Instantiate(_notificationPrototype, _notificationPanel);
                    notificationLayout.InitialiseDependencies(_gameManager, _resourceManager, _ingameUiLayout);
                    _notificationLayouts.Add(notificationLayout);
                }

                _notificationLayouts[index].gameObject.SetActive(true);
                _notificationLayouts[index].SetData(serviceToPlanetPair.Key, serviceToPlanetPair.Value);
                index++;
            }

            // At this point index equals the number of notifications shown, so the background
            // appears only when there is at least one.
            _notificationPanelBackground.gameObject.SetActive(index > 0);

            // If we have notification icons already allocated, we hide them if we don't need to use them.
            while (index < _notificationLayouts.Count)
            {
                // Surplus views stay in the pool so later frames can reuse them without cloning.
                _notificationLayouts[index].gameObject.SetActive(false);
                index++;
            }
        }
    }
}
