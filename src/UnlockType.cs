/*
 * Unlock actions numbered 1 to 4, so the default value 0 is not a member.
 */
namespace Ixmezo {
    public enum UnlockType
    {
        UNLOCK_BUILDING = 1,
        UNLOCK_POPULATION_NEED = 2,
        UNLOCK_NEXT_POPULATION_LEVEL = 3,
        DISPLAY_HELP_SCREEN = 4,
    }
}
