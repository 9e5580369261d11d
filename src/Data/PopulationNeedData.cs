/*
 * Base for one population need. It holds the saved status and progress, plus a level and house
 * fill that exist only at run time. It declares the cloning, lookup, unlock and load steps that
 * each need kind supplies, and turns the time spent fulfilled or not fulfilled into a signed
 * ratio.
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
	public abstract class PopulationNeedData
	{
		/// <summary>
		/// Level and max fill are not serialized, so a deserialized need has them at 0 until they
		/// are set again.
		/// </summary>
		[NonSerialized]
		public int _populationLevel;
		[NonSerialized]
		public int _houseMaxFill;
		public float _needProgress;
		public NeedStatus _needStatus;
		private float _timeSinceFulfilled = 0f;
		private float _timeSinceNotFulfilled = 0f;

		public PopulationNeedData()
		{
			// Parameterless constructor for serialization
		}

		// Copy constructor
		public PopulationNeedData(PopulationNeedData populationNeedData)
		{
			this._populationLevel = populationNeedData._populationLevel;
			this._houseMaxFill = populationNeedData._houseMaxFill;
			this._needProgress = populationNeedData._needProgress;
			this._needStatus = populationNeedData._needStatus;
		}

		public abstract PopulationNeedData Clone();

		public abstract string GetLocalisationKey();

		public abstract Sprite GetNeedSprite(ResourceManager resourceManager);

		public abstract void TryToUnlock(PopulationNeedData lockedPopulationNeedData);

		public abstract void Load(List<PopulationNeedData> populationNeedDatas);

		/// <summary>
		/// The result is positive while fulfilled and zero or negative otherwise. For example, with
		/// TIME_TO_REACH_FULFILLED_STATE at 10, 5 units of time fulfilled give 0.5. With
		/// TIME_TO_REACH_NOT_FULFILLED_STATE at 10, 5 units not fulfilled give -0.5.
		/// </summary>
		public float GetFulfillmentRatio()
		{
			float fulfillmentRatio = this._timeSinceFulfilled;
			if (this._timeSinceFulfilled > 0)
			{
				fulfillmentRatio /= GameplayConfig.TIME_TO_REACH_FULFILLED_STATE;
			}
			else
			{
				fulfillmentRatio = -this._timeSinceNotFulfilled / GameplayConfig.TIME_TO_REACH_NOT_FULFILLED_STATE;
			}
			return fulfillmentRatio;
		}
	}
}
