/*
 * Combines this object's child meshes for static batching when the scene starts.
 */
using UnityEngine;

namespace Ixmezo
{
    public class MeshCombinatorComponent : MonoBehaviour
    {
        private void Start()
        {
            StaticBatchingUtility.Combine(gameObject);
        }
    }
}
