/*
 * Two modes, with NONE as 0 and therefore the default value.
 */
namespace Ixmezo.Types
{
    public enum IngameModeType
    {
        NONE,
        BUILDING
    }
}
