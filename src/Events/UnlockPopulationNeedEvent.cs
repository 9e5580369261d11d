/*
 * Game event carrying a planet reference, a population level and a need description; ToString
 * labels it by the need's resource type or service type.
 */
using Ixmezo.Data;

namespace Ixmezo.Events {
	public class UnlockPopulationNeedEvent : GameEvent {
		public readonly string _planetReference;
		public int _populationLevel;
		public PopulationNeedData _populationNeedData;

		public UnlockPopulationNeedEvent(string planetReference, PopulationNeedData populationNeedData, int populationLevel) {
			this._planetReference = planetReference;
			_populationNeedData = populationNeedData;
			_populationLevel = populationLevel;
		}

		public override string ToString() {
			string label;
			if (_populationNeedData is ConsumptionNeedData)
			{
				label = (_populationNeedData as ConsumptionNeedData)._resourceType.ToString();
			} else
			{
				// Anything not consumption data, including null, reaches this cast; if it is not
				// service data the cast yields null and the member access throws.
				label = (_populationNeedData as ServiceNeedData)._serviceType.ToString();
			}
			return label;
		}
	}
}
