/*
 * Keeps road nodes in a sparse 3D grid keyed by rounded local position, and records each
 * undirected road once. AddRoad and RemoveRoad keep both nodes' neighbour lists symmetric and
 * update the unique-road records, which are held as a set of (origin, destination) tuples plus an
 * origin-to-destination lookup to the same tuple. Save writes each grid cell with its nodes, and
 * the roads as id pairs. Load rebuilds the nodes, resolves neighbour ids in a second pass and
 * re-registers the roads, adding to whatever the graph already holds.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Ixmezo
{
  /// <summary>
  /// This class holds all roads, it's basically a 3D spatial grid of road nodes with fast access through an internal hash + spatial queries
  /// </summary>
  public class RoadGraph : IEnumerable<RoadNode>
  {
    /// <summary>
    /// Maps origin to destination to the tuple held in _uniqueRoads. A road is stored only under
    /// the orientation it was first added with, so every lookup checks both directions. RoadNode
    /// does not override equality, so keys compare by reference.
    /// </summary>
    private readonly Dictionary<RoadNode, Dictionary<RoadNode, Tuple<RoadNode, RoadNode>>> _uniqueRoadSet = 
      new Dictionary<RoadNode, Dictionary<RoadNode, Tuple<RoadNode, RoadNode>>>();
    private readonly HashSet<Tuple<RoadNode, RoadNode>> _uniqueRoads = new HashSet<Tuple<RoadNode, RoadNode>>();
    
    /// <summary>
    /// Sparse grid x -&gt; y -&gt; z -&gt; nodes in that cell; levels are created on demand and
    /// nothing here removes them.
    /// </summary>
    private readonly Dictionary<int, Dictionary<int, Dictionary<int, List<RoadNode>>>> _spatialGrid =
      new Dictionary<int, Dictionary<int, Dictionary<int, List<RoadNode>>>>();
    private int _size = 0;
    /// <summary>
    /// Next id to hand out. Starting at 1 keeps -1 free to mean unassigned, and RoadNode.Save
    /// asserts that neighbour ids are positive.
    /// </summary>
    private int _currentRoadId = 1;

    public int GetSize() { return _size; }
    /// <summary>
    /// Returns the live set, not a copy; changing it directly would leave _uniqueRoadSet out of
    /// step.
    /// </summary>
    public HashSet<Tuple<RoadNode, RoadNode>> GetUniqueRoads() { return _uniqueRoads; }

    public void AddRoadNode(RoadNode roadNode)
    {
      // Each axis is rounded to the nearest int; Mathf.RoundToInt sends halves to even, e.g. 2.5
      // to 2 and 3.5 to 4.
      int xIndex = Mathf.RoundToInt(roadNode._localPosition.x);
      int yIndex = Mathf.RoundToInt(roadNode._localPosition.y);
      int zIndex = Mathf.RoundToInt(roadNode._localPosition.z);

      List<RoadNode> roadNodesHolder = GetAndCreateGridCell(xIndex, yIndex, zIndex);

      // Should only ever be called once per road node
      UnityEngine.Assertions.Assert.AreEqual(-1, roadNode._nodeId);
      roadNode._nodeId = _currentRoadId++;
      
      roadNodesHolder.Add(roadNode);

      _size++;
    }

    /// <summary>
    /// Gathers every node in the 27 cells whose indices differ by at most one per axis from the
    /// rounded position. Actual distance is not checked, so the result is a coarse candidate list.
    /// Each node sits in one cell, so none is listed twice.
    /// </summary>
    public List<RoadNode> GetCloseNeighborsGridBased(Vector3 position)
    {
      List<RoadNode> neighbors = new List<RoadNode>();
      int xIndex = Mathf.RoundToInt(position.x);
      int yIndex = Mathf.RoundToInt(position.y);
      int zIndex = Mathf.RoundToInt(position.z);

      // Should we have a variable on how big this grid can be around the point queried?
      // Basically would the caller need to know how big the grid to collect is?
      neighbors.AddRange(GetCellContent(xIndex + 1, yIndex + 1, zIndex + 1));
      neighbors.AddRange(GetCellContent(xIndex + 1, yIndex + 1, zIndex    ));
      neighbors.AddRange(GetCellContent(xIndex + 1, yIndex + 1, zIndex - 1));
      neighbors.AddRange(GetCellContent(xIndex + 1, yIndex    , zIndex + 1));
      neighbors.AddRange(GetCellContent(xIndex + 1, yIndex    , zIndex    ));
      neighbors.AddRange(GetCellContent(xIndex + 1, yIndex    , zIndex - 1));
      neighbors.AddRange(GetCellContent(xIndex + 1, yIndex - 1, zIndex + 1));
      neighbors.AddRange(GetCellContent(xIndex + 1, yIndex - 1, zIndex    ));
      neighbors.AddRange(GetCellContent(xIndex + 1, yIndex - 1, zIndex - 1));
      neighbors.AddRange(GetCellContent(xIndex    , yIndex + 1, zIndex + 1));
      neighbors.AddRange(GetCellContent(xIndex    , yIndex + 1, zIndex    ));
      neighbors.AddRange(GetCellContent(xIndex    , yIndex + 1, zIndex - 1));
      neighbors.AddRange(GetCellContent(xIndex    , yIndex    , zIndex + 1));
      // The query's own cell, so a node sitting at the position itself is returned too.
      neighbors.AddRange(GetCellContent(xIndex    , yIndex    , zIndex    ));
      neighbors.AddRange(GetCellContent(xIndex    , yIndex    , zIndex - 1));
      neighbors.AddRange(GetCellContent(xIndex    , yIndex - 1, zIndex + 1));
      neighbors.AddRange(GetCellContent(xIndex    , yIndex - 1, zIndex    ));
      neighbors.AddRange(GetCellContent(xIndex    , yIndex - 1, zIndex - 1));
      neighbors.AddRange(GetCellContent(xIndex - 1, yIndex + 1, zIndex + 1));
      neighbors.AddRange(GetCellContent(xIndex - 1, yIndex + 1, zIndex    ));
      neighbors.AddRange(GetCellContent(xIndex - 1, yIndex + 1, zIndex - 1));
      neighbors.AddRange(GetCellContent(xIndex - 1, yIndex    , zIndex + 1));
      neighbors.AddRange(GetCellContent(xIndex - 1, yIndex    , zIndex    ));
      neighbors.AddRange(GetCellContent(xIndex - 1, yIndex    , zIndex - 1));
      neighbors.AddRange(GetCellContent(xIndex - 1, yIndex - 1, zIndex + 1));
      neighbors.AddRange(GetCellContent(xIndex - 1, yIndex - 1, zIndex    ));
      neighbors.AddRange(GetCellContent(xIndex - 1, yIndex - 1, zIndex - 1));

      return neighbors;
    }

    /// <summary>
    /// Returns the cell's own list when it exists, otherwise a new empty list. Unlike
    /// GetAndCreateGridCell it never adds cells, and the caller above only copies from it.
    /// </summary>
    private List<RoadNode> GetCellContent(int x, int y, int z)
    {
      List<RoadNode> roadNodesHolder = new List<RoadNode>();
      if(_spatialGrid.TryGetValue(x, out var yLayer))
      {
        if(yLayer.TryGetValue(y, out var zLayer))
        {
          if(zLayer.TryGetValue(z, out var roadNodes))
          {
            roadNodesHolder = roadNodes;
          }
        }
      }

      return roadNodesHolder;
    }
    
    /// <summary>
    /// Lists each node as [id] position with its neighbours tab-indented below, in the grid's
    /// enumeration order; each node needs a non-null neighbour list.
    /// </summary>
    public StringBuilder DumpToStringBuilder()
    {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.AppendLine("Road Graph Dump");
      foreach(var xLayer in _spatialGrid)
      {
        foreach(var yLayer in xLayer.Value)
        {
          foreach(var zLayer in yLayer.Value)
          {
            foreach(var roadNode in zLayer.Value)
            {
              stringBuilder.AppendLine($"[{roadNode._nodeId}] {roadNode._localPosition}");
              foreach(var roadNodeNeighbor in roadNode._neighborNodes)
              {
                stringBuilder.AppendLine($"\t[{roadNodeNeighbor._nodeId}] {roadNodeNeighbor._localPosition}");
              }
            }
          }
        }
      }

      return stringBuilder;
    }

    /// <summary>
    /// Lazily walks x, y, z and the cell list, so nodes come out grouped by cell rather than by id.
    /// </summary>
    public IEnumerator<RoadNode> GetEnumerator()
    {
      foreach(var xSpatialGrid in _spatialGrid)
      {
        foreach(var ySpatialGrid in xSpatialGrid.Value)
        {
          foreach(var zSpatialGrid in ySpatialGrid.Value)
          {
            foreach(var roadNode in zSpatialGrid.Value)
            {
              yield return roadNode;
            }
          }
        }
      }
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    /// <summary>
    /// Removes road between origin and destination if they were connected to each other
    /// </summary>
    public void RemoveRoad(RoadNode origin, RoadNode destination)
    {
      // List.Remove just returns false when a link is absent, so one-sided links are tolerated
      // here; the unique-road record, however, is asserted to exist.
      origin._neighborNodes.Remove(destination);
      destination._neighborNodes.Remove(origin);
      
      RemoveFromUniqueRoad(origin, destination);
    }
    
    /// <summary>
    /// Checks both orientations because AddToUniqueRoads stores a road only under the origin it was
    /// first given; an emptied inner dictionary is left in place.
    /// </summary>
    private void RemoveFromUniqueRoad(RoadNode origin, RoadNode destination)
    {
      bool found = false;
      if (_uniqueRoadSet.TryGetValue(origin, out var roadNodeTupleDictionary) && roadNodeTupleDictionary.ContainsKey(destination))
      {
        _uniqueRoads.Remove(roadNodeTupleDictionary[destination]);
        roadNodeTupleDictionary.Remove(destination);
        found = true;
      }
      else if (_uniqueRoadSet.TryGetValue(destination, out roadNodeTupleDictionary) && roadNodeTupleDictionary.ContainsKey(origin))
      {
        _uniqueRoads.Remove(roadNodeTupleDictionary[origin]);
        roadNodeTupleDictionary.Remove(origin);
        found = true;
      }
      // With Unity assertions compiled out, a road that was never registered is passed over
      // silently.
      UnityEngine.Assertions.Assert.IsTrue(found, $"Road {origin._localPosition} -> {destination._localPosition} is supposed to exist");
    }
    
    /// <summary>
    /// Adds each missing direction of the link, and registers the road only if at least one
    /// direction was new. E.g. if A already lists B but B lacks A, B gains A, and the road is
    /// registered unless either orientation is already known. Both nodes need a non-null
    /// _neighborNodes, which RoadNode leaves null and only Load here creates.
    /// </summary>
    public void AddRoad(RoadNode origin, RoadNode destination)
    {
      bool added = false;
      if (!origin._neighborNodes.Contains(destination))
      {
        origin._neighborNodes.Add(destination);
        added = true;
      }

      if (!destination._neighborNodes.Contains(origin))
      {
        destination._neighborNodes.Add(origin);
        added = true;
      }
      
      if (added)
      {
        AddToUniqueRoads(origin, destination);
      }
    }

    /// <summary>
    /// contains ends false only when neither origin -&gt; destination nor destination -&gt; origin
    /// is stored; the nested branches spell that out for each missing outer key. E.g. with B -&gt;
    /// A stored, AddToUniqueRoads(A, B) finds A under B and adds nothing, so the first orientation
    /// seen is kept.
    /// </summary>
    public void AddToUniqueRoads(RoadNode origin, RoadNode destination)
    {
      bool contains = true;
      if (_uniqueRoadSet.ContainsKey(origin))
      {
        if (!_uniqueRoadSet[origin].ContainsKey(destination))
        {
          if (_uniqueRoadSet.ContainsKey(destination))
          {
            if (!_uniqueRoadSet[destination].ContainsKey(origin))
            {
              contains = false;
            }
          }
          else
          {
            contains = false;
          }
        }
      }
      else if (_uniqueRoadSet.ContainsKey(destination))
      {
        if (!_uniqueRoadSet[destination].ContainsKey(origin))
        {
          contains = false;
        }
      }
      else
      {
        contains = false;
      }

      if (!contains)
      {
        if (!_uniqueRoadSet.ContainsKey(origin))
        {
          _uniqueRoadSet.Add(origin, new Dictionary<RoadNode, Tuple<RoadNode, RoadNode>>());
        }
        
        // Absence was checked above, so this guards the lookup's one-entry-per-road rule.
        UnityEngine.Assertions.Assert.IsFalse(_uniqueRoadSet[origin].ContainsKey(destination));
        var tuple = new Tuple<RoadNode, RoadNode>(origin, destination);
        _uniqueRoadSet[origin].Add(destination, tuple);
        _uniqueRoads.Add(tuple);
      }
    }
    

    /// <summary>
    /// Returns the cell's live list, creating any missing x, y or z level on the way.
    /// </summary>
    private List<RoadNode> GetAndCreateGridCell(int xIndex, int yIndex, int zIndex)
    {
      if(!_spatialGrid.ContainsKey(xIndex))
      {
        _spatialGrid.Add(xIndex, new Dictionary<int, Dictionary<int, List<RoadNode>>>());
      }
      var yLayer = _spatialGrid[xIndex];
      if(!yLayer.ContainsKey(yIndex))
      {
        yLayer.Add(yIndex, new Dictionary<int, List<RoadNode>>());
      }
      var zLayer = yLayer[yIndex];
      if(!zLayer.ContainsKey(zIndex))
      {
        zLayer.Add(zIndex, new List<RoadNode>());
      }
      return zLayer[zIndex];
    }

    /// <summary>
    /// Writes one entry per grid cell with its index and node data, then every unique road as an
    /// (origin id, destination id) pair in its stored orientation.
    /// </summary>
    public SaveData.NavigationGraphSaveData Save()
    {
      SaveData.NavigationGraphSaveData navigationGraphSaveData = new SaveData.NavigationGraphSaveData();
      navigationGraphSaveData._roadNodes = new List<Tuple<Vector3Int, List<SaveData.RoadNodeSaveData>>>();
      foreach(var xSpatialGrid in _spatialGrid)
      {
        foreach(var ySpatialGrid in xSpatialGrid.Value)
        {
          foreach(var zSpatialGrid in ySpatialGrid.Value)
          {
            List<SaveData.RoadNodeSaveData> roadNodeSaveDatas = new List<SaveData.RoadNodeSaveData>();
            foreach(var roadNode in zSpatialGrid.Value)
            {
              roadNodeSaveDatas.Add(roadNode.Save());
            }
            navigationGraphSaveData._roadNodes.Add(new Tuple<Vector3Int, List<SaveData.RoadNodeSaveData>>(new Vector3Int(xSpatialGrid.Key, ySpatialGrid.Key, zSpatialGrid.Key), roadNodeSaveDatas));
          }
        }
      }
      navigationGraphSaveData._uniqueRoads = new List<Tuple<int, int>>();
      foreach(var uniqueRoad in _uniqueRoads)
      {
        navigationGraphSaveData._uniqueRoads.Add(new Tuple<int, int>(uniqueRoad.Item1._nodeId, uniqueRoad.Item2._nodeId));
      }
     
      return navigationGraphSaveData;
    }

    /// <summary>
    /// Works in three passes: create nodes in their saved cells, link neighbours by id once all
    /// nodes exist, then re-register the unique roads. A node id seen twice makes Dictionary.Add
    /// throw, and a neighbour or road id missing from the save makes the indexer throw
    /// KeyNotFoundException.
    /// </summary>
    public void Load(SaveData.NavigationGraphSaveData navigationGraphSaveData)
    {
      Dictionary<int, Tuple<RoadNode, List<int>>> fastRoadByIds = new Dictionary<int, Tuple<RoadNode, List<int>>>();
      foreach(var (index, roadNodeSaveDatas) in navigationGraphSaveData._roadNodes)
      {
        List<RoadNode> roadNodes = GetAndCreateGridCell(index.x, index.y, index.z);
        foreach(var roadNodeSaveData in roadNodeSaveDatas)
        {
          RoadNode roadNode = new RoadNode();
          roadNode.Load(roadNodeSaveData);
          roadNodes.Add(roadNode);
          _size++;
          // Raw neighbour ids are kept until the second pass because a neighbour may be listed
          // later in the save.
          fastRoadByIds.Add(roadNodeSaveData._roadNodeId, new Tuple<RoadNode, List<int>>(roadNode, roadNodeSaveData._neighborNodesIds));
          // The next id follows the highest loaded one; starting from 1, loaded ids 3 and 7 leave
          // it at 8.
          _currentRoadId = Mathf.Max(_currentRoadId, roadNodeSaveData._roadNodeId + 1);
        }
      }

      foreach(var (_, roadItem) in fastRoadByIds)
      {
        // A fresh list replaces any previous one, as RoadNode.Load does not touch neighbours.
        roadItem.Item1._neighborNodes = new List<RoadNode>();
        foreach(var neighborId in roadItem.Item2)
        {
          roadItem.Item1._neighborNodes.Add(fastRoadByIds[neighborId].Item1);
        }
      }

      foreach(var (item1, item2) in navigationGraphSaveData._uniqueRoads)
      {
        // AddToUniqueRoads is used rather than AddRoad because the neighbour lists are already
        // complete; the saved order fixes which node is the origin.
        AddToUniqueRoads(fastRoadByIds[item1].Item1, fastRoadByIds[item2].Item1);
      }
    }
  }
}
