/*
 * On Start gives the segment's mesh a random material from _materials, which must be non-empty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Ixmezo
{
    public class RoadSegmentLayout : MonoBehaviour
    {
        public Transform _roadBridge;
        public MeshRenderer _mesh;
        public List<Material> _materials;

        private void Start()
        {
            _mesh.material = _materials[Random.Range(0, _materials.Count)];
        }
    }
}
