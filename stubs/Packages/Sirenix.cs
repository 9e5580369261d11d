// Stand-in for Odin Inspector and Odin Serializer (Sirenix.OdinInspector, Sirenix.Serialization), an
// editor and serialization package that no registry serves. SerializedMonoBehaviour is a MonoBehaviour
// whose fields Odin serializes (dictionaries too); the stand-in's Instantiate copies them like any other.
namespace Sirenix.OdinInspector
{
    public class SerializedMonoBehaviour : UnityEngine.MonoBehaviour
    {
    }
}

namespace Sirenix.Serialization
{
    // Nothing of this namespace is used; a file names it in a using directive.
    internal static class NamespaceAnchor
    {
    }
}
