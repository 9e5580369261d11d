/*
 * Column names for population need data, implicitly numbered 0 to 6 in declaration order, so
 * reordering shifts them.
 */
namespace Ixmezo.Types
{
    public enum PopulationNeedDataColumnType
    {
        PLANET_REFERENCE,
        POPULATION_LEVEL,
        HOUSE_FILL,
        NEED_TYPE,
        ONE_UNIT_POPULATION_LEVEL_1_SUPPORT,
        ONE_UNIT_POPULATION_LEVEL_2_SUPPORT,
        ONE_UNIT_POPULATION_LEVEL_3_SUPPORT,
    }
}
