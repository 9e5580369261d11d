/*
 * Holds a whole saved game as a tree of plain [Serializable] classes with public fields and no
 * behavior. The root carries the save's header, timing and game-wide progress. SolarSystemSaveData
 * holds the planets plus the sun, and each planet nests its buildings, orbiting vehicles, pending
 * routes, population, trees and road graph. Each building carries its own sub-records, such as
 * producer, upgrade, launcher, landing pad and woodcutter data. These nested classes are separate
 * types from the same-named classes inside SaveDataVersion003 and SaveDataVersion004, so an
 * instance of one cannot be assigned to a field typed with the other.
 */
using System;
using System.Collections.Generic;
using Ixmezo.Data;
using Ixmezo.Types;
using UnityEngine;

namespace Ixmezo
{
    [Serializable]
    public class SaveData
    {
        /// <summary>
        /// These header fields line up with SaveMetaData, which calls the elapsed time
        /// _gameElapsedTime instead of _elapsedTime and adds a _populationCount that has no
        /// counterpart here.
        /// </summary>
        public string _fileName;
        public string _gameVersion;
        public string _saveName;
        /// <summary>
        /// A plain int with no initializer, so an instance made with new holds 0 until a value is
        /// assigned.
        /// </summary>
        public int _saveVersion;
        /// <summary>
        /// DateTime is a value type, so an unset value is DateTime.MinValue rather than null.
        /// </summary>
        public DateTime _saveDateTime;
        public float _elapsedTime;

        public SolarSystemSaveData _solarSystemSaveData;
        /// <summary>
        /// Vehicles appear both here at the root and in each planet's _orbitingSpaceships, and both
        /// lists use the same VehicleSaveData shape.
        /// </summary>
        public List<VehicleSaveData> _spaceshipSaveDatas;
        public ProgressionState _empireProgressionState;
        public int _takeOffCount;
        /// <summary>
        /// A List keeps insertion order and accepts the same ResourceType more than once.
        /// </summary>
        public List<ResourceType> _unlockedResource;
        public AudioManagerSaveData _audioManagerState;
        public List<TutorialData> _tutorialSaveData;
        public string _selectedPlanetName;
        

        /// <summary>
        /// The sun uses the same PlanetSaveData shape as the planets but sits in its own field
        /// rather than in _planetSaveDatas.
        /// </summary>
        [Serializable]
        public class SolarSystemSaveData
        {
            public List<PlanetSaveData> _planetSaveDatas;
            public PlanetSaveData _sunSaveData;
        }

        [Serializable]
        public class PlanetSaveData
        {
            public string _planetReference;
            /// <summary>
            /// A Dictionary holds at most one int per ResourceType. By contrast,
            /// _displayedResources is a HashSet, which drops duplicates and keeps no order.
            /// </summary>
            public Dictionary<ResourceType, int> _storedResources;
            public List<BuildingSaveData> _buildingSaveDatas;
            /// <summary>
            /// Quaternion is a Unity struct, so an unassigned rotation is all zeros, which is not
            /// the identity rotation.
            /// </summary>
            public Quaternion _planetRotation;
            public Quaternion _planetOrbitRotation;
            public List<VehicleSaveData> _orbitingSpaceships;
            public HashSet<ResourceType> _displayedResources;
            public List<string> _availableBuildings;
            public CameraSettings _lastCameraSetting;
            public List<SpaceRouteSaveData> _pendingSpaceRoutes;
            public PopulationSaveData _populationSaveData;
            public float _pollutionValue;
            /// <summary>
            /// This list uses the same TreeSaveData type as WoodcutterSaveData._treesSaveData, so a
            /// tree record has one shape whether it hangs off a planet or a woodcutter.
            /// </summary>
            public List<TreeSaveData> _orphanTrees;
            public NavigationGraphSaveData _navigationGraph;
        }
        
        /// <summary>
        /// Groups the population fields that SaveDataVersion003.PlanetSaveData keeps directly on
        /// the planet. Citizens are a List of CitizenData here rather than that layout's
        /// CitizenSaveData records.
        /// </summary>
        [Serializable]
        public class PopulationSaveData
        {
            public int _availablePopulationLevel;
            public ProgressionState _planetProgressionState;
            public Dictionary<ResourceType, float> _currentConsumption;
            public List<PopulationNeedData> _populationNeedDatas;
            public List<CitizenData> _population;
        }

