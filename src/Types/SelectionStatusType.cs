/*
 * Two selection states, with SELECTED as 0 and therefore the default value.
 */
namespace Ixmezo.Types {
    public enum SelectionStatusType
    {
        SELECTED,
        DESELECTED,
    }
}
