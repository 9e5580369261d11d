/*
 * Represents a population need for one resource type. It adds a player lock flag and per-key
 * consumption speeds to the base need state. Unlock and load match other needs on the resource
 * type, and sprite and localisation lookups are handed to the managers.
 */
using System;
using System.Collections.Generic;
using Ixmezo.Managers;
using Ixmezo.Types;
using UnityEngine;
using UnityEngine.Assertions;

namespace Ixmezo.Data
{
	[Serializable]
	public class ConsumptionNeedData : PopulationNeedData
	{
		public ResourceType _resourceType;
		public bool _isPlayerLocked = false;
		[NonSerialized]
		public Dictionary<int, float> _consumptionSpeed = new Dictionary<int, float>();

		public override PopulationNeedData Clone()
		{
			// The clone refers to the same _consumptionSpeed dictionary as this instance, so
			// changing speeds through one changes the other.
			return new ConsumptionNeedData()
			{
				_resourceType = this._resourceType,
				_consumptionSpeed = this._consumptionSpeed,
				_needStatus = this._needStatus,
				_houseMaxFill = this._houseMaxFill,
				_populationLevel = this._populationLevel,
			};
		}

		public override string GetLocalisationKey()
		{
			return LocalisationManager.GetResourceLocalisationKey(_resourceType);
		}

		public override Sprite GetNeedSprite(ResourceManager resourceManager)
		{
			return resourceManager.GetConsumptionNeedSprite(this);
		}

		public override void TryToUnlock(PopulationNeedData lockedPopulationNeedData)
		{
			// Only a need of this same subclass with an equal resource type unlocks this one, and
			// any other argument leaves it untouched. Unity assertions run only when
			// UNITY_ASSERTIONS is defined, so in other builds a need that was not LOCKED is still
			// set to NOT_FULFILLED.
			if (lockedPopulationNeedData is ConsumptionNeedData lockedConsumptionNeedData
						  && lockedConsumptionNeedData._resourceType == _resourceType)
			{
				Assert.AreEqual(NeedStatus.LOCKED, _needStatus, $"{_resourceType}");
				_needStatus = NeedStatus.NOT_FULFILLED;
			}
		}

		public override void Load(List<PopulationNeedData> populationNeedDatas)
		{
			// Every matching entry in the list is applied in turn. With duplicates the last match
			// wins, and with no match the loaded values stay as they are.
			foreach (PopulationNeedData defaultPopulationNeedData in populationNeedDatas)
			{
				if (defaultPopulationNeedData is ConsumptionNeedData consumptionNeedData
								&& consumptionNeedData._resourceType == _resourceType)
				{
					// If serialized data were lost, boolean value unique to the game session are overwritten, and get valid values
					_needStatus = consumptionNeedData._needStatus;
					_needProgress = consumptionNeedData._needProgress;
					_isPlayerLocked = consumptionNeedData._isPlayerLocked;
				}
			}
		}
	}
}
