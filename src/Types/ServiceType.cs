/*
 * Service kinds; NONE is 0, so an unset ServiceType field, such as the serialized one in
 * ServiceProviderComponent, reads as NONE.
 */
namespace Ixmezo.Types
{
    public enum ServiceType
    {
        NONE,
        CITY_CENTER_ACCESS,       
        BASIC_FAITH,
        BASIC_AMUSEMENT,
        BASIC_MEDIC,        
    }
}
