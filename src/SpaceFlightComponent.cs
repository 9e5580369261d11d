/*
 * Flies a vehicle toward a destination planet and settles what happens when it arrives. Launch
 * eases the speed up with a tween and then detaches the vehicle from its parent. Update flies
 * straight ahead while the ship accelerates, then steers toward the target at a limited turn rate.
 * Inside the planet's radius plus 5 units, the ship stops its engine, leaves the game manager's
 * spaceship list and drops its cargo. It is then either handed to the least busy landing pad or
 * left in orbit. InitialiseDependencies, SetSpeed and SetDestination must be called before Launch,
 * and Load resumes a flight already at cruising speed.
 */
using Ixmezo.Buildings;
using System;
using System.Collections.Generic;
using LorlaNia.UtilityToolbox;
using DG.Tweening;
using Ixmezo.Events;
using Ixmezo.Managers;
using Ixmezo.Types;
using Ixmezo.Utilities;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.Localization.Tables;
using UnityEngine.Assertions;

namespace Ixmezo
{
    [RequireComponent(typeof(VehicleComponent))]
    public class SpaceFlightComponent : MonoBehaviour
    {
        /// <summary>
        /// Gates all movement in Update; it is set by Launch or Load and never cleared here,
        /// because the component destroys itself on arrival.
        /// </summary>
        private bool _isLaunched;

        private float _speed;

        private Planet _currentDestination;

        private GameManager _gameManager;

        private VehicleComponent _vehicleComponent;

        private EventManager _eventManager;
        
        
        private void Start()
        {
            _vehicleComponent = GetComponent<VehicleComponent>();
        }

        /// <summary>
        /// The speed actually flown. Launch's tween ramps it from 0 up to _speed, and Update only
        /// starts steering once it reaches that value.
        /// </summary>
        private float _currentSpeed;

        public void InitialiseDependencies(GameManager gameManager, EventManager eventManager)
        {
            _gameManager = gameManager;
            _eventManager = eventManager;
        }

        public void SetSpeed(float speed)
        {
            _speed = speed;
        }

        public void SetDestination(Planet planet)
        {
            _currentDestination = planet;
        }

        public void Launch()
        {
            // A ship can be launched only once.
            Assert.IsFalse(_isLaunched);

            _isLaunched = true;
            _currentSpeed = 0;
            // SetUpdate(false) keeps the tween on scaled time, so changing the time scale also
            // slows or pauses the take-off. The cubic ease-in starts slowly and ends at _speed
            // after Config.SPACESHIP_TAKING_OFF_DURATION. Only then is the vehicle unparented, so
            // it stops following whatever it sat on and moves in world space.
            DOTween.Sequence()
                .SetUpdate(false)
                .Append(DOTween.To(() => _currentSpeed,
                                x => _currentSpeed = x,
                                _speed,
                                Config.SPACESHIP_TAKING_OFF_DURATION)
                                    .SetEase(Ease.InCubic)
                       )
                .AppendCallback(() => transform.SetParent(null));
        }

