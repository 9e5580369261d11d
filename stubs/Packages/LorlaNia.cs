// Stand-in for LorlaNia.UtilityToolbox, an outside utility package of which the game uses nothing:
// files name the namespace in a using directive, so it only has to exist.
namespace LorlaNia.UtilityToolbox
{
    internal static class NamespaceAnchor
    {
    }
}
