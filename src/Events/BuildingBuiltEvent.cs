/*
 * Event carrying the component of a building just built; ToString gives its building reference, or
 * an empty string if that is null.
 */
using System;
using Ixmezo.Buildings;

namespace Ixmezo.Events
{
	public class BuildingBuiltEvent : GameEvent
	{
		public BuildingComponent _buildingComponent;

		public BuildingBuiltEvent(BuildingComponent buildingComponent) => _buildingComponent = buildingComponent;

		public override String ToString() => this._buildingComponent.GetBuildingReference() ?? "";
	}
}
