namespace Ixmezo.Enums
{
    /// <summary>
    /// Keys of the population stats: citizens without a house count under 0, the others under the
    /// level of their house (1 to GameplayConfig.MAX_POPULATION_LEVEL).
    /// </summary>
    public enum PopulationLevel
    {
        HOMELESS = 0,
    }
}
