/*
 * Game event pairing a planet reference with a population level; ToString gives, for example,
 * "Population level 3 on planet P".
 */
namespace Ixmezo.Events {
	public class UnlockPopulationLevelEvent : GameEvent {
		public readonly string _planetReference;
		public readonly int _populationLevel;

		/// <summary>
		/// Takes the planet first, then the level.
		/// </summary>
		public UnlockPopulationLevelEvent(string planetReference, int populationLevel) {
			this._planetReference = planetReference;
			_populationLevel = populationLevel;
		}

		public override string ToString() {
			return string.Format("Population level {0} on planet {1}", _populationLevel, _planetReference);
		}
	}
}
