/*
 * Shows or hides a target Transform's GameObject and caches the choice. IsVisible returns that
 * cached flag, which matches the object's active state only when it is changed through these two
 * methods.
 */
using UnityEngine;

namespace Ixmezo
{
    public class OcclusionComponent : MonoBehaviour
    {
        public Transform _objectToOcclude;

        private bool _isVisible;

        public bool IsVisible()
        {
            return _isVisible;
        }

        public void SetIsVisible()
        {
            _isVisible = true;
            _objectToOcclude.gameObject.SetActive(true);
        }

        public void SetIsHidden()
        {
            _isVisible = false;
            _objectToOcclude.gameObject.SetActive(false);
        }
    }
}
