/*
 * Represents a population need for one service type, reusing the base need state. Unlock and load
 * match other needs by service type only, and its sprite comes from the resource manager's small
 * service sprite.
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
	public class ServiceNeedData : PopulationNeedData
	{
		public ServiceType _serviceType;

		public override PopulationNeedData Clone()
		{
			// Type, status, fill and level are copied through an object initializer rather than
			// the base copy constructor.
			return new ServiceNeedData()
			{
				_serviceType = this._serviceType,
				_needStatus = this._needStatus,
				_houseMaxFill = this._houseMaxFill,
				_populationLevel = this._populationLevel,
			};
		}

		public override string GetLocalisationKey()
		{
			return LocalisationManager.GetServiceLocalisationKey(_serviceType);
		}

		public override Sprite GetNeedSprite(ResourceManager resourceManager)
		{
			return resourceManager.GetServiceNeedSmallSprite(this);
		}

		public override void TryToUnlock(PopulationNeedData lockedPopulationNeedData)
		{
			// Another subclass or a different service type is ignored. When assertions are
			// enabled, the need must be LOCKED before it becomes NOT_FULFILLED.
			if (lockedPopulationNeedData is ServiceNeedData lockedServiceNeedData
						  && lockedServiceNeedData._serviceType == _serviceType)
			{
				Assert.AreEqual(NeedStatus.LOCKED, _needStatus);
				_needStatus = NeedStatus.NOT_FULFILLED;
			}
		}

		public override void Load(List<PopulationNeedData> populationNeedDatas)
		{
			// Unlike the consumption version, only status and progress are taken from the matching
			// entry. When several entries match, the last one wins.
			foreach (PopulationNeedData defaultPopulationNeedData in populationNeedDatas)
			{
				if (defaultPopulationNeedData is ServiceNeedData serviceNeedData
								&& serviceNeedData._serviceType == _serviceType)
				{
					// If serialized data were lost, boolean value unique to the game session are overwritten, and get valid values
					_needStatus = serviceNeedData._needStatus;
					_needProgress = serviceNeedData._needProgress;
				}
			}
		}
	}
}
