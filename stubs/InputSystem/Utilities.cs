// Stand-in for Unity's Input System package (UnityEngine.InputSystem.Utilities), of which the game uses nothing:
// a file names the namespace in a using directive, so it only has to exist.
namespace UnityEngine.InputSystem.Utilities
{
    internal static class NamespaceAnchor
    {
    }
}
