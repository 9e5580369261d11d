/*
 * Game event pairing a population level number with a planet reference string, both publicly
 * mutable.
 */
namespace Ixmezo.Events {
	public class NewPopulationLevelAppearsEvent : GameEvent {
		public int _populationLevel;
		public string _planetReference;

		public NewPopulationLevelAppearsEvent(int populationLevel, string planetReference) {
			_populationLevel = populationLevel;
			_planetReference = planetReference;
		}
	}
}
