/*
 * Hides and shows objects on a planet according to whether the camera can see their part of the
 * surface. The surface is sampled by fixed points spread over a sphere, each holding a bucket of
 * OcclusionComponents. AddObject and AddMovingObject put an object in the bucket of its nearest
 * point and apply that point's current state at once. Each UpdateObjectVisibility call first
 * rebuckets moving objects that drifted away. It then tests every point against the camera frustum
 * and runs a batched spherecast from the camera against the Ground layer. It calls SetIsHidden or
 * SetIsVisible on a bucket only when that point's occluded flag flips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixmezo.Utilities;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace Ixmezo.Managers
{
    public class PlanetVisibilityManager
    {
        private static readonly bool DOES_DEBUG = false;
        
        private readonly Camera            _camera;
        private readonly Transform         _planetTransform;
        private readonly int               _groundLayerMask;
        private readonly float _visibilitySpheresRadius;

        /// <summary>
        /// Holds one entry per sample point, all created in the constructor; indices into this list
        /// match the command and hit arrays built in UpdateObjectVisibility.
        /// </summary>
        private readonly List<VisibilitySphere>                                   _visibilitySpheres = new List<VisibilitySphere>();
        /// <summary>
        /// Pairs each moving object with the point whose bucket holds it, so the object can be
        /// taken out of that bucket later without a search.
        /// </summary>
        private readonly List<Tuple<OcclusionComponent, VisibilitySphere>> _movingObjects = new List<Tuple<OcclusionComponent, VisibilitySphere>>();
        private readonly RaycastHit[]                                             _raycastHitBuffer  = new RaycastHit[256/4];

        public PlanetVisibilityManager(Transform planetTransform, float planetRadius, Camera camera)
        {
            _groundLayerMask   = LayerMask.GetMask("Ground");
            _camera            = camera;

            const float SPHERE_AREA_DENSITY = 400f;
            // Creates one sample point per 400 square units of surface, rounded up; for example,
            // radius 100 gives 4·π·10000/400 ≈ 314.16, so 315 points.
            var totalSpheresNeeded = Mathf.CeilToInt(planetRadius * planetRadius * Mathf.PI * 4 / SPHERE_AREA_DENSITY);
            // Fixed at 16 whatever the planet size. It sets the frustum test box size, the
            // spherecast radius and how far a moving object may drift before it is rebucketed.
            _visibilitySpheresRadius = 16f;
            _planetTransform = planetTransform;
            List<Vector3> pointsInSphere = MathUtilities.GetFibonacciSpherePoints(totalSpheresNeeded);
            for (int i = 0; i < pointsInSphere.Count; i++)
            {
                Vector3 spherePoint = pointsInSphere[i];

                // Add 0.5f to plane radius to account for the height of the objects. As a result, spheres will be
                // positioned a bit above the planets surface
                _visibilitySpheres.Add(new VisibilitySphere()
                {
                    _localPosition = spherePoint * (planetRadius + 0.5f),
                    _normal = spherePoint,
                    _isOccluded = false
                });
            }
        }

        public void UpdateObjectVisibility()
        {
            var planetTransformPosition   = _planetTransform.position;
            var cameraTransform           = _camera.transform;
            var cameraTransformPosition   = cameraTransform.position;
            var cameraFrustumPlanes       = GeometryUtility.CalculateFrustumPlanes(_camera);
            // The box is one sphere diameter on each side and is moved to each sphere centre in the loop
            // below.
            var boundsArea                = new Bounds(planetTransformPosition, Vector3.one * (_visibilitySpheresRadius * 2f));
            
            // Rebucketing runs first, so moving objects follow the state computed in this pass.
            UpdateMovingObjects();
            
            int totalSpheres = _visibilitySpheres.Count;
            // TempJob arrays are allocated on every call and disposed at the end; index i in both
            // arrays belongs to sample point i.
            NativeArray<SpherecastCommand> spherecastCommandNativeArray = new NativeArray<SpherecastCommand>(totalSpheres, Allocator.TempJob);
            NativeArray<RaycastHit>        raycastHitNativeArray = new NativeArray<RaycastHit>(totalSpheres, Allocator.TempJob);
            
            List<Tuple<bool, Vector3>> clippedInfo = new List<Tuple<bool, Vector3>>();
            for (int i = 0; i < totalSpheres; i++)
            {
                var          visibilitySphere         = _visibilitySpheres[i];
                Vector3 spherePosition = planetTransformPosition + _planetTransform.TransformDirection(visibilitySphere._localPosition);
                
                boundsArea.center = spherePosition;
                // A point counts as in view when the 32-unit cube around it touches the frustum.
                var isVisible = GeometryUtility.TestPlanesAABB(cameraFrustumPlanes, boundsArea);
                
                if (isVisible)
                {
                    var direction    = (spherePosition - cameraTransformPosition);
                    var directionMag = direction.magnitude;
                    // The cast goes from the camera toward the point centre and stops there, so
                    // only Ground colliders between the two can hit. Points outside the frustum
                    // keep a default command, and their hit results are never read.
                    spherecastCommandNativeArray[i] = new SpherecastCommand(cameraTransformPosition, _visibilitySpheresRadius, direction.normalized, directionMag, _groundLayerMask);
                }
                
                // Stores the frustum result and world position by index for the second loop, since
                // every cast must finish before any result is read.
                clippedInfo.Add(new Tuple<bool, Vector3>(isVisible, spherePosition));
            }
            
            JobHandle spherecastJobHandle = SpherecastCommand.ScheduleBatch(spherecastCommandNativeArray, raycastHitNativeArray, minCommandsPerJob: 1);
            // Complete blocks until every cast is done, so the whole test finishes within this
            // call.
            spherecastJobHandle.Complete();
            
            for (int i = 0; i < totalSpheres; i++)
            {
                var        visibilitySphere      = _visibilitySpheres[i];
                Vector3 spherePosition = clippedInfo[i].Item2;
                bool    isVisible      = clippedInfo[i].Item1;
                if (isVisible)
                {
                    var direction    = (spherePosition - cameraTransformPosition);
                    var directionMag = direction.magnitude;
                    var result       = raycastHitNativeArray[i];
                    var hittedCollider = result.collider;
                    
                    if (hittedCollider != null)
                    {
                            Vector3 hittedPoint = hittedCollider.transform.position;
                            // A hit occludes the point only when the hit collider's transform
                            // origin is closer to the camera than the point centre. A hit on a
                            // collider whose origin lies beyond the point leaves it visible.
                            if (isVisible && Vector3.Distance(cameraTransformPosition, hittedPoint) < directionMag)
                            {
                                isVisible = false;
                            }

                    }
                }

                if (!isVisible)
                {
                    // Bucket objects are touched only on a transition, so a point that stays
                    // hidden or visible costs nothing per object. New points start not occluded,
                    // so objects under points out of view are hidden on the first call.
                    if (!visibilitySphere._isOccluded)
                    {
                        foreach (OcclusionComponent occlusionComponent in visibilitySphere._bucket)
                        {
                            occlusionComponent.SetIsHidden();
                        }
                    }
                    visibilitySphere._isOccluded = true;
                }
                else
                {
                    if (visibilitySphere._isOccluded)
                    {
                        foreach (OcclusionComponent occlusionComponent in visibilitySphere._bucket)
                        {
                            occlusionComponent.SetIsVisible();
                        }
                    }

                    visibilitySphere._isOccluded = false;
                }
            }
            
            raycastHitNativeArray.Dispose();
            spherecastCommandNativeArray.Dispose();
        }

        private void UpdateMovingObjects()
        {
            // Walks backwards because entries are removed at i and re-added at the end by
            // AddMovingObject, so a moved object is not checked twice in one pass.
            for (var i = _movingObjects.Count - 1; i >= 0; i--)
            {
                var tuple = _movingObjects[i];
                OcclusionComponent   occlusionBoundsComponent = tuple.Item1;
                VisibilitySphere visibilitySphere    = tuple.Item2;
                // Compares transform.localPosition with the planet-local point position, so the
                // object's local position must be in the planet's space.
                var         distance     = Vector3.Distance(occlusionBoundsComponent.transform.localPosition, visibilitySphere._localPosition);
                // An object is rebucketed only once it is more than 16 units from its current
                // point, even if another point became closer earlier.
                if (distance > _visibilitySpheresRadius)
                {
                    visibilitySphere._bucket.Remove(occlusionBoundsComponent);
                    _movingObjects.RemoveAt(i);
                    AddMovingObject(occlusionBoundsComponent);
                }
            }
        }

        public void AddObject(OcclusionComponent occlusionComponent)
        {
            // Static objects are bucketed once and never rechecked; objects that move need
            // AddMovingObject instead.
            var closestVisibilitySphere = GetClosestVisibilitySphere(occlusionComponent);
            closestVisibilitySphere._bucket.Add(occlusionComponent);
            UpdateObjectVisibility(occlusionComponent, closestVisibilitySphere);
        }

        private VisibilitySphere GetClosestVisibilitySphere(Vector3 objectLocalPosition)
        {
            // Scans every point linearly, and ties keep the lower index. It reads index 0, so at
            // least one point must exist.
            float        closestDist = Vector3.Distance(objectLocalPosition, _visibilitySpheres[0]._localPosition);
            int          closestId   = 0;
            for (int i = 1; i < _visibilitySpheres.Count; i++)
            {
                VisibilitySphere visibilitySphere = _visibilitySpheres[i];
                var         distance         = Vector3.Distance(objectLocalPosition, visibilitySphere._localPosition);
                if (distance < closestDist)
                {
                    closestDist = distance;
                    closestId   = i;
                }
            }

            return _visibilitySpheres[closestId];
        }

        private VisibilitySphere GetClosestVisibilitySphere(OcclusionComponent occlusionComponent)
        {
            return GetClosestVisibilitySphere(occlusionComponent.transform.localPosition);
        }

        
        public void RemoveObject(OcclusionComponent occlusionComponent)
        {
            // Removes the object from every bucket that holds it, one occurrence each. It leaves
            // _movingObjects untouched, so moving objects need RemoveMovingObject.
            foreach (VisibilitySphere visibilitySphere in _visibilitySpheres)
            {
                if (visibilitySphere._bucket.Contains(occlusionComponent))
                {
                    visibilitySphere._bucket.Remove(occlusionComponent);
                }
            }
        }

        public void AddMovingObject(OcclusionComponent occlusionComponent)
        {
            VisibilitySphere visibilitySphere = GetClosestVisibilitySphere(occlusionComponent);
            visibilitySphere._bucket.Add(occlusionComponent);
            _movingObjects.Add(new Tuple<OcclusionComponent, VisibilitySphere>(occlusionComponent, visibilitySphere));
            UpdateObjectVisibility(occlusionComponent, visibilitySphere);
        }

        private static void UpdateObjectVisibility(OcclusionComponent occlusionComponent, VisibilitySphere closestVisibilitySphere)
        {
            // Applies the point's last computed state, so a newly added object matches its
            // neighbours before the next update.
            bool isOccluded = closestVisibilitySphere._isOccluded;
            if (!isOccluded)
            {
                occlusionComponent.SetIsVisible();
            }
            else
            {
                occlusionComponent.SetIsHidden();
            }
        }

        public void RemoveMovingObject(OcclusionComponent occlusionComponent)
        {
            // Removes every entry for the object, going back to front so RemoveAt does not skip
            // entries.
            for (var i = _movingObjects.Count - 1; i >= 0 ; i--)
            {
                var tuple      = _movingObjects[i];
                OcclusionComponent movingObject          = tuple.Item1;
                if (movingObject == occlusionComponent)
                {
                    var visibilitySphere          = tuple.Item2;
                    visibilitySphere._bucket.Remove(movingObject);
                    _movingObjects.RemoveAt(i);
                }
            }
        }

        public bool IsVisible(Vector3 localPosition)
        {
            // Answers from the nearest point's state as of the last update; no cast is made.
            var closestVisibilitySphere = GetClosestVisibilitySphere(localPosition);
            return !closestVisibilitySphere._isOccluded;
        }

        public void ShowAllObjects()
        {
            // Shows every bucketed object without clearing the points' occluded flags. A point
            // still flagged occluded therefore does not hide its objects again until it becomes
            // visible and then occluded once more.
            for (int i = 0; i < _visibilitySpheres.Count; i++)
            {
                var visibilitySphere = _visibilitySpheres[i];
                for (int j = 0; j < visibilitySphere._bucket.Count; j++)
                {
                    var occlusionComponent = visibilitySphere._bucket[j];
                    occlusionComponent.SetIsVisible();
                }
            }
        }

        /// <summary>
        /// Represents one sample point: its planet-local position slightly above the surface, the
        /// objects bucketed on it, and whether the last update found it occluded.
        /// </summary>
        private class VisibilitySphere
        {
            public readonly List<OcclusionComponent> _bucket = new List<OcclusionComponent>();
            public          Vector3                  _localPosition;
            public          Vector3                  _normal;
            public          bool                     _isOccluded;
        }
    }
}
