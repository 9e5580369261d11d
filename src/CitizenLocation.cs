/*
 * Pairs a local position with the kind of citizen location it is.
 */
using Ixmezo.Types;
using Ixmezo.Utilities;

using UnityEngine;

namespace Ixmezo
{
    public class CitizenLocation
    {
        public Vector3 _localPosition;
        public CitizenLocationType _locationType;
    }
}
