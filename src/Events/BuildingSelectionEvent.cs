/*
 * Carries a building component and a selection status as a game event; ToString pairs the
 * building's reference with the status.
 */
using Ixmezo.Buildings;
using Ixmezo.Types;

namespace Ixmezo.Events
{
	public class BuildingSelectionEvent : GameEvent {
		public readonly BuildingComponent _building;
		public readonly SelectionStatusType _selectionStatusType;

		public BuildingSelectionEvent(BuildingComponent building, SelectionStatusType selectionStatusType) {
			_building = building;
			_selectionStatusType = selectionStatusType;
		}

		public override string ToString() {
			return string.Format("{0}: {1}", _building.GetBuildingReference(), _selectionStatusType);
		}
	}
}
