// Stand-in for UnityEngine.UI (Unity's uGUI package): layout and scroll components. No layout is computed.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class VerticalLayoutGroup : MonoBehaviour
    {
    }

    public class LayoutElement : MonoBehaviour
    {
        [SerializeField] private bool _ignoreLayout;

        public bool ignoreLayout
        {
            get => _ignoreLayout;
            set => _ignoreLayout = value;
        }
    }

    public class ScrollRect : MonoBehaviour, IScrollHandler
    {
        // The panel holding the scrolled elements; set by whoever lays the scroll view out (a scene would).
        public RectTransform content;

        // Scrolling moves nothing here: no layout is rebuilt.
        public void OnScroll(PointerEventData eventData)
        {
        }
    }
}
