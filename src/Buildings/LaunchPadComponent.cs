/*
 * Holds a launch node transform assigned in the Unity inspector and returns it to callers.
 */
using UnityEngine;

namespace Ixmezo.Buildings {
    public class LaunchPadComponent : MonoBehaviour {
        [SerializeField]
        private Transform _launchNode;
        [SerializeField]
        private Animator _launchPadAnimator;

        public Transform GetLaunchNode() {
            return _launchNode;
        }
    }
}
