/*
 * Holds a building's saved state (shutdown flag, worker slot count starting at -1, and its
 * workers), while the type and component links are not serialized.
 */
using System;
using System.Collections.Generic;
using Ixmezo.Buildings;
using Ixmezo.Types;

namespace Ixmezo.Data
{
	[Serializable]
	public class BuildingData
	{
		[NonSerialized]
		public BuildingType _type;
		[NonSerialized]
		public BuildingComponent _buildingComponent;
		public bool _isShutdown = false;
		public int _currentWorkerSlotCount = -1;
		public readonly List<CitizenData> _workers = new List<CitizenData>();
	}
}
