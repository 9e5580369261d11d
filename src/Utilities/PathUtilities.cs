/*
 * Builds road networks on a spherical planet and finds paths over them. OptimisedGrowPath and
 * OptimisedGrowPathCoroutine run a best-first search over RoadNode neighbour lists and rank nodes
 * by cost so far plus the straight-line distance left. The coroutine variant spreads its work over
 * several frames. GetPathOrCreateConnexionCoroutine first looks for a path, and if there is none
 * or it is too long, it calls CreateConnexionBetweenCoroutine. That method picks where a new road
 * should join the network, and UpdateRoadGraph then subdivides the road, merges its nodes and
 * splits any crossings. The RoadGraph passed in is changed in place, and separate helpers flag
 * road nodes that touch building colliders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ixmezo.Buildings;
using UnityEngine;
using UnityEngine.Assertions;

namespace Ixmezo.Utilities {
    public static class PathUtilities {
        #region Debug
        public static void DebugUpdateRoadGraph(ref System.Text.StringBuilder roadGraphDump, Tuple<Vector3, Vector3> road, float radius, float maxRoadSegmentSize) {
        }
        #endregion
        #region Path & RoadNodes
        /// <summary>
        /// Searches directly between two nodes that are already known. The roadGraph argument plays
        /// no part in the search.
        /// </summary>
        public static List<RoadNode> GetRoadNodePath(RoadNode originRoadNode, RoadNode destinationRoadNode, RoadGraph roadGraph) {
            List<RoadNode> roadNodePath = OptimisedGrowPath(originRoadNode, destinationRoadNode);
            return roadNodePath;
        }

        /// <summary>
        /// Snaps each position to a nearby graph node with GetClosestNodeGridBased and then
        /// searches between those nodes. Two positions close to the same node give a one-node path.
        /// </summary>
        public static List<RoadNode> GetRoadNodePath(Vector3 originLocalPosition, Vector3 destinationLocalPosition, RoadGraph roadGraph) {
            RoadNode originClosestNode = GetClosestNodeGridBased(originLocalPosition, roadGraph);
            RoadNode destinationClosestNode = GetClosestNodeGridBased(destinationLocalPosition, roadGraph);
            return GetRoadNodePath(originClosestNode, destinationClosestNode, roadGraph);
        }

        /// <summary>
        /// Positional form of the coroutine search. It snaps both positions to nodes, waits for the
        /// node-based coroutine, and passes only the node list to onResult, dropping the PathInfo
        /// wrapper.
        /// </summary>
        public static IEnumerator GetRoadNodePathCoroutine(Planet planet, Vector3 originLocalPosition, Vector3 destinationLocalPosition, RoadGraph roadGraph, Action<List<RoadNode>> onResult) {
            RoadNode originClosestNode = PathUtilities.GetClosestNodeGridBased(originLocalPosition, roadGraph);
            RoadNode destinationClosestNode = PathUtilities.GetClosestNodeGridBased(destinationLocalPosition, roadGraph);
            yield return GetRoadNodePathCoroutine(planet, originClosestNode, destinationClosestNode, (resultPathInfo) => {
                onResult.Invoke(resultPathInfo.path);
            });
        }

        /// <summary>
        /// Holds the search state for one RoadNode during one search. These records are created per
        /// call and are never shared between searches.
        /// </summary>
        public class PathNode {
            public RoadNode _node;
            public PathNode _previousNode;
            /// <summary>
            /// Heuristic: the straight-line distance from this node to the destination node, set
            /// once when the record is created.
            /// </summary>
            public float _estimatedDistanceToDestination;
            /// <summary>
            /// Cheapest known cost from the origin, including maluses and collision multipliers. It
            /// starts at infinity for discovered nodes so that the first relaxation always
            /// succeeds. The origin keeps the default of 0.
            /// </summary>
            public float _shortestDistanceFromOrigin;
            /// <summary>
            /// Cost so far plus the heuristic, used to order the open list. It stays 0 on the
            /// origin, which is fine because the origin is expanded first.
            /// </summary>
            public float _totalDistance;
        }
        #endregion

        /// <summary>
        /// Synchronous best-first search. pathNodes maps each discovered RoadNode to its record.
        /// sortedOpenNodes is kept in ascending _totalDistance order, so index 0 is always the next
        /// node to expand. The method returns the node list from origin to destination, returns
        /// only [origin] when both are the same node, and returns an empty list when the open list
        /// runs dry.
        /// </summary>
        public static List<RoadNode> OptimisedGrowPath(RoadNode originNode, RoadNode destinationNode) {
            Dictionary<RoadNode, PathNode> pathNodes = new Dictionary<RoadNode, PathNode>();
            List<PathNode> sortedOpenNodes = new List<PathNode>();
            HashSet<PathNode> closedNodes = new HashSet<PathNode>();

            PathNode originPathNode = new PathNode {
                _node = originNode,
                _estimatedDistanceToDestination = Vector3.Distance(originNode._localPosition, destinationNode._localPosition)
            };

            // The origin is both discovered and open. Its _shortestDistanceFromOrigin is the
            // default 0, which is the base cost for all later relaxations.
            pathNodes.Add(originNode, originPathNode);
            sortedOpenNodes.Add(originPathNode);

            // The search stops as soon as the destination is the cheapest open node, not when it
            // is first discovered. A shorter route found later can still replace its parent before
            // it reaches the front.
            while (sortedOpenNodes[0]._node != destinationNode) {
                PathNode minimalDistanceNode = sortedOpenNodes[0];
                sortedOpenNodes.RemoveAt(0);
                closedNodes.Add(minimalDistanceNode);

                // Expands the cheapest node along its _neighborNodes. Links are followed one way,
                // so a node reachable only through another node's list is never reached from here.
                for (int neighborIndex = 0; neighborIndex < minimalDistanceNode._node._neighborNodes.Count; neighborIndex++) {
                    RoadNode neighborNode = minimalDistanceNode._node._neighborNodes[neighborIndex];
                    bool isExistingNodeInOpenList = false;
                    PathNode existingNode = null;
                    // First time this neighbour is seen: create its record with infinite cost so
                    // the relaxation below sets its parent and is then inserted into the open
                    // list.
                    if (!pathNodes.ContainsKey(neighborNode)) {
                        float estimatedDistanceToDestination = Vector3.Distance(neighborNode._localPosition, destinationNode._localPosition);
                        existingNode = new PathNode {
                            _node = neighborNode,
                            _estimatedDistanceToDestination = estimatedDistanceToDestination,
                            _shortestDistanceFromOrigin = float.PositiveInfinity
                        };
                        pathNodes.Add(neighborNode, existingNode);
                        isExistingNodeInOpenList = true;
                    } else {
                        PathNode neighborPathNode = pathNodes[neighborNode];
                        // An open neighbour is taken out of the list so that it can be inserted
                        // again at the position its possibly lowered total requires. A closed
                        // neighbour still goes through the relaxation below but is not queued
                        // again.
                        if (!closedNodes.Contains(neighborPathNode)) {
                            if (sortedOpenNodes.Contains(neighborPathNode)) {
                                // We want to update this node parent
                                existingNode = neighborPathNode;
                                sortedOpenNodes.Remove(neighborPathNode);
                            }
                            isExistingNodeInOpenList = true;
                        } else {
                            // We don't want to do anything, this node is already closed
                            existingNode = neighborPathNode;
                        }
                    }

                    // Relaxes the edge from the expanded node to this neighbour and may lower its
                    // cost, parent and total.
                    UpdateSelectedNodeIfNeeded(minimalDistanceNode, existingNode);

                    // Linear sorted insertion: the node goes before the first entry with a
                    // strictly larger total. Ties therefore stay in arrival order. Example: totals
                    // [3, 5, 5, 8] with a new total of 5 insert at index 3.
                    if (isExistingNodeInOpenList) {
                        int openNodeIndex = 0;
                        for (; openNodeIndex < sortedOpenNodes.Count; openNodeIndex++) {
                            if (existingNode._totalDistance < sortedOpenNodes[openNodeIndex]._totalDistance) {
                                break;
                            }
                        }
                        sortedOpenNodes.Insert(openNodeIndex, existingNode);
                    }

                    existingNode = null;
                }

                // Cancel if no neighbor can lead to a path
                if (sortedOpenNodes.Count <= 0) {
                    Debug.Log($"<color=red>No path is found to the destination</color>");
                    sortedOpenNodes.Clear();
                    break;
                }
            }

            // Rebuilds the path by following _previousNode back from the destination to the
            // origin, whose parent is null, and inserting each node at the front. This gives
            // origin-first order.
            List<RoadNode> resultPath = new List<RoadNode>();
            // The open list is empty only on the no-path branch, which leaves the result empty.
            if (sortedOpenNodes.Count > 0) {
                PathNode previousNode = sortedOpenNodes[0];
                do {
                    resultPath.Insert(0, previousNode._node);
                    previousNode = previousNode._previousNode;
                } while (previousNode != null);
            }

            return resultPath;
        }

        /// <summary>
        /// Computes the edge cost and, if that gives a cheaper route, rewires the neighbour to come
        /// through currentNode. The cost starts as the Euclidean distance and is multiplied by the
        /// malus of every matching connexion entry, so duplicate entries compound.
        /// </summary>
        private static void UpdateSelectedNodeIfNeeded(PathNode currentNode, PathNode selectedNeighbor) {
            float distanceFromCurrentNode = Vector3.Distance(selectedNeighbor._node._localPosition, currentNode._node._localPosition);
            // Connexion maluses only exist on nodes whose _neighborConnexions list is set, for
            // example the temporary origin node built in
            // GetShortestPathAlongAllCloseNodesCoroutine. Example: a 2-unit edge with a malus of
            // 1.5 costs 3.
            if (currentNode._node._neighborConnexions != null)
                for (int connexionIndex = 0; connexionIndex < currentNode._node._neighborConnexions.Count; connexionIndex++) {
                    RoadConnexion roadConnexion = currentNode._node._neighborConnexions[connexionIndex];
                    if (roadConnexion._neighbor == selectedNeighbor._node) {
                        distanceFromCurrentNode *= roadConnexion._connexionMalus;
                    }
                }

            // Entering a node flagged as colliding with a building costs more, so searches prefer
            // routes around buildings without forbidding them.
            if (selectedNeighbor._node._isCollidingWithBuilding) {
                distanceFromCurrentNode *= Config.COLLIDING_ROAD_NODE_MULTIPLIER;
            }

            float currentPathDistance = currentNode._shortestDistanceFromOrigin + distanceFromCurrentNode;
            // A strict comparison keeps the first parent found when costs tie. Both the cost and
            // the total are updated together so that the open-list ordering stays consistent.
            if (currentPathDistance < selectedNeighbor._shortestDistanceFromOrigin) {
                selectedNeighbor._shortestDistanceFromOrigin = currentPathDistance;
                selectedNeighbor._previousNode = currentNode;
                selectedNeighbor._totalDistance = currentPathDistance + selectedNeighbor._estimatedDistanceToDestination;
            }
        }

        /// <summary>
        /// Returns the ordered positions for one road: the origin, every subdivision point from
        /// GetRoadSplit, and then the destination. Consecutive entries are the segments to be
        /// linked.
        /// </summary>
        public static List<Vector3> GetRoadNodes(Tuple<Vector3, Vector3> road, float radius, float maxRoadSegmentSize) {
            List<Vector3> roadNodes = new List<Vector3>();

            Vector3 originPosition = road.Item1;
            Vector3 destinationPosition = road.Item2;

            roadNodes.Add(originPosition);
            roadNodes.AddRange(GetRoadSplit(road, radius, maxRoadSegmentSize));
            roadNodes.Add(destinationPosition);

            return roadNodes;
        }

        /// <summary>
        /// Recursive bisection. A segment longer than maxRoadSegmentSize is split at its midpoint,
        /// and each half is processed again. The points come back in order from Item1 to Item2,
        /// with both endpoints left out. A segment within the limit contributes no points.
        /// </summary>
        private static List<Vector3> GetRoadSplit(Tuple<Vector3, Vector3> road, float radius, float maxRoadSegmentSize) {
            List<Vector3> roadNodes = new List<Vector3>();
            float roadSize = Vector3.Distance(road.Item1, road.Item2);

            if (roadSize > maxRoadSegmentSize) {

                // The chord midpoint lies inside the sphere. Normalising it and scaling by radius
                // lifts it onto the surface, so the subdivided road follows the planet's curve
                // instead of cutting through it.
                Vector3 middlePoint = (road.Item1 + road.Item2) / 2;
                Vector3 middlePointNormalized = middlePoint.normalized;
                middlePoint = middlePointNormalized * radius;

                // Compute both sides of the road
                roadNodes.AddRange(GetRoadSplit(new Tuple<Vector3, Vector3>(road.Item1, middlePoint), radius, maxRoadSegmentSize));

                // The left half's points, then the midpoint, then the right half's points keep the
                // list ordered along the road. Example: a road of about 20 with a limit of 8 gives
                // roughly [quarter, mid, three-quarter].
                roadNodes.Add(middlePoint);
                roadNodes.AddRange(GetRoadSplit(new Tuple<Vector3, Vector3>(middlePoint, road.Item2), radius, maxRoadSegmentSize));
            }

            return roadNodes;
        }

        /// <summary>
        /// Adds a road to the graph. First it places subdivided nodes, reusing existing nodes
        /// within Config.MERGE_NODE_THRESHOLD. Then it splits every existing road that the new
        /// segments cross, and finally it links the resulting segments. It returns only the nodes
        /// created in the first step. Intersection nodes added during splitting are not included.
        /// </summary>
        public static List<RoadNode> UpdateRoadGraph(ref RoadGraph roadGraph, Tuple<Vector3, Vector3> road, float radius, Transform planetTransform = null) {
            List<RoadNode> roadNodes = new List<RoadNode>();
            List<RoadNode> newRoadNodes = new List<RoadNode>();

            List<Tuple<RoadNode, RoadNode>> newRoads = new List<Tuple<RoadNode, RoadNode>>();

            // This is the chord length whose sagitta on a circle of this radius equals
            // Config.MAX_ROAD_SAGITTA, using c = 2·sqrt(2Rs − s²). Example: R = 10 and s = 1 give
            // 2·sqrt(19) ≈ 8.72, so no segment bulges further than s from the surface.
            float roadNodeDistance = Mathf.Sqrt(2f * Config.MAX_ROAD_SAGITTA * radius - Config.MAX_ROAD_SAGITTA * Config.MAX_ROAD_SAGITTA) * 2f;
            List<Vector3> startingRoadNodes = GetRoadNodes(road, radius, roadNodeDistance);

            // AddNodeToGraph appends exactly one node per position to roadNodes, so
            // roadNodes[index] matches startingRoadNodes[index]. Consecutive pairs form the new
            // segments, which are held back from the graph until the crossings are resolved.
            for (int index = 0; index < startingRoadNodes.Count; index++) {
                Vector3 roadNodePosition = startingRoadNodes[index];
                AddNodeToGraph(roadGraph, roadNodePosition, roadNodes, newRoadNodes);
                if (index > 0) {
                    newRoads.Add(new Tuple<RoadNode, RoadNode>(roadNodes[index - 1], roadNodes[index]));
                }
            }

            // A copy of the unique roads taken before the new segments are added. SplitRoad
            // changes the graph inside the loop, but iteration stays over this fixed list.
            List<Tuple<RoadNode, RoadNode>> roads = new List<Tuple<RoadNode, RoadNode>>(roadGraph.GetUniqueRoads());

            for (int connexionRoadIndex = 0; connexionRoadIndex < roads.Count; connexionRoadIndex++) {
                Tuple<RoadNode, RoadNode> currentConnexionRoad = roads[connexionRoadIndex];
                RoadNode currentOriginRoadNode = currentConnexionRoad.Item1;
                RoadNode currentDestinationRoadNode = currentConnexionRoad.Item2;

                Vector3 currentRoadMiddle = (currentOriginRoadNode._localPosition + currentDestinationRoadNode._localPosition) / 2;
                float currentRoadHalfLength = Vector3.Distance(currentOriginRoadNode._localPosition, currentDestinationRoadNode._localPosition) / 2;

                List<Tuple<RoadNode, RoadNode>> newRoadsForConnexion = new List<Tuple<RoadNode, RoadNode>>();
                List<Tuple<RoadNode, RoadNode>> newRoadsForConnexionCleaner = new List<Tuple<RoadNode, RoadNode>>();
                for (int splittingCandidateRoadIndex = 0; splittingCandidateRoadIndex < newRoads.Count; splittingCandidateRoadIndex++) {
                    Tuple<RoadNode, RoadNode> splittingCandidateRoad = newRoads[splittingCandidateRoadIndex];
                    RoadNode splittingOriginRoadNode = splittingCandidateRoad.Item1;
                    RoadNode splittingDestinationRoadNode = splittingCandidateRoad.Item2;

                    // Segments that share an endpoint with the existing road already meet at a
                    // node, so they are not tested for crossing.
                    if (!ReferenceEquals(currentOriginRoadNode, splittingOriginRoadNode) && !ReferenceEquals(currentOriginRoadNode, splittingDestinationRoadNode) && !ReferenceEquals(currentDestinationRoadNode, splittingOriginRoadNode) && !ReferenceEquals(currentDestinationRoadNode, splittingDestinationRoadNode)) {
                        Vector3 candidateMiddle = (splittingOriginRoadNode._localPosition + splittingDestinationRoadNode._localPosition) / 2;
                        float candidateHalfLength = Vector3.Distance(splittingOriginRoadNode._localPosition, splittingDestinationRoadNode._localPosition) / 2;
                        // Cheap rejection: if the midpoints are further apart than the two
                        // half-lengths added together, the segments cannot touch. Only then is the
                        // line-to-line closest-point test run.
                        if (Vector3.Distance(currentRoadMiddle, candidateMiddle) <= currentRoadHalfLength + candidateHalfLength) {
                            if (MathUtilities.ClosestPointsOnTwoLines(out Vector3 closestPointOnRoad, out Vector3 closestPointOnCandidate, currentOriginRoadNode._localPosition, currentDestinationRoadNode._localPosition, splittingOriginRoadNode._localPosition, splittingDestinationRoadNode._localPosition)) {
                                float intersectionDistance = Vector3.Distance(closestPointOnRoad, closestPointOnCandidate);

                                // Roads on a sphere are chords, so crossing roads may pass
                                // slightly apart instead of meeting. A gap up to the allowed
                                // sagitta plus 5% still counts as a crossing.
                                if (intersectionDistance <= Config.MAX_ROAD_SAGITTA * 1.05f) {
                                    // The closest points are computed on the infinite lines, so
                                    // both must also fall within their own segments before the
                                    // crossing is accepted.
                                    if (MathUtilities.IsPointContainedInVector(currentOriginRoadNode._localPosition, currentDestinationRoadNode._localPosition, closestPointOnRoad) && MathUtilities.IsPointContainedInVector(splittingOriginRoadNode._localPosition, splittingDestinationRoadNode._localPosition, closestPointOnCandidate)) {
                                        // The junction is placed halfway between the two closest
                                        // points, so both roads bend equally to meet at it.
                                        Vector3 newNodeLocalPosition = (closestPointOnRoad + closestPointOnCandidate) / 2f;

                                        RoadNode newRoadNode = new RoadNode {
                                            _localPosition = newNodeLocalPosition,
                                            _neighborNodes = new List<RoadNode>()
                                        };
                                        RoadSplitInfo roadSplitInfo = new RoadSplitInfo {
                                            currentConnexionRoad = currentConnexionRoad,
                                            newRoadNode = newRoadNode
                                        };

                                        // The existing road is replaced in the graph right away.
                                        // The candidate segment, which is not yet in the graph, is
                                        // replaced in newRoads by its two halves through the new
                                        // junction.
                                        SplitRoad(ref roadGraph, roadSplitInfo);

                                        // The replacements are gathered and applied after the
                                        // inner loop, so newRoads is not changed while it is being
                                        // indexed. The halves are then tested against the later
                                        // existing roads.
                                        newRoadsForConnexionCleaner.Add(splittingCandidateRoad);
                                        newRoadsForConnexion.Add(new Tuple<RoadNode, RoadNode>(splittingOriginRoadNode, newRoadNode));
                                        newRoadsForConnexion.Add(new Tuple<RoadNode, RoadNode>(newRoadNode, splittingDestinationRoadNode));
                                    }
                                }
                            }
                        }
                    }
                }

                // Clean
                foreach (var cleaner in newRoadsForConnexionCleaner) {
                    newRoads.Remove(cleaner);
                }

                // Update
                foreach (var connexion in newRoadsForConnexion) {
                    newRoads.Add(connexion);
                }

                // Stops testing further existing roads once splitting has produced more than 100
                // pending segments. The segments produced so far are still added below.
                if (newRoads.Count > 100) {
                    Debug.LogError($"{road} cannot be updated, it creates too much splitted roads");
                    break;
                }
            }

            if (newRoads.Count > 10) {
                Debug.Log($"<color=yellow>{"newRoads"} size: {newRoads.Count}</color>");
            }

            // After the split we add back the road to the graph
            foreach (var newRoad in newRoads) {
                // Only now do the new segments, including any split halves, become roads in the
                // graph.
                roadGraph.AddRoad(newRoad.Item1, newRoad.Item2);
            }

            return newRoadNodes;
        }

        /// <summary>
        /// Either reuses the nearest existing node within the merge threshold or creates, registers
        /// and records a new one. In both cases exactly one node is appended to roadNodes.
        /// </summary>
        private static void AddNodeToGraph(RoadGraph roadGraph, Vector3 roadNodePosition, List<RoadNode> roadNodes, List<RoadNode> newRoadNodes) {
            RoadNode mergedNode = TryToGetMergedNode(roadNodePosition, roadGraph, Config.MERGE_NODE_THRESHOLD);
            if (mergedNode != null) {
                roadNodes.Add(mergedNode);
            } else {
                RoadNode newRoadNode = new RoadNode {
                    _localPosition = roadNodePosition,
                    _neighborNodes = new List<RoadNode>()
                };
                roadNodes.Add(newRoadNode);
                roadGraph.AddRoadNode(newRoadNode);
                newRoadNodes.Add(newRoadNode);
            }
        }

        /// <summary>
        /// Among the candidates returned by GetCloseNeighborsGridBased, picks the nearest node
        /// strictly closer than mergeThreshold. It returns null when no candidate qualifies.
        /// </summary>
        private static RoadNode TryToGetMergedNode(Vector3 roadNodePosition, RoadGraph roadGraph, float mergeThreshold) {
            RoadNode selectedNode = null;
            List<RoadNode> closeNeighbors = roadGraph.GetCloseNeighborsGridBased(roadNodePosition);
            float closestDistance = float.PositiveInfinity;
            foreach (RoadNode closeNeighborNode in closeNeighbors) {
                float distanceFromNeighbor = Vector3.Distance(closeNeighborNode._localPosition, roadNodePosition);
                if (distanceFromNeighbor < mergeThreshold) {
                    if (distanceFromNeighbor < closestDistance) {
                        selectedNode = closeNeighborNode;
                        closestDistance = distanceFromNeighbor;
                    }
                }
            }
            return selectedNode;
        }

        #region Used Methods

        /// <summary>
        /// Picks the nearest node among the candidates returned by GetCloseNeighborsGridBased. When
        /// there are no candidates, it falls back to whichever node the graph enumerates first,
        /// which need not be the nearest.
        /// </summary>
        public static RoadNode GetClosestNodeGridBased(Vector3 originLocalPosition, RoadGraph roadGraph) {
            List<RoadNode> closeNeighbors = roadGraph.GetCloseNeighborsGridBased(originLocalPosition);

            RoadNode selectedNode = null;
            // The first candidate is used as the starting point, so the scan needs no infinity
            // sentinel.
            if (closeNeighbors.Count > 0) {
                selectedNode = closeNeighbors[0];
                float shortestDistance = Vector3.Distance(originLocalPosition, selectedNode._localPosition);
                foreach (RoadNode closeNeighborNode in closeNeighbors) {
                    float distance = Vector3.Distance(originLocalPosition, closeNeighborNode._localPosition);
                    if (distance < shortestDistance) {
                        selectedNode = closeNeighborNode;
                        shortestDistance = distance;
                    }
                }
            } else {
                // We take the first one to avoid crash
                using (IEnumerator<RoadNode> e = roadGraph.GetEnumerator()) {
                    e.MoveNext();
                    selectedNode = e.Current;
                }
            }

            return selectedNode;
        }

        /// <summary>
        /// Moves along the sphere towards the destination by the distance covered this frame. The
        /// angle between the two position vectors times the planet radius gives the arc length.
        /// </summary>
        public static Vector3 GetNextGroundedPosition(Vector3 origin, Vector3 destination, Planet currentPlanet, float citizenSpeed) {
            Vector3 nextPosition = origin;

            // Vector3.Angle returns degrees, so the value is converted to radians for the
            // arc-length formula.
            float pathAngle = Vector3.Angle(origin, destination) * Mathf.Deg2Rad;
            float pathDistance = pathAngle * currentPlanet._radius; // Distance in which we must go through

            float moveDistance = citizenSpeed * Time.deltaTime;
            // The fraction of the arc covered this frame. Example: a speed of 2, a deltaTime of
            // 0.5 and an arc of 10 give 0.1. Vector3.Slerp clamps the fraction to 1, so the last
            // step lands exactly on the destination.
            float moveParameter = moveDistance / pathDistance;

            nextPosition = Vector3.Slerp(origin, destination, moveParameter);

            return nextPosition;
        }

        // Assume the roadGraph is already up to date
        public static void UpdateNewNodeCollisionsForExistingBuildings(List<Tuple<Vector3, Vector3>> addedRoads, RoadGraph navigationGraph, List<BuildingComponent> buildings, Transform planetTransform) {
            // Flags only the graph nodes nearest to each road's two endpoints, found by a full
            // scan. Intermediate subdivision nodes are not checked here.
            foreach (Tuple<Vector3, Vector3> connexion in addedRoads) {
                RoadNode addedOriginNode = GetClosestNode(connexion.Item1, navigationGraph);
                RoadNode addedDestinationNode = GetClosestNode(connexion.Item2, navigationGraph);
                UpdateNodeCollision(addedOriginNode, buildings, planetTransform);
                UpdateNodeCollision(addedDestinationNode, buildings, planetTransform);
            }
        }

        /// <summary>
        /// Sets flags but never clears them. A node equal to a building's position is marked as a
        /// building location and skips the collider test for that building.
        /// </summary>
        private static void UpdateNodeCollision(RoadNode roadNode, List<BuildingComponent> buildings, Transform planetTransform) {
            foreach (BuildingComponent buildingComponent in buildings) {
                // Another construction point is already the location of this node
                if (buildingComponent.transform.localPosition == roadNode._localPosition) {
                    roadNode._isBuildingLocation = true;
                    continue;
                }

                // The collider test runs in world space, so the node's planet-local position is
                // transformed first. A node within 0.1 of the collider's reported closest point
                // counts as colliding.
                Vector3 globalPoint = planetTransform.TransformPoint(roadNode._localPosition);
                Vector3 closestPointOnBuilding = buildingComponent._buildingOverlayLayout.GetCollider().ClosestPoint(globalPoint);

                if (Vector3.Distance(closestPointOnBuilding, globalPoint) < 0.1f) {
                    roadNode._isCollidingWithBuilding = true;
                    continue;
                }
            }
        }

        /// <summary>
        /// The same test as UpdateNodeCollision, but for one building against every node in the
        /// graph. Flags are only ever set here, never cleared.
        /// </summary>
        public static void UpdateExistingNodeCollisionsForNewBuilding(RoadGraph roadNodeGraph, BuildingComponent buildingComponent, Transform planetTransform) {
            foreach (RoadNode roadNode in roadNodeGraph) {
                if (buildingComponent.transform.localPosition == roadNode._localPosition) {
                    roadNode._isBuildingLocation = true;
                    continue;
                }

                Vector3 globalPoint = planetTransform.TransformPoint(roadNode._localPosition);
                Vector3 closestPointOnBuilding = buildingComponent._buildingOverlayLayout.GetCollider().ClosestPoint(globalPoint);

                if (Vector3.Distance(closestPointOnBuilding, globalPoint) < 0.1f) {
                    roadNode._isCollidingWithBuilding = true;
                    continue;
                }
            }
        }

        /// <summary>
        /// Unlike the other collision updates, this method clears both flags first and then
        /// recomputes them against every building. A node no longer touching any building ends up
        /// unflagged.
        /// </summary>
        public static void UpdateRoadGraphCollisions(List<RoadNode> collidingRoadNodes, List<BuildingComponent> buildings, Transform planetTransform) {
            foreach (RoadNode collidingRoadNode in collidingRoadNodes) {
                collidingRoadNode._isBuildingLocation = false;
                collidingRoadNode._isCollidingWithBuilding = false;

                foreach (BuildingComponent buildingComponent in buildings) {
                    if (buildingComponent.transform.localPosition == collidingRoadNode._localPosition) {
                        collidingRoadNode._isBuildingLocation = true;
                        continue;
                    }

                    Vector3 globalPoint = planetTransform.TransformPoint(collidingRoadNode._localPosition);
                    Vector3 closestPointOnBuilding = buildingComponent._buildingOverlayLayout.GetCollider().ClosestPoint(globalPoint);

                    if (Vector3.Distance(closestPointOnBuilding, globalPoint) < 0.1f) {
                        collidingRoadNode._isCollidingWithBuilding = true;
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Lists every graph node within 0.1 of this building's collider. The result can be passed
        /// to UpdateRoadGraphCollisions to recompute those nodes' flags against a set of buildings.
        /// </summary>
        public static List<RoadNode> GetCollidingRoadNodes(RoadGraph roadNodeGraph, BuildingComponent buildingComponent, Transform planetTransform) {
            List<RoadNode> collidingNodes = new List<RoadNode>();
            foreach (RoadNode roadNode in roadNodeGraph) {
                Vector3 globalPoint = planetTransform.TransformPoint(roadNode._localPosition);
                Vector3 closestPointOnBuilding = buildingComponent._buildingOverlayLayout.GetCollider().ClosestPoint(globalPoint);

                if (Vector3.Distance(closestPointOnBuilding, globalPoint) < 0.1f) {
                    collidingNodes.Add(roadNode);
                }
            }
            return collidingNodes;
        }

        /// <summary>
        /// Projects the position onto every unique road and keeps the nearest projection that falls
        /// inside its segment. It returns a detached node plus the road it would split, and the
        /// graph is untouched until SplitRoad is called. It returns null when no projection lands
        /// inside any segment.
        /// </summary>
        private static RoadSplitInfo GetClosestVirtualNode(Vector3 localPosition, RoadGraph roadGraph) {
            float closestDistance = float.PositiveInfinity;
            RoadSplitInfo virtualRoadNode = null;

            HashSet<Tuple<RoadNode, RoadNode>> roads = roadGraph.GetUniqueRoads();
            foreach (Tuple<RoadNode, RoadNode> road in roads) {
                Tuple<Vector3, Vector3> newRoad = new Tuple<Vector3, Vector3>(road.Item1._localPosition, road.Item2._localPosition);
                Vector3 closestVectorPoint = MathUtilities.ClosestPointsOnLine(localPosition, newRoad);
                if (MathUtilities.IsPointContainedInVector(newRoad, closestVectorPoint)) {
                    float virtualNodeDistance = Vector3.Distance(localPosition, closestVectorPoint);
                    if (virtualNodeDistance < closestDistance) {
                        closestDistance = virtualNodeDistance;
                        virtualRoadNode = new RoadSplitInfo {
                            newRoadNode = new RoadNode { _localPosition = closestVectorPoint, _neighborNodes = new List<RoadNode>() },
                            currentConnexionRoad = new Tuple<RoadNode, RoadNode>(road.Item1, road.Item2)
                        };
                    }
                }
            }

            return virtualRoadNode;
        }

        /// <summary>
        /// Brute-force scan of every node, returning null on an empty graph. Ties keep the first
        /// node enumerated.
        /// </summary>
        private static RoadNode GetClosestNode(Vector3 localPosition, RoadGraph roadGraph) {
            RoadNode closestNode = null;
            float closestDistance = Mathf.Infinity;
            foreach (RoadNode node in roadGraph) {
                float nodeDistance = Vector3.Distance(localPosition, node._localPosition);
                if (nodeDistance < closestDistance) {
                    closestNode = node;
                    closestDistance = nodeDistance;
                }
            }

            return closestNode;
        }

        /// <summary>
        /// Sums the straight segment lengths without maluses or collision multipliers. An empty or
        /// one-node path gives 0.
        /// </summary>
        public static float ComputePathDistance(List<RoadNode> roadNodePath) {
            float pathDistance = 0;
            for (int index = 1; index < roadNodePath.Count; index++) {
                RoadNode originNode = roadNodePath[index - 1];
                RoadNode destinationNode = roadNodePath[index];
                pathDistance += Vector3.Distance(originNode._localPosition, destinationNode._localPosition);
            }

            return pathDistance;
        }

        /// <summary>
        /// Chooses between a direct road and a shorter road to the origin's nearest existing node.
        /// The shorter road is chosen when going through that node is within
        /// Config.NEW_ROAD_CREATION_DISTANCE_MULTIPLIER_TOLERANCE times the direct distance.
        /// Example: a direct distance of 10 with a tolerance of 1.5 reuses the network when the
        /// total is under 15.
        /// </summary>
        private static Tuple<Vector3, Vector3> GetNewRoad(Vector3 originLocalPosition, Vector3 destinationLocalPosition, RoadGraph roadGraph) {
            Tuple<Vector3, Vector3> newRoad = new Tuple<Vector3, Vector3>(originLocalPosition, destinationLocalPosition);
            float directDistance = Vector3.Distance(originLocalPosition, destinationLocalPosition);
            RoadNode newRoadOriginClosestNode = PathUtilities.GetClosestNode(originLocalPosition, roadGraph);
            if (newRoadOriginClosestNode != null) {
                // The destination is snapped to a graph node inside GetRoadNodePath, so this
                // length ends at that node and not at the exact destination.
                List<RoadNode> pathFromOriginClosestNode = PathUtilities.GetRoadNodePath(newRoadOriginClosestNode._localPosition, destinationLocalPosition, roadGraph);
                float pathDistanceUsingClosestNode = PathUtilities.ComputePathDistance(pathFromOriginClosestNode) + Vector3.Distance(originLocalPosition, newRoadOriginClosestNode._localPosition);

                // An empty path means the network cannot reach the destination from that node, so
                // the direct road is kept.
                if (pathFromOriginClosestNode.Count > 0 && pathDistanceUsingClosestNode < Config.NEW_ROAD_CREATION_DISTANCE_MULTIPLIER_TOLERANCE * directDistance) {
                    Debug.LogWarning($"CONNECTING TO CLOSEST NODE: {"pathDistanceUsingClosestNode"}: <color=yellow>{pathDistanceUsingClosestNode}</color> / {"directDistance"}: <color=yellow>{directDistance}</color>");
                    newRoad = new Tuple<Vector3, Vector3>(originLocalPosition, newRoadOriginClosestNode._localPosition);
                }
            }

            return newRoad;
        }

        /// <summary>
        /// Inserts a node into an existing road: the node is registered, the old road is removed,
        /// and the node is linked to both former endpoints. The node must be added before the roads
        /// that refer to it.
        /// </summary>
        private static void SplitRoad(ref RoadGraph roadGraph, RoadSplitInfo roadSplitInfo) {
            roadGraph.AddRoadNode(roadSplitInfo.newRoadNode);
            roadGraph.RemoveRoad(roadSplitInfo.currentConnexionRoad.Item1, roadSplitInfo.currentConnexionRoad.Item2);

            roadGraph.AddRoad(roadSplitInfo.newRoadNode, roadSplitInfo.currentConnexionRoad.Item1);
            roadGraph.AddRoad(roadSplitInfo.newRoadNode, roadSplitInfo.currentConnexionRoad.Item2);
        }

        /// <summary>
        /// For one trunk building, proposes a road to each leaf building other than itself. When
        /// range is applied, leaves further away than the trunk's maximum service range are
        /// skipped. Each road is shaped by GetNewRoad.
        /// </summary>
        private static List<Tuple<Vector3, Vector3>> GetRoads(BuildingComponent buildingComponent, List<BuildingComponent> leafBuildings, RoadGraph roadGraph, bool doesTakeRangeInAccount = true) {
            List<Tuple<Vector3, Vector3>> newRoads = new List<Tuple<Vector3, Vector3>>();

            BuildingRangeComponent buildingRangeComponent = buildingComponent.GetComponent<BuildingRangeComponent>();
            float maxServiceRange = buildingRangeComponent.GetMaxServiceRange();
            foreach (BuildingComponent leafBuildingComponent in leafBuildings) {
                if (buildingComponent == leafBuildingComponent) {
                    continue;
                }

                // Leaf is not in range!
                if (doesTakeRangeInAccount && Vector3.Distance(leafBuildingComponent.transform.localPosition, buildingComponent.transform.localPosition) > maxServiceRange) {
                } else {
                    Tuple<Vector3, Vector3> newRoad = PathUtilities.GetNewRoad(buildingComponent.transform.localPosition, leafBuildingComponent.transform.localPosition, roadGraph);
                    newRoads.Add(newRoad);
                }
            }
            return newRoads;
        }

        /// <summary>
        /// Concatenates the proposals of every trunk building. A pair appears once per trunk that
        /// lists the other building as a leaf.
        /// </summary>
        public static List<Tuple<Vector3, Vector3>> GetRoads(List<BuildingComponent> trunkBuildings, List<BuildingComponent> leafBuildings, RoadGraph roadGraph, bool doesTakeRangeInAccount = true) {
            List<Tuple<Vector3, Vector3>> newRoads = new List<Tuple<Vector3, Vector3>>();
            foreach (BuildingComponent trunkBuildingComponent in trunkBuildings) {
                newRoads.AddRange(GetRoads(trunkBuildingComponent, leafBuildings, roadGraph, doesTakeRangeInAccount));
            }
            return newRoads;
        }

        #endregion

        /// <summary>
        /// Writes the graph's text dump to the Unity console.
        /// </summary>
        public static void DumpRoadGraph(RoadGraph roadGraph) {
            Debug.Log(roadGraph.DumpToStringBuilder());
        }

        /// <summary>
        /// The best connection found so far, holding its malus-weighted cost and the road it would
        /// build. CreateConnexionBetweenCoroutine lowers the cost each time a cheaper candidate
        /// beats it.
        /// </summary>
        private class ConnexionData {
            public float _distanceToDestinationWithNewRoadMalus;
            public Tuple<Vector3, Vector3> _connexion;
        }

        /// <summary>
        /// Runs the frame-sliced search to completion as a nested coroutine and then wraps the node
        /// list in a Planet.PathInfo. An empty list means that no path was found.
        /// </summary>
        public static IEnumerator GetRoadNodePathCoroutine(Planet planet, RoadNode originNode, RoadNode destinationNode, Action<Planet.PathInfo> onResult) {
            List<RoadNode> computedPath = null;
            yield return OptimisedGrowPathCoroutine(planet, originNode, destinationNode, (resultPath) => {
                computedPath = resultPath;
            });
            onResult.Invoke(new Planet.PathInfo {
                path = computedPath
            });
        }

        /// <summary>
        /// Guarantees a usable path. When the first search finds no path, or finds one longer than
        /// the straight distance times newRoadMalus, it builds a connection, lets the planet
        /// refresh its road objects, and searches again. The assertions then require at least two
        /// nodes.
        /// </summary>
        public static IEnumerator GetPathOrCreateConnexionCoroutine(Planet planet, RoadGraph roadGraph, RoadNode originNode, RoadNode destinationNode, float radius, float newRoadMalus, Action<Planet.PathInfo> onResult) {
            Planet.PathInfo currentPath = null;
            // Origin and destination must differ. The same node would give a one-node path, which
            // the final assertion rejects.
            Assert.AreNotEqual(originNode, destinationNode);
            yield return GetRoadNodePathCoroutine(planet, originNode, destinationNode, (pathInfo) => {
                currentPath = pathInfo;
            });
            // Example: a straight distance of 10, a malus of 2 and a path of 25 give 25 > 20, so a
            // new connection is built. A path of 18 is kept.
            if (currentPath == null || currentPath.path.Count <= 1 || (currentPath.path.Count > 1 && PathUtilities.ComputePathDistance(currentPath.path) > Vector3.Distance(originNode._localPosition, destinationNode._localPosition) * newRoadMalus)) {
                yield return CreateConnexionBetweenCoroutine(planet, roadGraph, originNode._localPosition, destinationNode._localPosition, radius, newRoadMalus, (connexionResult) => {
                    Assert.IsNotNull(connexionResult);
                    planet.UpdateRoadObjects(connexionResult);
                });
                // The second search runs on the graph changed by the connection, so the new road
                // can now be used.
                yield return GetRoadNodePathCoroutine(planet, originNode, destinationNode, (pathInfo) => {
                    currentPath = pathInfo;
                });
            }
            Assert.IsNotNull(currentPath);
            Assert.IsTrue(currentPath.path.Count > 1);
            onResult.Invoke(currentPath);
        }

        /// <summary>
        /// Decides how to connect the origin to the network and then builds that road. Candidates
        /// are compared by malus-weighted cost: the direct road, a road to the best nearby node,
        /// and a road to a point projected onto the nearest road segment. Only the strictly
        /// cheapest candidate replaces the current choice. onResult receives the chosen road.
        /// </summary>
        public static IEnumerator CreateConnexionBetweenCoroutine(Planet planet, RoadGraph roadGraph, Vector3 originLocalPosition, Vector3 destinationLocalPosition, float radius, float newRoadMalus, Action<Tuple<Vector3, Vector3>> onResult) {
            float startTime = Time.realtimeSinceStartup;
            Debug.Log($"{"CreateConnexionBetweenCoroutine"} {originLocalPosition} and {destinationLocalPosition} started at {startTime}");
            float directDistance = Vector3.Distance(originLocalPosition, destinationLocalPosition);
            // The baseline is a direct road, costed entirely as new road. Example: a distance of
            // 10 with a malus of 1.5 gives 15.
            ConnexionData connexionData = new ConnexionData {
                _distanceToDestinationWithNewRoadMalus = directDistance * newRoadMalus,
                _connexion = new Tuple<Vector3, Vector3>(originLocalPosition, destinationLocalPosition)
            };

            RoadNode closestNode = null;
            // Finds the node reached first on the cheapest route from the origin, with new-road
            // maluses applied to the first hop.
            yield return GetShortestPathAlongAllCloseNodesCoroutine(
                planet,
                originLocalPosition,
                destinationLocalPosition,
                roadGraph,
                newRoadMalus,
            (resultNode) => {
                closestNode = resultNode;
            });

            if (closestNode != null) {
                // Another malus is applied to new roads
                float distanceToClosestNode = Vector3.Distance(originLocalPosition, closestNode._localPosition);

                List<RoadNode> pathFromClosestNode = null;
                yield return GetRoadNodePathCoroutine(planet, closestNode._localPosition, destinationLocalPosition, roadGraph, (resultPath) => {
                    pathFromClosestNode = resultPath;
                });
                // Example against the baseline of 15: a node 3 away with an onward path of 8 costs
                // 8 + 3·1.5 = 12.5, so it is chosen.
                float pathLengthUsingClosestNode = PathUtilities.ComputePathDistance(pathFromClosestNode) + distanceToClosestNode * newRoadMalus;
                if (pathLengthUsingClosestNode < connexionData._distanceToDestinationWithNewRoadMalus) {
                    connexionData._connexion = new Tuple<Vector3, Vector3>(originLocalPosition, closestNode._localPosition);
                    connexionData._distanceToDestinationWithNewRoadMalus = pathLengthUsingClosestNode;
                }


                // Get the closest path to us, between the origin and Item 1 or the origin and Item2
                RoadSplitInfo closestVirtualNodeOnPath = PathUtilities.GetClosestVirtualNode(originLocalPosition, roadGraph);
                // This candidate is evaluated only when a close node was found above.
                if (closestVirtualNodeOnPath != null) {
                    float distanceToClosestVirtualNode = Vector3.Distance(originLocalPosition, closestVirtualNodeOnPath.newRoadNode._localPosition);

                    List<RoadNode> item1Path = null;
                    yield return GetRoadNodePathCoroutine(planet, closestVirtualNodeOnPath.currentConnexionRoad.Item1._localPosition, destinationLocalPosition, roadGraph, (resultPath) => {
                        item1Path = resultPath;
                    });
                    // Both ends of the projected road must reach the destination before the
                    // virtual node is considered. An empty path from either end skips it.
                    if (item1Path.Count > 0) {
                        List<RoadNode> item2Path = null;
                        yield return GetRoadNodePathCoroutine(planet, closestVirtualNodeOnPath.currentConnexionRoad.Item2._localPosition, destinationLocalPosition, roadGraph, (resultPath) => {
                            item2Path = resultPath;
                        });
                        if (item2Path.Count > 0) {
                            float item1PathLength = PathUtilities.ComputePathDistance(item1Path);
                            float item2PathLength = PathUtilities.ComputePathDistance(item2Path);

                            // Using item 1
                            float pathLengthUsingItem1 = distanceToClosestVirtualNode * newRoadMalus +
                                item1PathLength +
                                Vector3.Distance(closestVirtualNodeOnPath.currentConnexionRoad.Item1._localPosition, closestVirtualNodeOnPath.newRoadNode._localPosition);

                            // Using item 2
                            float pathLengthUsingItem2 = distanceToClosestVirtualNode * newRoadMalus +
                                item2PathLength +
                                Vector3.Distance(closestVirtualNodeOnPath.currentConnexionRoad.Item2._localPosition, closestVirtualNodeOnPath.newRoadNode._localPosition);

                            // Only the cheaper end is compared with the best so far. Example: a
                            // virtual node 1 away, 2 along the road from Item1, and an Item1 path
                            // of 9 cost 1.5 + 9 + 2 = 12.5, which does not beat 12.5.
                            if (pathLengthUsingItem1 < pathLengthUsingItem2) {
                                if (pathLengthUsingItem1 < connexionData._distanceToDestinationWithNewRoadMalus) {
                                    // The split happens only when this candidate wins, so that the
                                    // new road has a real node to end on. The graph is therefore
                                    // already changed before UpdateRoadGraph runs.
                                    PathUtilities.SplitRoad(ref roadGraph, closestVirtualNodeOnPath);

                                    connexionData._distanceToDestinationWithNewRoadMalus = pathLengthUsingItem1;
                                    connexionData._connexion = new Tuple<Vector3, Vector3>(originLocalPosition, closestVirtualNodeOnPath.newRoadNode._localPosition);
                                }
                            } else {
                                if (pathLengthUsingItem2 < connexionData._distanceToDestinationWithNewRoadMalus) {
                                    PathUtilities.SplitRoad(ref roadGraph, closestVirtualNodeOnPath);

                                    connexionData._distanceToDestinationWithNewRoadMalus = pathLengthUsingItem2;
                                    connexionData._connexion = new Tuple<Vector3, Vector3>(originLocalPosition, closestVirtualNodeOnPath.newRoadNode._localPosition);
                                }
                            }
                        }
                    }
                }
            }

            // With the new road, update planet road graph
            if (connexionData._connexion.Item1 != connexionData._connexion.Item2) {
                // When the chosen node sits exactly at the origin, both ends match and no road is
                // built. The tuple is still reported.
                Transform planetTransform = null;
                if (planet != null) {
                    planetTransform = planet.transform;
                }
                // Subdivides the chosen road, merges its nodes with nearby ones, splits crossings
                // and links it into the graph.
                PathUtilities.UpdateRoadGraph(ref roadGraph, connexionData._connexion, radius, planetTransform);
            }

            Debug.Log($"{"CreateConnexionBetweenCoroutine"} completed: {Time.realtimeSinceStartup - startTime}");

            // The chosen road is reported whether or not it was added to the graph.
            onResult.Invoke(connexionData._connexion);
        }

        /// <summary>
        /// Runs one search from a temporary origin node that is never added to the graph. The node
        /// links to each candidate node at a newRoadMalus cost, so the search weighs a new hop
        /// against travel on existing roads. It reports the first real node on the best route, or
        /// null.
        /// </summary>
        private static IEnumerator GetShortestPathAlongAllCloseNodesCoroutine(Planet planet, Vector3 originLocalPosition, Vector3 destinationLocalPosition, RoadGraph roadGraph, float newRoadMalus, Action<RoadNode> onResult) {
            float directDistance = Vector3.Distance(originLocalPosition, destinationLocalPosition);

            // The search targets the existing node nearest to the destination, found by a full
            // scan.
            RoadNode destinationNode = PathUtilities.GetClosestNode(destinationLocalPosition, roadGraph);
            // Links go only one way, from this node to the candidates, so the search can never
            // come back to it. The malus entries make UpdateSelectedNodeIfNeeded multiply these
            // first hops.
            RoadNode originVirtualNode = new RoadNode {
                _localPosition = originLocalPosition,
                _neighborNodes = new List<RoadNode>(),
                _neighborConnexions = new List<RoadConnexion>()
            };
            foreach (RoadNode neighborNode in roadGraph) {
                float distanceToNode = Vector3.Distance(originLocalPosition, neighborNode._localPosition);
                float distanceNodeToDestination = Vector3.Distance(neighborNode._localPosition, destinationLocalPosition);

                // Might not be relevant since there is a high risk to take another road because closer to the destination (<=> higher fitness)
                if (distanceToNode < directDistance && distanceNodeToDestination < directDistance) {
                    // Only nodes closer than the direct distance to both the origin and the
                    // destination are offered. Example: with a direct distance of 10, a node 4
                    // from the origin and 7 from the destination qualifies, but one 12 from the
                    // origin does not.
                    originVirtualNode._neighborNodes.Add(neighborNode);
                    originVirtualNode._neighborConnexions.Add(new RoadConnexion {
                        _connexionMalus = newRoadMalus,
                        _neighbor = neighborNode
                    });
                }
            }
            List<RoadNode> shortestPath = null;
            yield return GetRoadNodePathCoroutine(planet, originVirtualNode, destinationNode, (resultPath) => {
                shortestPath = resultPath.path;
            });

            // We check for the closest path, 0 is virtualOriginNode
            RoadNode closestNode = null;
            // A path of one node or none means no candidate reached the destination, so null is
            // reported.
            if (shortestPath.Count > 1) {
                closestNode = shortestPath[1];
            }

            onResult.Invoke(closestNode);
        }

        /// <summary>
        /// The same search as OptimisedGrowPath, with the same ordering and path rebuilding, but
        /// spread over frames. Each node expansion uses one token from the citizen manager's
        /// budget, and the coroutine yields a frame when the budget runs out. Without a planet it
        /// never yields.
        /// </summary>
        private static IEnumerator OptimisedGrowPathCoroutine(Planet planet, RoadNode originNode, RoadNode destinationNode, Action<List<RoadNode>> onResult) {
            Dictionary<RoadNode, PathNode> pathNodes = new Dictionary<RoadNode, PathNode>();
            List<PathNode> sortedOpenNodes = new List<PathNode>();
            HashSet<PathNode> closedNodes = new HashSet<PathNode>();

            PathNode originPathNode = new PathNode {
                _node = originNode,
                _estimatedDistanceToDestination = Vector3.Distance(originNode._localPosition, destinationNode._localPosition)
            };

            pathNodes.Add(originNode, originPathNode);
            sortedOpenNodes.Add(originPathNode);

            // Starts at zero when a planet exists too, but is set from the citizen manager
            // straight away.
            int computationTokenCount = 0;
            // Some units tests do not have a planet right now
            if (planet != null) {
                computationTokenCount = planet.GetCitizenManager().GetAvailableComputationTokenCount();
            }

            while (sortedOpenNodes[0]._node != destinationNode) {
                PathNode minimalDistanceNode = sortedOpenNodes[0];
                sortedOpenNodes.RemoveAt(0);
                closedNodes.Add(minimalDistanceNode);

                for (int neighborIndex = 0; neighborIndex < minimalDistanceNode._node._neighborNodes.Count; neighborIndex++) {
                    RoadNode neighborNode = minimalDistanceNode._node._neighborNodes[neighborIndex];
                    bool isExistingNodeInOpenList = false;
                    PathNode existingNode = null;
                    if (!pathNodes.ContainsKey(neighborNode)) {
                        float estimatedDistanceToDestination = Vector3.Distance(neighborNode._localPosition, destinationNode._localPosition);
                        existingNode = new PathNode {
                            _node = neighborNode,
                            _estimatedDistanceToDestination = estimatedDistanceToDestination,
                            _shortestDistanceFromOrigin = Mathf.Infinity
                        };
                        pathNodes.Add(neighborNode, existingNode);
                        isExistingNodeInOpenList = true;
                    } else {
                        PathNode neighborPathNode = pathNodes[neighborNode];
                        if (!closedNodes.Contains(neighborPathNode)) {
                            if (sortedOpenNodes.Contains(neighborPathNode)) {
                                // We want to update this node parent
                                existingNode = neighborPathNode;
                                sortedOpenNodes.Remove(neighborPathNode);
                            }
                            isExistingNodeInOpenList = true;
                        } else {
                            // We don't want to do anything, this node is already closed
                            existingNode = neighborPathNode;
                        }
                    }

                    UpdateSelectedNodeIfNeeded(minimalDistanceNode, existingNode);

                    if (isExistingNodeInOpenList) {
                        int openNodeIndex = 0;
                        for (; openNodeIndex < sortedOpenNodes.Count; openNodeIndex++) {
                            if (existingNode._totalDistance < sortedOpenNodes[openNodeIndex]._totalDistance) {
                                break;
                            }
                        }
                        sortedOpenNodes.Insert(openNodeIndex, existingNode);
                    }

                    existingNode = null;
                }

                // Cancel if no neighbor can lead to a path
                if (sortedOpenNodes.Count <= 0) {
                    Debug.Log($"<color=red>No path is found to the destination</color>");
                    sortedOpenNodes.Clear();
                    break;
                }

                if (planet != null) {
                    computationTokenCount--;
                    // When the budget is used up the coroutine pauses for one frame and then
                    // refills from the budget available at that point. Example: 50 tokens allow 50
                    // expansions per frame, and a refreshed count of 0 or less yields after every
                    // expansion.
                    if (computationTokenCount <= 0) {
                        yield return null;
                        computationTokenCount = planet.GetCitizenManager().GetAvailableComputationTokenCount();
                    }
                }
            }

            // Rebuilt exactly as in the synchronous search. The result is passed to the callback
            // instead of being returned.
            List<RoadNode> resultPath = new List<RoadNode>();
            if (sortedOpenNodes.Count > 0) {
                PathNode previousNode = sortedOpenNodes[0];
                do {
                    resultPath.Insert(0, previousNode._node);
                    previousNode = previousNode._previousNode;
                } while (previousNode != null);
            }

            onResult.Invoke(resultPath);
        }
    }
}
