/*
 * Citizen locations numbered 1 to 4, so a default value of 0 matches no member.
 */
namespace Ixmezo.Types
{
    public enum CitizenLocationType
    {
        HOUSE = 1,
        CITY_CENTER = 2,
        JOB = 3,
        SERVICE = 4
    }
}
