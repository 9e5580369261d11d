using System;

namespace Ixmezo.Events
{
	/// <summary>
	///   This event handles the fade in and out effect of the canvas.
	/// </summary>
	public class FadeScreenEvent : GameEvent
	{
		/// <summary>
		/// Alpha values range from 0 to 1; the screen fades from the initial to the final value.
		/// </summary>
		public float _initialAlphaValue;
		/// <summary>
		/// A final value of exactly 0 hides the overlay and stops it from blocking input.
		/// </summary>
		public float _finalAlphaValue;

		public FadeScreenEvent(float initialAlphaValue, float finalAlphaValue)
		{
			_initialAlphaValue = initialAlphaValue;
			_finalAlphaValue = finalAlphaValue;
		}

		public override String ToString() =>
				$"{this._initialAlphaValue} -> {this._finalAlphaValue}";
	}
}
