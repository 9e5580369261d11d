/*
 * Event carrying the component of a destroyed building; ToString gives its building reference, or
 * an empty string if that is null.
 */
using System;
using Ixmezo.Buildings;

namespace Ixmezo.Events
{
	public class BuildingDestroyedEvent : GameEvent
	{
		private readonly BuildingComponent _buildingComponent;

		public BuildingDestroyedEvent(BuildingComponent buildingComponent) => _buildingComponent = buildingComponent;

		public override String ToString() => this._buildingComponent.GetBuildingReference() ?? "";
	}
}
