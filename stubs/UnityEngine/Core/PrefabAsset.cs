// Stand-in only (no Unity API): prefabs are Unity assets, which are not shipped. The host and the tests
// build a prefab in code as an asset root: it is never active, updated or found, survives scene loads,
// and Instantiate clones it with its children and their serialized fields.
namespace UnityEngine
{
    public static class PrefabAsset
    {
        public static GameObject Create(string name)
        {
            return new GameObject(name) { _isAsset = true, _sceneName = null };
        }
    }
}
