/*
 * Describes a saved game whose root and most nested types match SaveData by name and type,
 * including PopulationSaveData and _pollutionValue on each planet. Unlike SaveData, planets here
 * have no _orphanTrees or _navigationGraph, and buildings have no _woodcutterSaveData or
 * _currentPollution. Its ResourceProducerSaveData also keeps one _producedResourceValue float
 * instead of consuming and producing rate maps. Unlike SaveDataVersion003, population data moves
 * from the planet into PopulationSaveData, and buildings drop the house record and the employee
 * count. Every type is a [Serializable] field holder with no behavior and is distinct from its
 * SaveData namesake.
 */
using System;
using System.Collections.Generic;
using Ixmezo.Data;
using Ixmezo.Types;
using UnityEngine;

namespace Ixmezo
{
    [Serializable]
    public class SaveDataVersion004
    {
        public string _fileName;
        public string _gameVersion;
        public string _saveName;
        /// <summary>
        /// A plain int that defaults to 0 when an instance is created with new and not filled in.
        /// </summary>
        public int _saveVersion;
        /// <summary>
        /// DateTime is a value type, so an unset value is DateTime.MinValue rather than null.
        /// </summary>
        public DateTime _saveDateTime;
        public float _elapsedTime;
        public SolarSystemSaveData _solarSystemSaveData;
        public List<VehicleSaveData> _spaceshipSaveDatas;
        public ProgressionState _empireProgressionState;
        public int _takeOffCount;
        public List<ResourceType> _unlockedResource;
        public AudioManagerSaveData _audioManagerState;
        public List<TutorialData> _tutorialSaveData;
        public string _selectedPlanetName;

        [Serializable]
        public class SolarSystemSaveData
        {
            public List<PlanetSaveData> _planetSaveDatas;
            /// <summary>
            /// The sun shares the PlanetSaveData shape but sits in its own field, outside
            /// _planetSaveDatas.
            /// </summary>
            public PlanetSaveData _sunSaveData;
        }

        [Serializable]
        public class PlanetSaveData
        {
            public string _planetReference;
            /// <summary>
            /// A Dictionary gives at most one int per ResourceType.
            /// </summary>
            public Dictionary<ResourceType, int> _storedResources;
            public List<BuildingSaveData> _buildingSaveDatas;
            /// <summary>
            /// Quaternion is a Unity struct, so an unassigned rotation is all zeros rather than the
            /// identity rotation.
            /// </summary>
            public Quaternion _planetRotation;
            public Quaternion _planetOrbitRotation;
            public List<VehicleSaveData> _orbitingSpaceships;
            public HashSet<ResourceType> _displayedResources;
            public List<string> _availableBuildings;
            public CameraSettings _lastCameraSetting;
            public List<SpaceRouteSaveData> _pendingSpaceRoutes;
            /// <summary>
            /// A class reference that stays null unless assigned; it holds what SaveDataVersion003
            /// spreads across the planet's own fields.
            /// </summary>
            public PopulationSaveData _populationSaveData;
            /// <summary>
            /// A plain float with no range enforced here. Buildings in this layout have no
            /// pollution field of their own.
            /// </summary>
            public float _pollutionValue;
        }
        
        [Serializable]
        public class PopulationSaveData
        {
            public int _availablePopulationLevel;
            public ProgressionState _planetProgressionState;
            public Dictionary<ResourceType, float> _currentConsumption;
            public List<PopulationNeedData> _populationNeedDatas;
            /// <summary>
            /// Citizens are the external CitizenData type, so this layout has no nested
            /// CitizenSaveData.
            /// </summary>
            public List<CitizenData> _population;
        }

        [Serializable]
        public class BuildingSaveData
        {
            public Vector3 _buildingPosition;
            public Quaternion _buildingRotation;
            public string _buildingReference;
            public bool _isShutdown;
            
