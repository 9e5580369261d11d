/*
 * Forwards pointer clicks to the ResourceLocation on this object or a parent, found once in Start;
 * Select there ignores clicks while input is locked.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Ixmezo
{
    public class ResourceLocationSelector : MonoBehaviour , IPointerClickHandler
    {
        private ResourceLocation _resourceLocation;
        
        private void Start()
        {
            _resourceLocation = GetComponentInParent<ResourceLocation>();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            _resourceLocation.Select();
        }
    }
}
