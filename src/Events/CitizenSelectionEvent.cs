/*
 * Game event pairing a citizen component with a selection status, stored in public mutable fields.
 */
using Ixmezo.Citizens;
using Ixmezo.Types;

namespace Ixmezo.Events
{
	public class CitizenSelectionEvent : GameEvent {
		public CitizenComponent _citizenComponent;
		public SelectionStatusType _selectionStatusType;

		public CitizenSelectionEvent(CitizenComponent citizenComponent, SelectionStatusType selectionStatusType) {
			_citizenComponent = citizenComponent;
			_selectionStatusType = selectionStatusType;
		}

		public override string ToString() {
			// Needs a non-null component; the text shows the citizen's arrival date, not a name.
			return string.Format("{0}: {1}", _citizenComponent.GetCitizenData()._arrivalDate, _selectionStatusType);
		}
	}
}
