/*
 * Direction of population change; GAINING_POPULATION is 0 and therefore the default.
 */
namespace Ixmezo.Types {
    public enum PopulationVariationType
    {
        GAINING_POPULATION,
        LOSING_POPULATION,
    }
}
