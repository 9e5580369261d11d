/*
 * Game event pairing a resource type with the Planet it concerns, both read-only after
 * construction.
 */
using Ixmezo.Types;

namespace Ixmezo.Events {
	public class NewSatisfiedConsumptionNeedEvent : GameEvent {
		public readonly ResourceType _resourceType;
		public readonly Planet _planet;

		public NewSatisfiedConsumptionNeedEvent(ResourceType resourceType, Planet planet) {
			_resourceType = resourceType;
			_planet = planet;
		}
	}
}
