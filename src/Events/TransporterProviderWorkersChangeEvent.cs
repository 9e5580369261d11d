/*
 * Game event pairing a Planet with one transporter provider component; both fields are read-only
 * and set only by the constructor.
 */
using Ixmezo.Buildings;

namespace Ixmezo.Events
{
	public class TransporterProviderWorkersChangeEvent : GameEvent {
		public readonly Planet _planet;
		public readonly TransporterProviderComponent _transporterProvider;

		public TransporterProviderWorkersChangeEvent(Planet planet, TransporterProviderComponent transporterProvider) {
			_planet = planet;
			_transporterProvider = transporterProvider;
		}
	}
}