        private void Update()
        {
            if (_isLaunched)
            {
                Vector3 currentDestinationPosition = _currentDestination.transform.position;
                Vector3 toCurrentDestinationVector = currentDestinationPosition - transform.position;
                Vector3 currentDirection = transform.forward;

                // The arrival test uses the destination radius plus a 5-unit margin. For example,
                // with a radius of 20, the ship counts as arrived once it is 25 units or less from
                // the planet's center.
                if (toCurrentDestinationVector.magnitude > _currentDestination._radius + 5)
                {
                    Vector3 currentPosition = transform.position;

                    // Steering waits for the ramp to finish. The >= test works because the tween
                    // ends exactly on _speed.
                    if (_currentSpeed >= _speed)
                    {
                        const float c_turningSpeed = 10; //in degree per second

                        Vector3 idealNewPosition;

                        Vector3 directionToDestination = toCurrentDestinationVector.normalized;
                        float angle = Vector3.Angle(currentDirection, directionToDestination);
                        // The rate is the fraction of the remaining angle to cover per second,
                        // which caps turning at about 10 degrees per second. For example, 40
                        // degrees off course gives a rate of 0.25; at deltaTime 0.02, Slerp covers
                        // 0.5% of the gap, or 0.2 degrees. If the ship is already aligned, the
                        // angle is 0 and the rate is infinite, which Slerp clamps to 1.
                        float rate = c_turningSpeed / angle;
                        float rateThisFrame = rate * Time.deltaTime;
                        Vector3 newIdealDirection = Vector3.Slerp(currentDirection, directionToDestination, rateThisFrame);

                        newIdealDirection.Normalize();
                        // Steps _currentSpeed * deltaTime along the new heading. The heading is
                        // normalized first so the step length does not depend on Slerp's output
                        // length.
                        idealNewPosition = currentPosition + newIdealDirection * (_currentSpeed * Time.deltaTime);

                        // update position and rotation
                        transform.LookAt(idealNewPosition);

                        // These lines appear only in the editor's Scene view: blue for the current
                        // heading, yellow for the direct line, magenta for the chosen heading and
                        // green for the destination's up axis.
                        Debug.DrawLine(currentPosition, currentPosition + currentDirection * 10, Color.blue);
                        Debug.DrawLine(currentPosition, currentPosition + directionToDestination * 10, Color.yellow);
                        Debug.DrawLine(currentPosition, currentPosition + newIdealDirection * 10, Color.magenta);
                        Debug.DrawLine(currentDestinationPosition, currentDestinationPosition + _currentDestination.transform.up * 10, Color.green);

                        currentPosition = idealNewPosition;
                        transform.position = currentPosition;
                    }
                    else // accelerate
                    {
                        // While still accelerating, the ship keeps moving along its own forward
                        // axis without steering.
                        transform.Translate(Vector3.forward * (_currentSpeed * Time.deltaTime), Space.Self);
                    }
                }
                else // arrival on the planet
                {
                    _vehicleComponent.StopEngine();

                    // If the player has this vehicle selected, the selection moves to the planet
                    // it has just reached.
                    if (_gameManager.GetSelectedVehicle() != null && _gameManager.GetSelectedVehicle().gameObject == gameObject)
                    {
                        _gameManager.SetSelectedPlanet(_currentDestination);
                    }

                    _gameManager.RemoveSpaceship(_vehicleComponent);
                    // Destroy on a component takes effect after the current update, so the rest of
                    // this arrival code still runs this frame. No later Update reaches it, so
                    // arrival is handled only once.
                    Destroy(this);

                    bool staysInOrbit = true;
                    
                    // Ships that are not one-shot follow a space route.
                    if (!_vehicleComponent.GetIsOneShotSpaceship())
                    {
                        SpaceRouteData spaceRouteData = _vehicleComponent.GetSpaceRoute();

                        // The stopover index wraps around. For example, with 3 stopovers and the
                        // current index at 2, the next index is 0.
                        int nextStopoverIndex = (spaceRouteData._currentStopoverIndex + 1) % spaceRouteData._stopovers.Count; 
                        // Arriving at the next stopover advances the index and unloads only the
                        // amounts that stopover lists. Otherwise the ship must be at its current
                        // stopover, which the assertion checks, and nothing is unloaded here.
                        if (_currentDestination == spaceRouteData._stopovers[nextStopoverIndex]._planet)
                        {
                            spaceRouteData._currentStopoverIndex = nextStopoverIndex;
                            SpaceRouteData.Stopover currentStopover = spaceRouteData._stopovers[spaceRouteData._currentStopoverIndex];

                            Dictionary<ResourceType, int> resourcesToUnload = currentStopover._unloadedResources;
                            
                            ResourceUtilities.TransferResources(spaceRouteData._transportedResources,
                                _currentDestination.GetStoredResources(),
                                resourcesToUnload);
                            
                            ResourceUtilities.ClearEmptyEntries(spaceRouteData._transportedResources);
                        }
                        else
                        {
                            Assert.AreEqual(spaceRouteData._stopovers[spaceRouteData._currentStopoverIndex]._planet, _currentDestination);
                        }

                        // A cancelled route keeps its status. Any other route returns to ASSIGNED,
                        // and SetStatus raises a change event.
                        bool isCancelled = spaceRouteData.GetStatus() == SpaceRouteData.StopoverStatus.CANCELLED;
                        if (!isCancelled)
                        {
                            spaceRouteData.SetStatus(_eventManager, SpaceRouteData.StopoverStatus.ASSIGNED);
                        }

                        // Chooses the pad with the fewest ships waiting for recovery. Only
                        // strictly smaller counts replace the choice, so ties keep the earliest
                        // pad; for example, counts 2, 1, 1 pick the second pad.
                        List<BuildingComponent> landingPads = _currentDestination.GetBuildingsOfType(BuildingType.SPACESHIP_LANDING_PAD);
                        if (landingPads.Count > 0)
                        {
                            LandingPadComponent selectedLandingPad = landingPads[0].GetComponent<LandingPadComponent>();
                            int minimumSpaceshipsToRecover = selectedLandingPad.GetSpaceshipsToRecover().Count;
                            
                            foreach (BuildingComponent landingPad in landingPads)
                            {
                                LandingPadComponent landingPadComponent = landingPad.GetComponent<LandingPadComponent>();
                                int spaceshipsToRecover = landingPadComponent.GetSpaceshipsToRecover().Count;
                                if (spaceshipsToRecover < minimumSpaceshipsToRecover)
                                {
                                    selectedLandingPad = landingPadComponent;
                                    minimumSpaceshipsToRecover = spaceshipsToRecover;
                                }
                            }
                            
                            // The pad receives only the vehicle type, and this game object is
                            // destroyed at the end of the method.
                            selectedLandingPad.RecoverSpaceship(_vehicleComponent.GetVehicleType());

                            _currentDestination.UpdateDisplayedResources();

                            // The ship was handed to a landing pad, so its game object is destroyed
                            // below instead of staying in orbit.
                            staysInOrbit = false;

                            // Whether the route continues depends on a trade route planner being
                            // on this planet. With one, the route is queued again if it loops or
                            // has stopovers after the current index: with 3 stopovers, index 1
                            // continues, while index 2 ends unless the route loops. Without a
                            // planner, the recovery is only logged.
                            BuildingComponent tradeRoutePlannerBuildingComponent = _currentDestination.GetBuilding(BuildingType.TRADE_ROUTE_PLANNER);
                            if (!isCancelled)
                            {
                                if (tradeRoutePlannerBuildingComponent != null)
                                {
                                    if (spaceRouteData._doesLoop ||
                                        spaceRouteData._currentStopoverIndex + 1 < spaceRouteData._stopovers.Count)
                                    {
                                        _currentDestination.QueueSpaceRoute(spaceRouteData);
                                    }
                                }
                                else
                                {
                                    _eventManager.TriggerEvent(new MessageLogEvent(new LocalizedString(
                                            LocalisationManager.LOG_TEXTS_LOCALISATION_TABLE_REFERENCE,
                                            "LOG_SHIP_HAS_BEEN_RECOVERED")
                                        .Add("_planetName",
                                            new StringVariable { Value = _currentDestination.GetPlanetName() }),
                                        true,
                                        false));
                                }
                            }
                            else
                            {
                                // A cancelled route is never queued again; its end is only logged.
                                _eventManager.TriggerEvent(new MessageLogEvent(new LocalizedString(
                                            LocalisationManager.LOG_TEXTS_LOCALISATION_TABLE_REFERENCE,
                                            "LOG_SPACE_ROUTE_HAS_BEEN_CANCELLED")
                                        .Add("_planetName",
                                            new StringVariable { Value = _currentDestination.GetPlanetName() }),
                                    true,
                                    false));
                            }
                        }
                        else
                        {
                            // Without a landing pad, the arrival is logged and the ship stays in
                            // orbit.
                            _eventManager.TriggerEvent(new MessageLogEvent(new LocalizedString(
                                    LocalisationManager.LOG_TEXTS_LOCALISATION_TABLE_REFERENCE,
                                    "LOG_LANDING_PAD_MISSING")
                                .Add("_planetName",
                                    new StringVariable { Value = _currentDestination.GetPlanetName() }),
                                true,
                                false));
                            
                            // A copy of the whole cargo is passed as the amounts to move, so
                            // everything carried is offered to the planet, and the amounts
                            // argument is a different dictionary from the source.
                            ResourceUtilities.TransferResources(spaceRouteData._transportedResources,
                                _currentDestination.GetStoredResources(),
                               new Dictionary<ResourceType, int>(spaceRouteData._transportedResources));
                        }
                    }
                    else
                    {
                        // One-shot ships add their full cargo to the planet's storage without
                        // going through stopovers, and they stay in orbit.
                        SpaceRouteData spaceRouteData = _vehicleComponent.GetSpaceRoute();
                        ResourceUtilities.AddResources(_currentDestination.GetStoredResources(), spaceRouteData._transportedResources);
                        _currentDestination.UpdateDisplayedResources();
                    }
                    
                    // Ships not handed to a pad join the planet's orbiting ships; ships that were
                    // handed over have their whole game object destroyed.
                    if (staysInOrbit)
                    {
                        _currentDestination.AddOrbitingSpaceships(_vehicleComponent);
                    }
                    else
                    {
                        Destroy(gameObject);
                    }
                }
            }
        }

        /// <summary>
        /// Only the cruising speed and the destination reference are saved; position and heading
        /// are not part of this data.
        /// </summary>
        public SaveData.FlightSaveData Save()
        {
            SaveData.FlightSaveData flightSaveData = new SaveData.FlightSaveData();
            flightSaveData._speed = _speed;
            flightSaveData._planetReference = _currentDestination.GetPlanetReference();
            
            return flightSaveData;
        }
        
        /// <summary>
        /// Resumes a flight in progress with the current speed already at cruising speed, so Update
        /// steers at once with no take-off tween and no unparenting. The vehicle component is
        /// fetched here because Start may not have run yet. An unknown planet reference leaves the
        /// destination null.
        /// </summary>
        public void Load(SaveData.FlightSaveData flightSaveData, SolarSystem solarSystem)
        {
            _isLaunched = true;
            _speed = flightSaveData._speed;
            SetDestination(solarSystem.GetPlanetByReference(flightSaveData._planetReference));
            _currentSpeed = _speed;
            
            _vehicleComponent = GetComponent<VehicleComponent>();
            _vehicleComponent.StartEngine();
        }
    }
}
