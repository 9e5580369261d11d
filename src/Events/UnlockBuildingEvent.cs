/*
 * Game event naming a building reference and a planet reference; ToString joins them as the
 * building, then " on ", then the planet.
 */
namespace Ixmezo.Events {
	public class UnlockBuildingEvent : GameEvent {
		public readonly string _planetReference;
		public readonly string _buildingReference;

		public UnlockBuildingEvent (string planetReference, string buildingReference) {
			this._planetReference = planetReference;
			this._buildingReference = buildingReference;
		}

		public override string ToString() {
			return _buildingReference + " on " + _planetReference;
		}
	}
}
