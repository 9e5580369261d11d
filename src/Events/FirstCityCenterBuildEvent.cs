/*
 * Event naming, by reference, the planet of the first city center built; ToString returns that
 * reference.
 */
using System;

namespace Ixmezo.Events
{
	public class FirstCityCenterBuildEvent : GameEvent
	{
		public string _planetReference;

		public FirstCityCenterBuildEvent(string planetReference)
		{
			_planetReference = planetReference;
		}

		public override String ToString() => this._planetReference;
	}
}
