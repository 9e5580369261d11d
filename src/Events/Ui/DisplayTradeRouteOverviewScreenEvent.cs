/*
 * UI game event bundling the game, resource and localisation managers with the in-game UI layout;
 * all four are public, mutable and stored exactly as passed, without null checks.
 */
using Ixmezo.Managers;
using Ixmezo.Ui;

namespace Ixmezo.Events.Ui {
	public class DisplayTradeRouteOverviewScreenEvent : GameEvent {
		public GameManager _gameManager;
		public ResourceManager _resourceManager;
		public LocalisationManager _localisationManager;
		public IngameUiLayout _ingameUiLayout;

		public DisplayTradeRouteOverviewScreenEvent(GameManager gameManager, ResourceManager resourceManager,
						LocalisationManager localisationManager, IngameUiLayout ingameUiLayout) {
			_gameManager = gameManager;
			_resourceManager = resourceManager;
			_localisationManager = localisationManager;
			_ingameUiLayout = ingameUiLayout;
		}
	}
}
