/*
 * UI game event bundling a selected building, the game and resource managers, the in-game UI
 * layout and a completion callback that takes SpaceRouteData, with an optional existing route
 * attached.
 */
using System;
using Ixmezo.Buildings;
using Ixmezo.Managers;
using Ixmezo.Ui;

namespace Ixmezo.Events.Ui {
	public class DisplayTradeRoutePlanningScreenEvent : GameEvent {
		public GameManager _gameManager;
		public ResourceManager _resourceManager;
		public IngameUiLayout _ingameUiLayout;
		public SpaceRouteData _spaceRouteData;
		public BuildingComponent _selectedBuilding;
		public Action<SpaceRouteData> _onCompleteAction;

		public DisplayTradeRoutePlanningScreenEvent(BuildingComponent selectedBuilding, GameManager gameManager,
			ResourceManager resourceManager, IngameUiLayout ingameUiLayout,
			Action<SpaceRouteData> onCompleteAction, SpaceRouteData spaceRouteData = null) {
			_selectedBuilding = selectedBuilding;
			_gameManager = gameManager;
			_resourceManager = resourceManager;
			_ingameUiLayout = ingameUiLayout;
			// Null when the caller omits it, because the parameter's default value is null.
			_spaceRouteData = spaceRouteData;
			_onCompleteAction = onCompleteAction;
		}
	}
}
