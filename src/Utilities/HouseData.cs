/*
 * Serializable record of a house level and its service needs; the maximum inhabitant count is
 * excluded from serialization.
 */
using Ixmezo.Data;
using System;
using System.Collections.Generic;
using Ixmezo.Types;

namespace Ixmezo.Utilities
{
	[Serializable]
	public class HouseData
	{
		public int _houseLevel;
		[NonSerialized]
		public int _maxInhabitantCount;
		public List<ServiceNeedData> _serviceNeedDatas;
	}
}
