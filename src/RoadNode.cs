/*
 * Road graph vertex with an id, position, building flags and neighbour lists, converted to and
 * from RoadNodeSaveData. Save stores neighbours by id. Load restores only the id, the position and
 * the building-location flag, leaving neighbours for RoadGraph.Load to link.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Ixmezo
{
  public class RoadNode
  {
    /// <summary>
    /// -1 means unassigned; RoadGraph.AddRoadNode asserts this before handing out an id.
    /// </summary>
    public int _nodeId = -1;
    public List<RoadNode> _neighborNodes;
    public List<RoadConnexion> _neighborConnexions;
    public Vector3 _localPosition;
    public bool _isCollidingWithBuilding;
    public bool _isBuildingLocation;

    public SaveData.RoadNodeSaveData Save()
    {
      SaveData.RoadNodeSaveData roadNodeSaveData = new SaveData.RoadNodeSaveData();
      roadNodeSaveData._roadNodeId = _nodeId;
      roadNodeSaveData._neighborNodesIds = new List<int>();
      foreach(var neighborNode in _neighborNodes)
      {
        // Every neighbour must already have a graph id, as graph ids start at 1.
        UnityEngine.Assertions.Assert.IsTrue(neighborNode._nodeId > 0);
        roadNodeSaveData._neighborNodesIds.Add(neighborNode._nodeId);
      }
      roadNodeSaveData._localPosition = _localPosition;
      roadNodeSaveData._isBuildingLocation = _isBuildingLocation;
      
      return roadNodeSaveData;
    }

    public void Load(SaveData.RoadNodeSaveData roadNodeSaveData)
    {
      _nodeId = roadNodeSaveData._roadNodeId;
      _localPosition = roadNodeSaveData._localPosition;
      _isBuildingLocation = roadNodeSaveData._isBuildingLocation;
    }
  }
}
