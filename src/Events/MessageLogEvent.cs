/*
 * Game event carrying a localized message plus two flags that default to kept in history and not
 * silent when omitted.
 */
using UnityEngine.Localization;

namespace Ixmezo.Events
{
	public class MessageLogEvent : GameEvent {
		public readonly LocalizedString _localizedString;
		public readonly bool _shouldBeKeptInHistory;
		public readonly bool _isSilent;

		public MessageLogEvent(LocalizedString localizedString, bool shouldBeKeptInHistory = true, bool isSilent = false) {
			this._localizedString = localizedString;
			_shouldBeKeptInHistory = shouldBeKeptInHistory;
			_isSilent = isSilent;
		}
	}
}
