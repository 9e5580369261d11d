/*
 * UI game event carrying a localized confirmation message and an OK callback, both read-only after
 * construction.
 */
using System;
using UnityEngine.Localization;

namespace Ixmezo.Events.Ui {
	public class DisplayConfirmationMessageScreenEvent : GameEvent {
		public readonly LocalizedString _confirmationMessage;
		public readonly Action _onOkAction;

		public DisplayConfirmationMessageScreenEvent(LocalizedString confirmationMessage, Action onOkAction) {
			_confirmationMessage = confirmationMessage;
			_onOkAction = onOkAction;
		}
	}
}
