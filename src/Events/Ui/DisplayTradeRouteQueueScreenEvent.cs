/*
 * UI game event bundling a selected building with the game, resource and localisation managers and
 * the in-game UI layout; it stores each argument as given in public mutable fields and has no
 * behaviour of its own.
 */
using Ixmezo.Buildings;
using Ixmezo.Managers;
using Ixmezo.Ui;

namespace Ixmezo.Events.Ui {
	public class DisplayTradeRouteQueueScreenEvent : GameEvent {
		public BuildingComponent _selectedBuilding;
		public GameManager _gameManager;
		public ResourceManager _resourceManager;
		public LocalisationManager _localisationManager;
		public IngameUiLayout _ingameUiLayout;

		public DisplayTradeRouteQueueScreenEvent(BuildingComponent selectedBuilding, GameManager gameManager, ResourceManager resourceManager,
			LocalisationManager localisationManager, IngameUiLayout ingameUiLayout)
		{
			_selectedBuilding = selectedBuilding;
			_gameManager = gameManager;
			_resourceManager = resourceManager;
			_localisationManager = localisationManager;
			_ingameUiLayout = ingameUiLayout;
		}
	}
}
