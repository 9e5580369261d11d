/*
 * UI game event choosing save or load mode for the save/load layout, carrying a game manager only
 * in save mode.
 */
using Ixmezo.Managers;
using Ixmezo.Ui.Screens;
using UnityEngine.Assertions;

namespace Ixmezo.Events.Ui
{
	public class DisplaySaveLoadMenuEvent : GameEvent
	{
		public SaveLoadUiLayout.Mode _saveLoadMenuMode;
		public GameManager _gameManager;

		public DisplaySaveLoadMenuEvent(SaveLoadUiLayout.Mode saveLoadMenuMode, GameManager gameManager)
		{
            _saveLoadMenuMode = saveLoadMenuMode;
			_gameManager = gameManager;

			// LOAD requires a null manager and SAVE a non-null one; any other mode fails the
			// assertion.
			Assert.IsTrue((saveLoadMenuMode == SaveLoadUiLayout.Mode.LOAD && _gameManager == null) || (saveLoadMenuMode == SaveLoadUiLayout.Mode.SAVE && _gameManager != null));
		}
	}
}
