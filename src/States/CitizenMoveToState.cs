/*
 * Moves a citizen along its planet's road graph toward the destination node the citizen reports.
 * Enter snaps the citizen onto its nearest road node, asks the citizen manager for a path and
 * picks a speed. Update does not move the citizen until OnPathComputed has stored the path. After
 * that, Update walks from waypoint to waypoint through MoveTo. Arrival, culling or an empty path
 * switch the citizen to CitizenIdleState. Exit clears the path, makes any pending path answer
 * stale through the request id, and hands the move token back to the citizen manager.
 */
using System;
using System.Collections.Generic;
using Ixmezo.Citizens;
using Ixmezo.Events;
using Ixmezo.Managers;
using Ixmezo.Utilities;
using UnityEngine;
using UnityEngine.Assertions;

namespace Ixmezo.States
{
    public class CitizenMoveToState : State<CitizenComponent>
    {
        private float _citizenSpeed = GameplayConfig.CITIZEN_SPEED;

        /// <summary>
        /// True while a path request is pending; Update skips all movement while it is set, so the
        /// citizen stays on its snapped node until a path arrives.
        /// </summary>
        private bool doesWaitForPath = false;

        private RoadNode _destinationNode;
        private List<RoadNode> _roadNodePath;
        private int _roadNodePathIndex;

        private Planet.PathInfo _requestedPath;

        /// <summary>
        /// Raised for every request and again on Exit; each callback keeps the id it was issued
        /// with and applies its path only if that id still matches, so an answer that arrives after
        /// Exit or after a newer request is ignored.
        /// </summary>
        private int _pathRequestId;

        public override void Enter(CitizenComponent owner, EventManager eventManager)
        {
            Planet currentPlanet = owner.GetCurrentPlanet();
            RoadGraph citizenNavigationGraph = currentPlanet.GetNavigationGraph();
            _destinationNode = owner.GetDestinationNode();

            Vector3 ownerLocalPosition = currentPlanet.transform.InverseTransformPoint(owner.transform.position);
            RoadNode currentNode = PathUtilities.GetClosestNodeGridBased(ownerLocalPosition, citizenNavigationGraph);

            bool isTransporter = owner.TryGetComponent(out TransporterComponent transporterComponent);

            // Node positions are planet-local, so the citizen is compared and snapped in the
            // planet's space and then placed back in world space through TransformPoint.
            float distance = Vector3.Distance(ownerLocalPosition, currentNode._localPosition);
            if (distance > Config.DESTINATION_REACHED_THRESHOLD)
            {
                owner.transform.position = currentPlanet.transform.TransformPoint(currentNode._localPosition);
            }

            // Start computing road graph path
            if (currentNode != _destinationNode)
            {
                // When the nearest node already is the destination, no request is made: the snap
                // above leaves the citizen within the threshold, so the first running Update
                // switches to idle.
                doesWaitForPath = true;

                int requestId = ++_pathRequestId;
                currentPlanet.GetCitizenManager().RequestPath(owner, currentNode, _destinationNode, isTransporter, requestedPath =>
                {
                    // Only the latest request of a still active state applies its path.
                    if (requestId == _pathRequestId)
                    {
                        OnPathComputed(owner, requestedPath);
                    }
                });
            }

            // The speed is set on every Enter because the field initializer only runs once, when
            // the state object is built.
            if (isTransporter)
            {
                _citizenSpeed = GameplayConfig.TRANSPORTER_SPEED;
            }
            else
            {
                _citizenSpeed = GameplayConfig.CITIZEN_SPEED;
            }
        }

