/*
 * Two lifecycle points, with START as 0 and therefore the default.
 */
namespace Ixmezo.Types
{
    public enum EventLifecycleType
    {
        START,
        END
    }
}
