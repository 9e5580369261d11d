/*
 * Records a request to move one resource type, up to _maxValue, from an origin storage to a
 * destination storage, along with the transporter assigned to it. Save writes each storage as its
 * building's save id, and Load keeps only those ids. UpdateBuildingsAfterLoad must run after every
 * building exists, to turn the ids back into components.
 */
using Ixmezo.Buildings;
using Ixmezo.Types;
using System.Collections.Generic;
using Ixmezo.Citizens;
using UnityEngine;
using UnityEngine.Assertions;

namespace Ixmezo
{
    public class TransportJob
    {
        public StorageProxyComponent _originStorageBuilding;
        public StorageProxyComponent _destinationStorageBuilding;
        public ResourceType _resourceType;
        public bool _isDone = false;

        public TransporterComponent _transporterComponent;

        private long _originStorageBuildingId;
        private long _destinationStorageBuildingId;

        public int _maxValue;

        public Vector3 _originStorageBuildingLocalPosition;
        
        public SaveData.TransportJobSaveData Save()
        {
            // Finished jobs must not be saved.
            Assert.IsFalse(_isDone);

            SaveData.TransportJobSaveData saveData = new SaveData.TransportJobSaveData();

            saveData._resourceType = _resourceType;
            saveData._maxValue = _maxValue;

            // A missing storage leaves its id field at whatever the save data defaults to.
            if (_originStorageBuilding != null)
            {
                saveData._originStorageBuildingId = _originStorageBuilding.GetComponent<BuildingComponent>().GetSaveId();
            }

            if (_destinationStorageBuilding != null)
            {
                saveData._destinationStorageBuildingId =
                    _destinationStorageBuilding.GetComponent<BuildingComponent>().GetSaveId();
            }

            return saveData;
        }

        public void Load(SaveData.TransportJobSaveData transportJobSaveData)
        {
            _resourceType = transportJobSaveData._resourceType;
            _maxValue = transportJobSaveData._maxValue;
            
            _originStorageBuildingId = transportJobSaveData._originStorageBuildingId;
            _destinationStorageBuildingId = transportJobSaveData._destinationStorageBuildingId;
        }

        public void UpdateBuildingsAfterLoad(Dictionary<long, BuildingComponent> buildingsBySaveId)
        {
            // An id absent from the dictionary throws on lookup. The origin must have an
            // OutputStorageComponent, and its local position is cached for later use.
            _originStorageBuilding = buildingsBySaveId[_originStorageBuildingId].GetComponent<OutputStorageComponent>();
            _originStorageBuildingLocalPosition = _originStorageBuilding.transform.localPosition;
            _destinationStorageBuilding = buildingsBySaveId[_destinationStorageBuildingId].GetComponent<InputStorageComponent>();

            Assert.IsNotNull(_originStorageBuilding, $"{buildingsBySaveId[_originStorageBuildingId].name}");

            // A destination without an InputStorageComponent falls back to a StorageProxyComponent
            // on the same building.
            if (_destinationStorageBuilding == null)
            {
                _destinationStorageBuilding = buildingsBySaveId[_destinationStorageBuildingId].GetComponent<StorageProxyComponent>();
            }

            Assert.IsNotNull(_destinationStorageBuilding, $"{buildingsBySaveId[_destinationStorageBuildingId].name}");
        }

        /// <summary>
        /// Only unfinished jobs are affected. Clearing the destination and transporter leaves the
        /// origin and _isDone unchanged.
        /// </summary>
        public void Cancel()
        {
            if (!_isDone)
            {
                _destinationStorageBuilding = null;
                _transporterComponent = null;
            }
        }
    }
}