        /// <summary>
        /// Stores the path and restarts at its first node even when the owner is gone, then either
        /// goes idle on an empty path or hands the path to the citizen and starts walking; the null
        /// test uses Unity's check for destroyed objects.
        /// </summary>
        private void OnPathComputed(CitizenComponent owner, Planet.PathInfo requestedPath)
        {
            _roadNodePath = requestedPath.path;
            _roadNodePathIndex = 0;
            doesWaitForPath = false;

            // Owner might be destroyed by construction, in which case we need to cancel
            if (owner != null)
            {
                if (_roadNodePath.Count <= 0)
                {
                    // No path found, stop current action
                    owner.ChangeState<CitizenIdleState>();
                }
                else
                {
                    owner.SetCurrentPath(_roadNodePath);
                    owner.PlayWalkAnimation();
                }
            }
            else
            {
                Debug.LogWarning("A destroyed citizen completed his path computation");
            }
        }

        private void DrawRoadPointNormal(Planet currentPlanet, RoadNode roadNode)
        {
        }

        public override void Update(CitizenComponent owner, EventManager eventManager)
        {
            // A culled citizen stops moving and drops to idle at once.
            if (owner.IsCulled())
            {
                owner.ChangeState<CitizenIdleState>();
                return;
            }

            // A time scale of 0 (paused) or a pending path freezes the citizen in place.
            if (Time.timeScale > 0 && doesWaitForPath == false)
            {
                Planet currentPlanet = owner.GetCurrentPlanet();
                Vector3 ownerLocalPosition = currentPlanet.transform.InverseTransformPoint(owner.transform.position);

                // Check if we reached the destination
                if (Vector3.Distance(_destinationNode._localPosition, ownerLocalPosition) <= Config.DESTINATION_REACHED_THRESHOLD)
                {
                    owner.ChangeState<CitizenIdleState>();
                    return;
                }

                if (_roadNodePath != null && _roadNodePath.Count > 0)
                {
                    RoadNode currentGridNode = _roadNodePath[_roadNodePathIndex];
                    // A frame either advances to the next waypoint or moves, never both, so each
                    // reached waypoint costs one frame without movement.
                    if (Vector3.Distance(currentGridNode._localPosition, ownerLocalPosition) <= Config.WAYPOINT_REACHED_THRESHOLD)
                    {
                        _roadNodePathIndex++;
                        Assert.IsTrue(_roadNodePathIndex < _roadNodePath.Count);
                    }
                    else
                    {
                        MoveTo(owner, currentGridNode._localPosition, currentPlanet, _citizenSpeed);
                    }
                }
                else
                {
                    Debug.LogWarning("Citizen is moving without path");
                    // Without a path, the citizen heads straight for the destination node,
                    // ignoring the roads.
                    MoveTo(owner, _destinationNode._localPosition, currentPlanet, _citizenSpeed);
                }
            }
        }

        /// <summary>
        /// Steps the owner from its local position toward localDestination through
        /// GetNextGroundedPosition at the given speed. It then turns the owner toward the
        /// destination in world space. The up vector is the new local position turned into a world
        /// direction, so up points from the planet's origin to the citizen.
        /// </summary>
        public static void MoveTo(CitizenComponent owner, Vector3 localDestination, Planet currentPlanet, float citizenSpeed)
        {
            Transform ownerTransform = owner.transform;
            Vector3 startingLocalPosition = ownerTransform.localPosition;
            Vector3 nextGroundedLocalPosition = PathUtilities.GetNextGroundedPosition(startingLocalPosition, localDestination, currentPlanet, citizenSpeed);

            ownerTransform.localPosition = nextGroundedLocalPosition;
            Vector3 localToWorldDestination = currentPlanet.transform.TransformPoint(localDestination);
            Vector3 worldUp = currentPlanet.transform.TransformVector(nextGroundedLocalPosition);
            ownerTransform.LookAt(localToWorldDestination, worldUp);
        }

        /// <summary>
        /// The request id is raised so that a path still being computed is dropped. The citizen's
        /// path is cleared before the move token goes back.
        /// </summary>
        public override void Exit(CitizenComponent owner, EventManager eventManager)
        {
            _roadNodePath = null;
            _pathRequestId++;
            doesWaitForPath = false;
            owner.SetCurrentPath(_roadNodePath);
            owner.GetCurrentPlanet().GetCitizenManager().ReturnMoveToken(owner);
        }
    }
}
