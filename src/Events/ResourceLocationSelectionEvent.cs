/*
 * Game event pairing a resource location with a selection status; ToString shows the location's
 * resource type and the status, so the location must be non-null.
 */
using Ixmezo.Types;

namespace Ixmezo.Events
{
	public class ResourceLocationSelectionEvent : GameEvent {
		public ResourceLocation _resourceLocation;
		public SelectionStatusType _selectionStatusType;

		public ResourceLocationSelectionEvent(ResourceLocation resourceLocation, SelectionStatusType selectionStatusType) {
			_resourceLocation = resourceLocation;
			_selectionStatusType = selectionStatusType;
		}

		public override string ToString() {
			return string.Format("{0}: {1}", _resourceLocation.GetResourceType(), 
				_selectionStatusType);
		}
	}
}
