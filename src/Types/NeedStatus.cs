/*
 * Three need states in order, LOCKED 0, NOT_FULFILLED 1 and FULFILLED 2, with LOCKED as the
 * default.
 */
namespace Ixmezo.Types {
    public enum NeedStatus
    {
        LOCKED,
        NOT_FULFILLED,
        FULFILLED
    }
}
