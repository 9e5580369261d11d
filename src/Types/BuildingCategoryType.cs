/*
 * Category ids with explicit, non-contiguous values, so any stored numbers must keep matching
 * them.
 */
namespace Ixmezo.Types
{
    public enum BuildingCategoryType
    {
        LEVEL_I = 5,
        LEVEL_II = 12,
        SPACE_ROUTES = 30,
        LEVEL_III = 33,
        LEVEL_IV = 34,
    }
}
