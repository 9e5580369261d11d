/*
 * Game event carrying one resource type, which ToString formats as its only text.
 */
using Ixmezo.Types;

namespace Ixmezo.Events {
	public class ResourceUnlockedEvent : GameEvent {
		public ResourceType _resourceType;

		public ResourceUnlockedEvent(ResourceType resourceType) {
			_resourceType = resourceType;
		}

		public override string ToString() {
			return string.Format("{0}", _resourceType);
		}
	}
}
