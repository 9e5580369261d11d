/*
 * Describes a saved game whose root fields carry the same names as SaveData's, though every nested
 * type belongs to this class. Population fields and CitizenSaveData records sit directly on
 * PlanetSaveData. Buildings carry a HouseData, an employee count and a produced-resource float,
 * and there are no tree, road graph, woodcutter or pollution fields. Citizens name their house and
 * job buildings by long ids of the same type as BuildingSaveData._saveId, and they can carry a
 * TransporterSaveData with its own TransportJobSaveData. Every type is a [Serializable] field
 * holder with no behavior.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Ixmezo.Data;
using Ixmezo.Types;
using Ixmezo.Utilities;

namespace Ixmezo
{
    [Serializable]
    public class SaveDataVersion003
    {
        public string _fileName;
        public string _gameVersion;
        public string _saveName;
        public int _saveVersion;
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
            /// The sun shares the PlanetSaveData shape but is kept outside _planetSaveDatas.
            /// </summary>
            public PlanetSaveData _sunSaveData;
        }

        [Serializable]
        public class PlanetSaveData
        {
            public string _planetReference;
            /// <summary>
            /// One int per ResourceType. By contrast, _displayedResources is a HashSet, which drops
            /// duplicates and keeps no order.
            /// </summary>
            public Dictionary<ResourceType, int> _storedResources;
            public List<BuildingSaveData> _buildingSaveDatas;
            /// <summary>
            /// These population fields sit on the planet itself, where SaveData and
            /// SaveDataVersion004 group them into a PopulationSaveData.
            /// </summary>
            public int _availablePopulationLevel;
            public ProgressionState _planetProgressionState;
            public Dictionary<ResourceType, float> _currentConsumption;
            public List<PopulationNeedData> _populationNeedDatas;
            public Quaternion _planetRotation;
            public Quaternion _planetOrbitRotation;
            /// <summary>
            /// An int stored apart from _citizenSaveDatas; nothing here keeps it equal to that
            /// list's count.
            /// </summary>
            public int _citizenCount;
            public List<VehicleSaveData> _orbitingSpaceships;
            public HashSet<ResourceType> _displayedResources;
            public List<CitizenSaveData> _citizenSaveDatas;
            public List<string> _availableBuildings;
            public CameraSettings _lastCameraSetting;
            /// <summary>
            /// Pending routes sit on the planet, as in SaveData, and use this class's
            /// SpaceRouteSaveData.
            /// </summary>
            public List<SpaceRouteSaveData> _pendingSpaceRoutes;
        }

        [Serializable]
        public class BuildingSaveData
        {
            public Vector3 _buildingPosition;
            public Quaternion _buildingRotation;
            public string _buildingReference;
            public bool _isShutdown;
            
            public ResourceProducerSaveData _resourceProducerSaveData;
            /// <summary>
            /// HouseData is not nested here, unlike SaveDataVersion001, which uses its own
            /// HouseSaveData for this field.
            /// </summary>
            public HouseData _houseSaveData;
            public UpgradableSaveData _upgradableSaveData;
            public MissionLauncherSaveData _missionLauncherSaveData;
            /// <summary>
            /// Kept alongside _maxWorkerSlotCount and _currentWorkerSlotCount, and nothing here
            /// relates the three values.
            /// </summary>
            public int _employeeCount;
            public long _saveId;
            public Quaternion _buildingOrientationRotation;
            public ResourceLocationSaveData _resourceLocationSaveData;
            public LocalJobRequestSaveData _localJobRequestSaveData;
            public int _maxWorkerSlotCount;
            public int _currentWorkerSlotCount;
            /// <summary>
            /// Like the other sub-records, this is a class reference that stays null unless
            /// assigned.
            /// </summary>
            public LandingPadSaveData _landingPadSaveData;
        }

        [Serializable]
        public class ResourceProducerSaveData
        {
            /// <summary>
            /// A single float, where SaveData stores separate consuming and producing maps.
            /// </summary>
            public float _producedResourceValue;
            public Dictionary<ResourceType, int> _inputStorage;
            public Dictionary<ResourceType, int> _outputStorage;
        }
        
        [Serializable]
        public class LandingPadSaveData
        {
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
        public class CitizenSaveData
        {
            /// <summary>
            /// Both building links are long ids matching BuildingSaveData._saveId rather than
            /// object references.
            /// </summary>
            public long _houseBuildingSaveId;
            public long _jobBuildingSaveId;
            public Vector3 _position;
            public Quaternion _rotation;
            /// <summary>
            /// Typed as WorldTime, where SaveDataVersion001 stores the same field as a string.
            /// </summary>
            public WorldTime _arrivalDate;
            /// <summary>
            /// Stays null unless assigned, so only some citizens carry transport state.
            /// </summary>
            public TransporterSaveData _transporterSaveData;
        }

        [Serializable]
        public class TransportJobSaveData
        {
            public ResourceType _resourceType;
            public long _originStorageBuildingId;
            public long _destinationStorageBuildingId;
            /// <summary>
            /// An int, with no range enforced in this class.
            /// </summary>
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
            /// Cargo is one int per ResourceType, unlike the list form in SaveDataVersion001.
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
        /// Flight data, orbit data and a route can all be set at once; this class does not make
        /// them exclusive.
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
