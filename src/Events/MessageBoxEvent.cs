/*
 * Game event for a message box built from a localized string with OK and optional cancel
 * callbacks, or from a tutorial key alone; both constructors set modal true.
 */
using System;
using UnityEngine.Localization;

namespace Ixmezo.Events
{
	public class MessageBoxEvent : GameEvent {
		public readonly string _tutorialKey;
		public readonly LocalizedString _eventLocalizedString;
		public readonly Action _onOkAction;
		public readonly Action _onCancelAction;
		public readonly bool _isModal;

		public MessageBoxEvent(LocalizedString localizedString, Action onOkAction, Action onCancelAction = null) {
			this._eventLocalizedString = localizedString;
			_isModal = true;
			_onOkAction = onOkAction;
			_onCancelAction = onCancelAction;
		}

		public MessageBoxEvent(string tutorialKey) {
			_tutorialKey = tutorialKey;
			_isModal = true;
		}
	}
}
