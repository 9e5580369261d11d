/*
 * Game event pairing a vehicle component with a selection status; ToString shows the vehicle's
 * name member and the status.
 */
using Ixmezo.Types;

namespace Ixmezo.Events
{
	public class VehicleSelectionEvent : GameEvent {
		public VehicleComponent _vehicle;
		public SelectionStatusType _selectionStatusType;

		public VehicleSelectionEvent(VehicleComponent vehicle, SelectionStatusType selectionStatusType) {
			_vehicle = vehicle;
			_selectionStatusType = selectionStatusType;
		}

		public override string ToString() {
			return string.Format("{0}: {1}", _vehicle.name, _selectionStatusType);
		}
	}
}
