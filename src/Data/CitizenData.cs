/*
 * Holds a citizen's arrival date and its house and job save ids. Location, destination, house, job
 * and transporter fields are not serialized, so after loading those links exist only through the
 * saved ids.
 */
using System;
using Ixmezo.Buildings;

namespace Ixmezo.Data
{
	[Serializable]
	public class CitizenData
	{
		public WorldTime _arrivalDate;
		[NonSerialized]
		public CitizenLocation _currentLocation;
		[NonSerialized]
		public CitizenLocation _destination;
		[NonSerialized]
		public HouseComponent _houseBuilding;
		[NonSerialized]
		public BuildingComponent _jobBuilding;
		[NonSerialized]
		public bool _isTransporter = false;

		// Helpers for linking buildings to citizens on serialization/deserialization
		public long _houseBuildingSaveId;
		public long _jobBuildingSaveId = -1;
	}
}
