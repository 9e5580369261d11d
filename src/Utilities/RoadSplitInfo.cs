/*
 * Plain holder pairing a new road node with a pair of road nodes.
 */
using System;
using UnityEngine;

namespace Ixmezo.Utilities {
	public class RoadSplitInfo {
		public RoadNode newRoadNode;
		public Tuple<RoadNode, RoadNode> currentConnexionRoad;
	}
}