            /// <summary>
            /// Each sub-record is a class reference that stays null unless assigned.
            /// </summary>
            public ResourceProducerSaveData _resourceProducerSaveData;
            public UpgradableSaveData _upgradableSaveData;
            public MissionLauncherSaveData _missionLauncherSaveData;
            /// <summary>
            /// A long id. TransportJobSaveData names its origin and destination buildings with ids
            /// of the same type.
            /// </summary>
            public long _saveId;
            public Quaternion _buildingOrientationRotation;
            public ResourceLocationSaveData _resourceLocationSaveData;
            public LocalJobRequestSaveData _localJobRequestSaveData;
            /// <summary>
            /// Two independent ints; nothing here keeps the current count within the maximum.
            /// </summary>
            public int _maxWorkerSlotCount;
            public int _currentWorkerSlotCount;
            public LandingPadSaveData _landingPadSaveData;
        }

        [Serializable]
        public class ResourceProducerSaveData
        {
            /// <summary>
            /// One float, where SaveData replaces it with separate consuming and producing maps.
            /// </summary>
            public float _producedResourceValue;
            public Dictionary<ResourceType, int> _inputStorage;
            public Dictionary<ResourceType, int> _outputStorage;
        }
        
        [Serializable]
        public class LandingPadSaveData
        {
            /// <summary>
            /// A List, so order is kept and a ResourceType may appear more than once.
            /// </summary>
            public List<ResourceType> _spaceshipsToRecover;
            public float _recoverProgressValue;
            public Dictionary<ResourceType, int> _outputStorage;
        }
        
        [Serializable]
        public class LocalJobRequestSaveData
        {
            public List<ResourceType> _requestedResources;
        }

        [Serializable]
        public class ResourceLocationSaveData
        {
            public Quaternion _localRotation;
        }

        [Serializable]
        public class UpgradableSaveData
        {
            public int _currentLevel;
        }

        [Serializable]
        public class TransportJobSaveData
        {
            public ResourceType _resourceType;
            public long _originStorageBuildingId;
            public long _destinationStorageBuildingId;
            public int _maxValue;
        }

        [Serializable]
        public class TransporterSaveData
        {
            public Dictionary<ResourceType, int> _transportedResource;
            public TransportJobSaveData _transportJobSaveData;
        }

        [Serializable]
        public class SpaceRouteStopOverSaveData
        {
            public Dictionary<ResourceType, int> _loadedResources;
            public Dictionary<ResourceType, int> _unloadedResources;
            public string _planetReference;
        }
        
        /// <summary>
        /// This one type serves PlanetSaveData._pendingSpaceRoutes, both route fields of
        /// MissionLauncherSaveData, and VehicleSaveData._spaceRouteSaveData.
        /// </summary>
        [Serializable]
        public class SpaceRouteSaveData
        {
            public int _currentStopoverIndex;
            public SpaceRouteData.StopoverStatus _status;
            public ResourceType _spaceshipType;
            /// <summary>
            /// Cargo is one int per ResourceType.
            /// </summary>
            public Dictionary<ResourceType, int> _transportedResources;
            public List<SpaceRouteStopOverSaveData> _stopOvers;
            public bool _doesLoop;
        }

        [Serializable]
        public class MissionLauncherSaveData
        {
            public Dictionary<ResourceType, int> _inputStorage;
            public Dictionary<ResourceType, int> _outputStorage;
            public SpaceRouteSaveData _vehicleSpaceRoute;
            /// <summary>
            /// A separate route record from _vehicleSpaceRoute, and either one may be null.
            /// </summary>
            public SpaceRouteSaveData _launchingSpaceRouteData;
        }

        [Serializable]
        public class FlightSaveData
        {
            public float _speed;
            public string _planetReference;
        }

        [Serializable]
        public class OrbitSaveData
        {
            public Quaternion _rotation;
        }

        /// <summary>
        /// A vehicle can carry flight data, orbit data and a route at once; nothing here makes them
        /// exclusive.
        /// </summary>
        [Serializable]
        public class VehicleSaveData
        {
            public Vector3 _position;
            public Quaternion _rotation;
            public ResourceType _vehicleType;
            public FlightSaveData _flightSaveData;
            public OrbitSaveData _orbitSaveData;
            public SpaceRouteSaveData _spaceRouteSaveData;
        }

        [Serializable]
        public class AudioManagerSaveData
        {
            /// <summary>
            /// Keyed by string, so each key maps to exactly one MusicChannel.MusicState.
            /// </summary>
            public Dictionary<string, MusicChannel.MusicState> _currentMusicStates;
        }
    }
}
