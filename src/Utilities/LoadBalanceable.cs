/*
 * Contract with a single method, BalancedUpdate, which receives the elapsed time since the last
 * update as a float.
 */
namespace Ixmezo.Utilities
{
    public interface LoadBalanceable
    {
        void BalancedUpdate(float timeSinceLastUpdate);
    }
}
