/*
 * Game event pairing a Planet with one service provider component; both fields are read-only once
 * constructed.
 */
using Ixmezo.Buildings;

namespace Ixmezo.Events
{
	public class ServiceProviderWorkersChangeEvent : GameEvent {
		public readonly Planet _planet;
		public readonly ServiceProviderComponent _serviceProvider;

		public ServiceProviderWorkersChangeEvent(Planet planet, ServiceProviderComponent serviceProvider) {
			_planet = planet;
			_serviceProvider = serviceProvider;
		}
	}
}
