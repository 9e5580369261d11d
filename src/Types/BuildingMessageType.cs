/*
 * Building message kinds; NONE is 0 and therefore the default, and the others run from 1 to 8 in
 * order.
 */
namespace Ixmezo.Types
{
    public enum BuildingMessageType
    {
        NONE,
        IS_SHUTDOWN,
        OUTPUT_FULL,
        LEVEL_UP,
        NEEDS_WORKERS,
        NEEDS_TRANSPORTERS,
        POPULATION_LEAVING,
        NOT_ENOUGH_WORKERS,
        LIMITED_SLOT_REACHED
    }
}
