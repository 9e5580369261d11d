/*
 * Game event pairing a Planet with a selection status; ToString shows the planet's name and the
 * status, so it needs a non-null planet.
 */
using Ixmezo.Types;

namespace Ixmezo.Events
{
	public class PlanetSelectionEvent : GameEvent {
		public Planet _selectedPlanet;
		public SelectionStatusType _selectionStatusType;

		public PlanetSelectionEvent(Planet selectedPlanet, SelectionStatusType selectionStatusType) {
			_selectedPlanet = selectedPlanet;
			_selectionStatusType = selectionStatusType;
		}

		public override string ToString() {
			return string.Format("{0}: {1}", _selectedPlanet.GetPlanetName(),
				_selectionStatusType);
		}
	}
}
