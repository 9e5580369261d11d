using System.Collections.Generic;
using Ixmezo.Citizens;
using Ixmezo.Types;
using Ixmezo.Utilities;
using UnityEngine;
using UnityEngine.Assertions;

namespace Ixmezo.Buildings
{
    /// <summary>
    /// Turns the inputs of its input storage into outputs in its output storage at a daily rate,
    /// scaled by the building's efficiency, and asks the planet to carry the outputs away.
    /// </summary>
    public class ResourceProducerComponent : MonoBehaviour, LoadBalanceable
    {
        /// <summary>
        /// What one production makes: _inputs become _outputs, _productionEachDay times a day.
        /// The Ui layouts fill the stock lists themselves when they need them; null means no
        /// shortfall is shown.
        /// </summary>
        public class ProductionData
        {
            public Dictionary<ResourceType, int> _inputs;
            public Dictionary<ResourceType, int> _outputs;
            public float _productionEachDay;
            public List<ResourceType> _hasInputStock;
            public List<ResourceType> _hasOutputStorage;
        }

        Dictionary<ResourceType, int> _inputs = new Dictionary<ResourceType, int>();
        Dictionary<ResourceType, int> _outputs = new Dictionary<ResourceType, int>();
        float _productionEachDay;
        int _maxStorage;

        /// <summary>
        /// Fractional buffers: inputs already taken out of storage but not used yet, and outputs
        /// made but not yet a whole unit.
        /// </summary>
        readonly Dictionary<ResourceType, float> _consumingResources = new Dictionary<ResourceType, float>();
        readonly Dictionary<ResourceType, float> _producingResources = new Dictionary<ResourceType, float>();

        InputStorageComponent _inputStorage;
        OutputStorageComponent _outputStorage;

        BuildingComponent _buildingComponent;
        WoodcutterComponent _woodcutterComponent;

        bool _isBuilt = false;

        void Awake()
        {
            _buildingComponent = GetComponent<BuildingComponent>();
            _woodcutterComponent = GetComponent<WoodcutterComponent>();
        }

        /// <summary>
        /// Columns read: 7 inputs, 8 outputs (both "[RESOURCE:n]" lists, empty for none), 9
        /// productions each day, 10 max output storage. A bad number or resource name throws.
        /// </summary>
        public void InitialiseData(string[] buildingDataColumn)
        {
            string producerInputs = buildingDataColumn[(int) BuildingDataColumnType.PRODUCER_INPUT];
            string producerOutputs = buildingDataColumn[(int) BuildingDataColumnType.PRODUCER_OUTPUT];
            string producerRate = buildingDataColumn[(int) BuildingDataColumnType.PRODUCER_RATE];
            string producerStorage = buildingDataColumn[(int) BuildingDataColumnType.PRODUCER_STORAGE];

            _inputs = ResourceUtilities.GetResources(producerInputs);
            _outputs = ResourceUtilities.GetResources(producerOutputs);

            _productionEachDay = 0;
            if (!string.IsNullOrWhiteSpace(producerRate))
            {
                _productionEachDay = float.Parse(producerRate);
            }

            _maxStorage = 0;
            if (!string.IsNullOrWhiteSpace(producerStorage))
            {
                _maxStorage = int.Parse(producerStorage);
            }
        }

        /// <summary>
        /// Called once the building is placed: uses the storages the object already carries, or
        /// adds them.
        /// </summary>
        public void InitialiseComponents()
        {
            if (!TryGetComponent(out _inputStorage))
            {
                _inputStorage = gameObject.AddComponent<InputStorageComponent>();
            }

            if (!TryGetComponent(out _outputStorage))
            {
                _outputStorage = gameObject.AddComponent<OutputStorageComponent>();
            }

            AddMissingEntries();
        }

        public void Build()
        {
            Assert.IsNotNull(_inputStorage, name + " was built before InitialiseComponents");
            Assert.IsNotNull(_outputStorage, name + " was built before InitialiseComponents");

            _isBuilt = true;
        }

