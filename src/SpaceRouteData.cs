/*
 * Describes a ship's trade route as an ordered list of stopovers, each with a planet and
 * per-resource amounts to load and unload. The route also holds the cargo being carried, the index
 * of the current stopover, a looping flag and a status. Save writes each planet as its reference,
 * and Load resolves the references back through the solar system, so the planets must exist before
 * a route is loaded. Status changes go through SetStatus so that listeners get an event.
 */
using System.Collections.Generic;
using LorlaNia.UtilityToolbox;
using Ixmezo.Events;
using Ixmezo.Managers;
using Ixmezo.Types;
using Ixmezo.Utilities;
using Newtonsoft.Json;

namespace Ixmezo
{
    public class SpaceRouteData
    {
        public class Stopover
        {
            public Planet _planet;
            public readonly Dictionary<ResourceType, int> _loadedResources = new Dictionary<ResourceType, int>();
            public readonly Dictionary<ResourceType, int> _unloadedResources = new Dictionary<ResourceType, int>();
        }
        
        public enum StopoverStatus
        {
            /// <summary>
            /// Numbering starts at 1, so a status that was never set (0) matches none of the named
            /// values.
            /// </summary>
            PLANNING = 1,
            READY,
            CANCELLED,
            ASSIGNED,
            IS_LAUNCHING,
            IS_FLYING,
        }

        /// <summary>
        /// Index into _stopovers of the stopover last reached. Arrival handling advances it with
        /// wraparound.
        /// </summary>
        public int _currentStopoverIndex = 0;

        private StopoverStatus _status;

        public readonly List<Stopover> _stopovers = new List<Stopover>();

        public ResourceType _spaceshipType;
        public readonly Dictionary<ResourceType, int> _transportedResources = new Dictionary<ResourceType, int>();

        public bool _doesLoop;

        public bool _isEdited;

        /// <summary>
        /// A debug listing with one block per stopover: its planet reference, then its load and
        /// unload amounts as "count x type" lines.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            for (int index = 0; index < _stopovers.Count; index++)
            {
                Stopover stopover = _stopovers[index];
                stringBuilder.AppendLine($"stopover {index}: {stopover._planet.GetPlanetReference()}");
                stringBuilder.AppendLine("_loadedResources");
                foreach (KeyValuePair<ResourceType, int> kvp in stopover._loadedResources)
                {
                    stringBuilder.AppendLine($"{kvp.Value} x {kvp.Key}");
                }
                stringBuilder.AppendLine("_unloadedResources");
                foreach (KeyValuePair<ResourceType, int> kvp in stopover._unloadedResources)
                {
                    stringBuilder.AppendLine($"{kvp.Value} x {kvp.Key}");
                }
            }

            return stringBuilder.ToString();
        }
        
        /// <summary>
        /// Writes the index, status, ship type, cargo, looping flag and each stopover's planet
        /// reference with its amounts; _isEdited is not part of the saved data.
        /// </summary>
        public SaveData.SpaceRouteSaveData Save()
        {
            SaveData.SpaceRouteSaveData saveData = new SaveData.SpaceRouteSaveData();

            saveData._currentStopoverIndex = _currentStopoverIndex;
            saveData._status = _status;
            saveData._spaceshipType = _spaceshipType;
            saveData._transportedResources = _transportedResources;
            saveData._stopOvers = new List<SaveData.SpaceRouteStopOverSaveData>();
            saveData._doesLoop = _doesLoop;
            
            foreach (SpaceRouteData.Stopover stopover in _stopovers)
            {
                SaveData.SpaceRouteStopOverSaveData stopOverSaveData = new SaveData.SpaceRouteStopOverSaveData();

                stopOverSaveData._planetReference = stopover._planet.GetPlanetReference();
                stopOverSaveData._loadedResources = stopover._loadedResources;
                stopOverSaveData._unloadedResources = stopover._unloadedResources;
                
                saveData._stopOvers.Add(stopOverSaveData);
            }
            
            return saveData;
        }

        /// <summary>
        /// Overwrites the scalar fields and the cargo but appends to _stopovers without clearing
        /// it, so it is meant for a fresh route. A stopover whose saved reference matches no planet
        /// gets a null planet.
        /// </summary>
        public void Load(SaveData.SpaceRouteSaveData pendingSpaceRouteSaveData, SolarSystem solarSystem)
        {
            _currentStopoverIndex = pendingSpaceRouteSaveData._currentStopoverIndex;
            _status = pendingSpaceRouteSaveData._status;
            _spaceshipType = pendingSpaceRouteSaveData._spaceshipType;
            _doesLoop = pendingSpaceRouteSaveData._doesLoop;
            
            _transportedResources.Clear();
            ResourceUtilities.AddResources(_transportedResources, pendingSpaceRouteSaveData._transportedResources);
            foreach (SaveData.SpaceRouteStopOverSaveData stopOverSaveData in pendingSpaceRouteSaveData._stopOvers)
            {
                SpaceRouteData.Stopover stopover = new SpaceRouteData.Stopover();

                stopover._planet = solarSystem.GetPlanetByReference(stopOverSaveData._planetReference);
                stopover._loadedResources.Clear();
                ResourceUtilities.AddResources(stopover._loadedResources, stopOverSaveData._loadedResources);
                stopover._unloadedResources.Clear();
                ResourceUtilities.AddResources(stopover._unloadedResources, stopOverSaveData._unloadedResources);
                
                _stopovers.Add(stopover);
            }
        }

        /// <summary>
        /// Raises SpaceRouteDataChangedEvent on every call, even if the status does not change.
        /// </summary>
        public void SetStatus(EventManager eventManager, StopoverStatus newStatus)
        {
            _status = newStatus;
            eventManager.TriggerEvent(new SpaceRouteDataChangedEvent());
        }
        
        public StopoverStatus GetStatus()
        {
            return _status;
        }
    }
}
