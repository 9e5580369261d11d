using System.Collections.Generic;
using UnityEngine;

namespace Ixmezo
{
    /// <summary>
    /// Represents a single face defined by its vertices.
    /// </summary>
    public struct Face
    {
        /// <summary>
        /// List of vertices that define the face's corners.
        /// </summary>
        public List<Vector3> _vertex;
    }
}
