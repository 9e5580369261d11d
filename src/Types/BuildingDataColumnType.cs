/*
 * Names building data columns with implicit values 0 to 14 in declaration order, so inserting or
 * reordering members shifts every later value.
 */
namespace Ixmezo.Types
{
    public enum BuildingDataColumnType
    {
        BUILDING_ID,
        BUILDING_REFERENCE,
        BUILDING_CAPACITY,
        BUILDING_COST,
        BUILDING_CATEGORIES,
        BUILDING_TYPE,
        BUILDING_UPGRADE_REFERENCE,
        PRODUCER_INPUT,
        PRODUCER_OUTPUT,
        PRODUCER_RATE,
        PRODUCER_STORAGE,
        SERVICE_RANGE,
        POLLUTION,
        REQUIRED_GROUND_RESOURCES,
        DOES_REQUIRE_RESOURCE_LOCATION,
    }
}
