/*
 * Column names for unlock condition data, numbered 0 to 7 by declaration order, so reordering
 * changes every later value.
 */
namespace Ixmezo.Types
{
    public enum UnlockConditionDataColumnType
    {
        CONDITION_ID,
        PLANET_REFERENCE,
        POPULATION_LEVEL,
        POPULATION_COUNT,
        UNLOCK_TYPE,
        UNLOCK_BUILDING_PARAMETER,
        UNLOCK_NEED_TYPE_PARAMETER,
        HELP_SCREEN_CONTENT_LOCALISATION_KEY,
    }
}
