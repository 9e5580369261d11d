/*
 * Game event naming a resource type, population level and planet name; ToString joins them as
 * "resource for population level N on planet".
 */
using Ixmezo.Types;

namespace Ixmezo.Events {
	public class NeedNotSatisfiedAnymoreEvent : GameEvent {
		public string _planetName;
		public ResourceType _resourceType;
		public int _populationLevel;

		/// <summary>
		/// Arguments come as resource, level, planet, unlike the field order.
		/// </summary>
		public NeedNotSatisfiedAnymoreEvent(ResourceType resourceType, int populationLevel, string planetName) {
			_planetName = planetName;
			_resourceType = resourceType;
			_populationLevel = populationLevel;
		}

		public override string ToString() {
			return string.Format("{0} for population level {1} on {2}", _resourceType, _populationLevel, _planetName);
		}
	}
}
