/*
 * Turns this GameObject's Animator on or off by its distance from the main camera, using a Unity
 * CullingGroup with one bounding sphere that follows the transform every frame. Start builds the
 * group, and both Update and OnStateChanged depend on what it creates. InitialiseDependencies
 * subscribes to quality changes so the distance bands can be reloaded. OnDestroy disposes the
 * group and drops that subscription.
 */
using Ixmezo.Events;
using Ixmezo.Managers;
using Ixmezo.Utilities;

using UnityEngine;

namespace Ixmezo
{
    /// <summary>
    /// Pauses Animators for optimisation purposes when they are contained by a _cullingGroup
    /// </summary>
    public class AnimatorCullingGroup : MonoBehaviour
    {
        private EventManager.EventLifecycleManagerHelper _eventLifecycleManagerHelper;
        private CullingGroup _cullingGroup;
        private BoundingSphere[] _spheres;
        private Animator _managedAnimator;
        
        public void InitialiseDependencies(EventManager eventManager)
        {
            _eventLifecycleManagerHelper = new EventManager.EventLifecycleManagerHelper(eventManager);
            _eventLifecycleManagerHelper.RegisterManagedEvent<QualityLevelChangedEvent>(OnQualityLevelChanged);
        }
        
        private void Start()
        {
            _cullingGroup = new CullingGroup();
            // Unity keeps a reference to this array, so writing _spheres[0] in Update moves the
            // sphere without calling SetBoundingSpheres again; only the first slot is counted.
            _spheres = new BoundingSphere[1000];
            _spheres[0] = new BoundingSphere(Vector3.zero, 1f);
            _cullingGroup.SetBoundingSpheres(_spheres);
            _cullingGroup.SetBoundingSphereCount(1);
            _cullingGroup.targetCamera = Camera.main;
            _cullingGroup.onStateChanged += OnStateChanged;
            
            _cullingGroup.SetBoundingDistances(PerformanceUtilities.GetQualityBiasedCullingGroupBoundingDistances());
            _cullingGroup.SetDistanceReferencePoint(Camera.main.transform);

            _managedAnimator = GetComponent<Animator>();
        }

        private void Update()
        {
            _spheres[0].position = transform.position;
        }

        private void OnDestroy()
        {
            _eventLifecycleManagerHelper?.Destroy();
            _cullingGroup?.Dispose();
        }

        private void OnStateChanged(CullingGroupEvent cullingGroupEvent)
        {
            if (_cullingGroup != null)
            {
                // GetDistance returns a band index, not a distance in units: 0 means nearer than
                // the first bounding distance, so the Animator runs only in that closest band.
                _managedAnimator.enabled = _cullingGroup.GetDistance(0) < 1;
            }
        }

        private void OnQualityLevelChanged(GameEvent gameEvent)
        {
            _cullingGroup.SetBoundingDistances(PerformanceUtilities.GetQualityBiasedCullingGroupBoundingDistances());
        } 
    }
}