        /// <summary>
        /// Output stock is offered to transport whenever the building stands, even shut down, so
        /// it can still be emptied. Production runs only while staffed and not full.
        /// </summary>
        public void BalancedUpdate(float timeSinceLastUpdate)
        {
            if (!_isBuilt || !_buildingComponent.GetIsBuilt())
                return;

            Planet currentPlanet = _buildingComponent.GetCurrentPlanet();

            bool isStaffed = _buildingComponent.GetMaxWorkerSlotCount() <= 0 || _buildingComponent.GetWorkerCount() > 0;
            if (!_buildingComponent.GetIsShutdown() && isStaffed)
            {
                RequestInputs();

                if (ResourceUtilities.GetStorageCount(_outputStorage) < _maxStorage)
                {
                    // The daily rate is spread over a game day: 24 hours of GAME_HOUR_DURATION
                    // seconds. Example: 2 a day at full efficiency makes 1 output in 60 seconds.
                    float productionRate = GetCurrentProductionEachDay() / (24 * Config.GAME_HOUR_DURATION);

                    Dictionary<ResourceType, float> producedResources = ResourceUtilities.Produce(_inputs, _outputs, _inputStorage.GetStoredResources(), productionRate, timeSinceLastUpdate, _consumingResources);
                    foreach (KeyValuePair<ResourceType, float> producedResource in producedResources)
                    {
                        _producingResources[producedResource.Key] += producedResource.Value;
                    }

                    StoreFinishedOutputs();
                }
            }

            _outputStorage.HandleTransportRequest(currentPlanet);

            _buildingComponent.SetBuildingStatus(BuildingMessageType.OUTPUT_FULL, ResourceUtilities.GetStorageCount(_outputStorage) >= _maxStorage);
        }

        /// <summary>
        /// A building with its own local transporter sends it for its missing inputs.
        /// </summary>
        void RequestInputs()
        {
            if (_inputs.Count > 0
                && TryGetComponent(out LocalTransporterComponent localTransporterComponent)
                && TryGetComponent(out LocalJobRequestComponent localJobRequestComponent))
            {
                TransportUtilities.HandleInputTransport(localTransporterComponent, localJobRequestComponent, _inputStorage, _inputs);
            }
        }

        /// <summary>
        /// Whole units move to the output storage up to its maximum; the fraction, and any unit
        /// with no room left, stays in the buffer.
        /// </summary>
        void StoreFinishedOutputs()
        {
            Dictionary<ResourceType, int> finishedOutputs = new Dictionary<ResourceType, int>();
            int availableStorage = _maxStorage - ResourceUtilities.GetStorageCount(_outputStorage);

            foreach (ResourceType resourceType in _outputs.Keys)
            {
                int finishedAmount = Mathf.Min(Mathf.FloorToInt(_producingResources[resourceType]), availableStorage);
                if (finishedAmount > 0)
                {
                    finishedOutputs.Add(resourceType, finishedAmount);
                    _producingResources[resourceType] -= finishedAmount;
                    availableStorage -= finishedAmount;
                }
            }

            ResourceUtilities.AddResources(_outputStorage.GetStoredResources(), finishedOutputs);
        }

        /// <summary>
        /// Produce and the transporters index the storages and buffers by type, so every input and
        /// output keeps an entry, even at 0.
        /// </summary>
        void AddMissingEntries()
        {
            Dictionary<ResourceType, int> inputStorage = _inputStorage.GetStoredResources();
            foreach (ResourceType resourceType in _inputs.Keys)
            {
                if (!inputStorage.ContainsKey(resourceType))
                {
                    inputStorage.Add(resourceType, 0);
                }
                if (!_consumingResources.ContainsKey(resourceType))
                {
                    _consumingResources.Add(resourceType, 0);
                }
            }

            Dictionary<ResourceType, int> outputStorage = _outputStorage.GetStoredResources();
            foreach (ResourceType resourceType in _outputs.Keys)
            {
                if (!outputStorage.ContainsKey(resourceType))
                {
                    outputStorage.Add(resourceType, 0);
                }
                if (!_producingResources.ContainsKey(resourceType))
                {
                    _producingResources.Add(resourceType, 0);
                }
            }
        }

        /// <summary>
        /// A new record on each call, since the Ui layouts overwrite its fields to display it.
        /// Once built, the stock lists tell which inputs are in stock and which outputs have room.
        /// </summary>
        public ProductionData GetProductionData()
        {
            ProductionData productionData = new ProductionData
            {
                _inputs = _inputs,
                _outputs = _outputs,
                _productionEachDay = _productionEachDay
            };

            if (_isBuilt)
            {
                productionData._hasInputStock = new List<ResourceType>();
                foreach (ResourceType resourceType in _inputs.Keys)
                {
                    if (_inputStorage.GetStoredResources().TryGetValue(resourceType, out int storedValue) && storedValue > 0)
                    {
                        productionData._hasInputStock.Add(resourceType);
                    }
                }

                productionData._hasOutputStorage = new List<ResourceType>();
                if (ResourceUtilities.GetStorageCount(_outputStorage) < _maxStorage)
                {
                    productionData._hasOutputStorage.AddRange(_outputs.Keys);
                }
            }

            return productionData;
        }

        public float GetProductionEachDay()
        {
            return _productionEachDay;
        }

