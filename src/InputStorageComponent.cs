/*
 * Adds no members to StorageProxyComponent, so it behaves exactly as that base class.
 */
namespace Ixmezo
{
    public class InputStorageComponent : StorageProxyComponent
    {

    }
}
