/*
 * Event telling the UI to display, update or hide the efficiency tooltip of one woodcutter, with
 * the action chosen by the nested status enum.
 */
using Ixmezo.Buildings;

namespace Ixmezo.Events
{
	public class DisplayEfficiencyTooltipGameEvent : GameEvent
	{
		public EventStatusType _statusType;
		public WoodcutterComponent _woodcutterComponent;
		
		public DisplayEfficiencyTooltipGameEvent(WoodcutterComponent woodcutterComponent, EventStatusType statusType)
		{
			_statusType = statusType;
			_woodcutterComponent = woodcutterComponent;
		}

		public enum EventStatusType
		{
			DISPLAY,
			UPDATE,
			HIDE
		}
	}
}
