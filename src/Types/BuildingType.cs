/*
 * Building kinds with fixed, gapped values; 0 has no name, so a default BuildingType matches no
 * member.
 */
namespace Ixmezo.Types
{
    public enum BuildingType
    {
        HOUSE = 1,
        COMMON = 2,
        COAST_BUILDABLE = 3,
        CITY_CENTER = 8,
        LAUNCH_PAD = 10,
        WONDER = 14,
        SPACESHIP_LANDING_PAD = 23,
        TRADE_ROUTE_PLANNER = 27
    }
}