        /// <summary>
        /// The daily rate after the maluses the production tooltip lists: understaffing (the
        /// building efficiency), pollution and, for a woodcutter, the share of its spots holding a
        /// grown tree. 0 while not built or shut down.
        /// </summary>
        public float GetCurrentProductionEachDay()
        {
            if (!_isBuilt || _buildingComponent.GetIsShutdown())
            {
                return 0;
            }

            float productionEachDay = _productionEachDay * _buildingComponent.GetBuildingEfficiency() * (1 - _buildingComponent.GetPollutionMalus());

            if (_woodcutterComponent != null)
            {
                // Area times grown share is grown trees over all spots; no spot at all gives NaN.
                float treeYield = _woodcutterComponent.GetAreaEfficiency() * _woodcutterComponent.GetTreesEfficiency();
                productionEachDay *= float.IsNaN(treeYield) ? 0 : treeYield;
            }

            return productionEachDay;
        }

        /// <summary>
        /// Progress, from 0 to 1, toward the next whole output unit.
        /// </summary>
        public float GetProductionProgression()
        {
            float productionProgression = 0;
            foreach (KeyValuePair<ResourceType, float> producingResource in _producingResources)
            {
                productionProgression = Mathf.Max(productionProgression, Mathf.Clamp01(producingResource.Value));
            }
            return productionProgression;
        }

        /// <summary>
        /// True when every input has at least one unit in stock; a producer without inputs always
        /// has them.
        /// </summary>
        public bool HasInputInStorage()
        {
            bool hasInputInStorage = true;
            foreach (ResourceType resourceType in _inputs.Keys)
            {
                if (!_inputStorage.GetStoredResources().TryGetValue(resourceType, out int storedValue) || storedValue <= 0)
                {
                    hasInputInStorage = false;
                }
            }
            return hasInputInStorage;
        }

        public InputStorageComponent GetInputStorage()
        {
            return _inputStorage;
        }

        public OutputStorageComponent GetOutputStorage()
        {
            return _outputStorage;
        }

        public int GetMaxStorage()
        {
            return _maxStorage;
        }

        /// <summary>
        /// Puts this building's open output transports at the front of the planet's queue.
        /// </summary>
        public void CollectImmediately()
        {
            _outputStorage.CollectImmediately(_buildingComponent.GetCurrentPlanet());
        }

        /// <summary>
        /// Called when the building is destroyed: drops its output transports and its own input
        /// deliveries.
        /// </summary>
        public void CancelTransports()
        {
            Planet currentPlanet = _buildingComponent.GetCurrentPlanet();

            if (_outputStorage != null)
            {
                _outputStorage.CancelTransportRequests(currentPlanet);
            }

            if (TryGetComponent(out LocalJobRequestComponent localJobRequestComponent))
            {
                localJobRequestComponent.CancelJobs(currentPlanet);
            }
        }

        public SaveData.ResourceProducerSaveData Save()
        {
            SaveData.ResourceProducerSaveData resourceProducerSaveData = new SaveData.ResourceProducerSaveData
            {
                _inputStorage = new Dictionary<ResourceType, int>(_inputStorage.GetStoredResources()),
                _outputStorage = new Dictionary<ResourceType, int>(_outputStorage.GetStoredResources()),
                _consumingResources = new Dictionary<ResourceType, float>(_consumingResources),
                _producingResources = new Dictionary<ResourceType, float>(_producingResources)
            };

            return resourceProducerSaveData;
        }

        /// <summary>
        /// Runs after Build, so the storages exist. Stored state is replaced, not added to; saves
        /// converted from older formats have no buffers, which then start empty.
        /// </summary>
        public void Load(SaveData.ResourceProducerSaveData resourceProducerSaveData)
        {
            Assert.IsNotNull(_inputStorage);
            Assert.IsNotNull(_outputStorage);

            _inputStorage.Clear();
            if (resourceProducerSaveData._inputStorage != null)
            {
                ResourceUtilities.AddResources(_inputStorage.GetStoredResources(), resourceProducerSaveData._inputStorage);
            }

            _outputStorage.Clear();
            if (resourceProducerSaveData._outputStorage != null)
            {
                ResourceUtilities.AddResources(_outputStorage.GetStoredResources(), resourceProducerSaveData._outputStorage);
            }

            _consumingResources.Clear();
            if (resourceProducerSaveData._consumingResources != null)
            {
                foreach (KeyValuePair<ResourceType, float> consumingResource in resourceProducerSaveData._consumingResources)
                {
                    _consumingResources.Add(consumingResource.Key, consumingResource.Value);
                }
            }

            _producingResources.Clear();
            if (resourceProducerSaveData._producingResources != null)
            {
                foreach (KeyValuePair<ResourceType, float> producingResource in resourceProducerSaveData._producingResources)
                {
                    _producingResources.Add(producingResource.Key, producingResource.Value);
                }
            }

            AddMissingEntries();
        }
    }
}
