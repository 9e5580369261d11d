using System.Collections.Generic;
using Ixmezo.Types;
using UnityEngine;

namespace Ixmezo
{
    /// <summary>
    /// Per-prefab data for a building status icon: the message it represents and the materials used
    /// to tint its renderer.
    /// </summary>
    public class BuildingIconLayout : MonoBehaviour
    {
        public BuildingMessageType _buildingMessageType;
        public List<Material> _colors;
        public MeshRenderer _colorableMeshRenderer;
    }
}
