/*
 * Game event holding a read-only resource type and Planet, both set only in the constructor.
 */
using Ixmezo.Types;

namespace Ixmezo.Events {
	public class NewUnsatisfiedConsumptionNeedEvent : GameEvent {
		public readonly ResourceType _resourceType;
		public readonly Planet _planet;

		public NewUnsatisfiedConsumptionNeedEvent(ResourceType resourceType, Planet planet) {
			_resourceType = resourceType;
			_planet = planet;
		}
	}
}