        /// <summary>
        /// The sub-record fields are class references that stay null unless assigned, so one
        /// BuildingSaveData type can describe buildings that carry only some of them.
        /// </summary>
        [Serializable]
        public class BuildingSaveData
        {
            public Vector3 _buildingPosition;
            public Quaternion _buildingRotation;
            public string _buildingReference;
            public bool _isShutdown;
            
            public ResourceProducerSaveData _resourceProducerSaveData;
            public UpgradableSaveData _upgradableSaveData;
            public MissionLauncherSaveData _missionLauncherSaveData;
            /// <summary>
            /// Stored as a long. TransportJobSaveData holds its origin and destination building ids
            /// as longs of the same type, not as object references.
            /// </summary>
            public long _saveId;
            public Quaternion _buildingOrientationRotation;
            public ResourceLocationSaveData _resourceLocationSaveData;
            public LocalJobRequestSaveData _localJobRequestSaveData;
            /// <summary>
            /// Two independent ints; nothing in this class keeps _currentWorkerSlotCount within
            /// _maxWorkerSlotCount.
            /// </summary>
            public int _maxWorkerSlotCount;
            public int _currentWorkerSlotCount;
            public LandingPadSaveData _landingPadSaveData;
            public WoodcutterSaveData _woodcutterSaveData;
            public float _currentPollution;
        }

        /// <summary>
        /// Float rate maps sit beside the int storage maps, whereas SaveDataVersion004 keeps a
        /// single float _producedResourceValue in this record.
        /// </summary>
        [Serializable]
        public class ResourceProducerSaveData
        {
            public Dictionary<ResourceType, int> _inputStorage;
            public Dictionary<ResourceType, int> _outputStorage;
            
            public Dictionary<ResourceType, float> _consumingResources;
            public Dictionary<ResourceType, float> _producingResources;
        }
        
        [Serializable]
        public class NavigationGraphSaveData
        {
            /// <summary>
            /// Each entry pairs a Vector3Int with a list of nodes. A List of Tuple, unlike a
            /// Dictionary, does not stop the same Vector3Int from appearing twice, and Tuple items
            /// are read through Item1 and Item2.
            /// </summary>
            public List<Tuple<Vector3Int, List<RoadNodeSaveData>>> _roadNodes;
            /// <summary>
            /// Each road is a pair of ints, the same type as RoadNodeSaveData._roadNodeId.
            /// </summary>
            public List<Tuple<int, int>> _uniqueRoads;
        }
        
        [Serializable]
        public class RoadNodeSaveData
        {
            public int _roadNodeId;
            public Vector3 _localPosition;
            /// <summary>
            /// Neighbors are stored as int ids rather than node references, so every node record
            /// stands alone when serialized.
            /// </summary>
            public List<int> _neighborNodesIds;
            public bool _isBuildingLocation;
        }
        
        [Serializable]
        public class TreeSaveData
        {
            public bool _isPlanted;
            /// <summary>
            /// No relation between _size and _maxSize is enforced here.
            /// </summary>
            public float _size;
            public float _maxSize;
            public Vector3 _localPosition;
            public Quaternion _localRotation;
        }
        
        [Serializable]
        public class WoodcutterSaveData
        {
            public List<TreeSaveData> _treesSaveData;
        }
        
        [Serializable]
        public class LandingPadSaveData
        {
            /// <summary>
            /// A List, so order is kept and the same ResourceType can appear several times.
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
            /// <summary>
            /// Both buildings are named by long ids rather than by references to BuildingSaveData.
            /// </summary>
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
        /// MissionLauncherSaveData, and VehicleSaveData._spaceRouteSaveData, so a change to it
        /// alters all four places.
        /// </summary>
        [Serializable]
        public class SpaceRouteSaveData
        {
            public int _currentStopoverIndex;
            public SpaceRouteData.StopoverStatus _status;
            public ResourceType _spaceshipType;
            public Dictionary<ResourceType, int> _transportedResources;
            public List<SpaceRouteStopOverSaveData> _stopOvers;
            public bool _doesLoop;
        }

        [Serializable]
        public class MissionLauncherSaveData
        {
            public Dictionary<ResourceType, int> _inputStorage;
            public Dictionary<ResourceType, int> _outputStorage;
            /// <summary>
            /// Holds two separate route records, and either one may be null.
            /// </summary>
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
        /// A vehicle record can hold flight data, orbit data and a route at the same time; nothing
        /// in this class makes them exclusive.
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
