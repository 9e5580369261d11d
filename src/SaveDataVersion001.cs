/*
 * Describes a saved game in a layout distinct from SaveData. Resource storage, route cargo and
 * producer transport jobs are List<ResourceType> values rather than per-type dictionaries.
 * Citizens hang off a HouseSaveData on each building, and unlocked buildings form a list at the
 * root. The root points to a SolarSystemSaveData that holds planets only, with no separate sun
 * field, and each planet nests its buildings and orbiting vehicles. Every type is a [Serializable]
 * field holder with no behavior.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Ixmezo.Types;

namespace Ixmezo
{
    [Serializable]
    public class SaveDataVersion001
    {
        /// <summary>
        /// Stores a path, where SaveData and SaveMetaData store a _fileName.
        /// </summary>
        public string _filePath;
        public string _saveName;
        public int _saveVersion;
        public DateTime _saveDateTime;
        public float _elapsedTime;
        
        public SolarSystemSaveData _solarSystemSaveData;
        /// <summary>
        /// Each unlocked building is a record wrapping one string, whereas SaveData keeps a
        /// List&lt;string&gt; _availableBuildings on each planet.
        /// </summary>
        public List<UnlockedBuildingSaveData> _unlockedBuildingSaveDatas;
        public List<VehicleSaveData> _spaceshipSaveDatas;
        

        [Serializable]
        public class SolarSystemSaveData
        {
            public List<PlanetSaveData> _planetSaveDatas;
        }

        [Serializable]
        public class PlanetSaveData
        {
            public string _planetReference;
            /// <summary>
            /// A List, so order is kept and a ResourceType may repeat. SaveData holds the same
            /// information as a Dictionary with one int per type.
            /// </summary>
            public List<ResourceType> _storedResources;
            public List<BuildingSaveData> _buildingSaveDatas;
            public int _availablePopulationLevel;
            /// <summary>
            /// A Queue keeps first-in, first-out order, so the condition enqueued first is the
            /// first one dequeued.
            /// </summary>
            public Queue<UnlockCondition> _planetUnlockConditions;
            public Dictionary<ResourceType, float> _currentConsumption;
            public Quaternion _planetRotation;
            public Quaternion _planetOrbitRotation;
            /// <summary>
            /// An int stored apart from the HouseSaveData citizen lists; nothing here keeps the two
            /// equal.
            /// </summary>
            public int _citizenCount;
            public List<VehicleSaveData> _orbitingSpaceships;
            public HashSet<ResourceType> _displayedResources;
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
            /// This nested HouseSaveData is separate from the external HouseData type that
            /// SaveDataVersion003 uses for the same field name.
            /// </summary>
            public HouseSaveData _houseSaveData;
            public UpgradableSaveData _upgradableSaveData;
            public MissionLauncherSaveData _missionLauncherSaveData;
            public int _employeeCount;
            public long _saveId;
            public Quaternion _buildingOrientationRotation;
            public ResourceLocationSaveData _resourceLocationSaveData;
        }

        [Serializable]
        public class ResourceProducerSaveData
        {
            public float _producedResourceValue;
            /// <summary>
            /// Both storages are lists of ResourceType rather than dictionaries, so each type can
            /// appear any number of times.
            /// </summary>
            public List<ResourceType> _inputStorage;
            public List<ResourceType> _outputStorage;
            public bool _isBuildingAccordingToTrigger;
            /// <summary>
            /// Transport jobs are stored only as resource types, with no building ids.
            /// </summary>
            public List<ResourceType> _inputTransportJobs;
            public List<ResourceType> _outputTransportJobs;
        }

        [Serializable]
        public class ResourceLocationSaveData
        {
            public Quaternion _localRotation;
        }

        [Serializable]
        public class HouseSaveData
        {
            public int _level;
            public int _maxInhabitantCount;
            public float _timeSinceLastPopulationGrowth;
            public int _inhabitantCount;
            /// <summary>
            /// Nothing here ties _inhabitantCount or _maxInhabitantCount to the length of
            /// _citizenSaveDatas.
            /// </summary>
            public List<CitizenSaveData> _citizenSaveDatas;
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
            /// A long, the same type as BuildingSaveData._saveId, so a citizen names its job
            /// building by id.
            /// </summary>
            public long _jobBuildingSaveId;
            public Vector3 _position;
            public Quaternion _rotation;
            /// <summary>
            /// Kept as a string, so reading it depends on the format it was written in.
            /// SaveDataVersion003 uses WorldTime for this field.
            /// </summary>
            public String _arrivalDate;
        }

        [Serializable]
        public class SpaceRouteStopOverSaveData
        {
            public List<ResourceType> _loadedResources;
            public List<ResourceType> _unloadedResources;
            public string _planetReference;
        }
        
        [Serializable]
        public class SpaceRouteSaveData
        {
            public int _currentStopoverIndex;
            public SpaceRouteData.StopoverStatus _status;
            public ResourceType _spaceshipType;
            public List<ResourceType> _transportedResources;
            /// <summary>
            /// An extra list that the SpaceRouteSaveData of the other layouts does not have.
            /// </summary>
            public List<ResourceType> _transportedJobResources;
            public List<SpaceRouteStopOverSaveData> _stopOvers;
        }

        [Serializable]
        public class MissionLauncherSaveData
        {
            /// <summary>
            /// Here pending routes live on the mission launcher, while SaveData keeps them on
            /// PlanetSaveData.
            /// </summary>
            public List<SpaceRouteSaveData> _pendingSpaceRoutes;
            public SpaceRouteSaveData _spaceRouteData;
            public List<ResourceType> _suspendedResourceTransports; 
        }

        [Serializable]
        public class UnlockedBuildingSaveData
        {
            public string _buildingReference;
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
        /// Same field names as the other layouts' VehicleSaveData, but it nests this class's
        /// list-based SpaceRouteSaveData.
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
    }
}
