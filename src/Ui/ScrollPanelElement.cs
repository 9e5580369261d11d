/*
 * Forwards scroll events received here to the nearest ScrollRect on this object or its parents, so
 * the enclosing list scrolls.
 */
namespace Ixmezo.Ui
{
  using UnityEngine;
  using UnityEngine.EventSystems;
  using UnityEngine.UI;

  public class ScrollPanelElement : MonoBehaviour, IScrollHandler
  {
    public void OnScroll(PointerEventData eventData)
    {
      var parentScrollRect = gameObject.GetComponentInParent<ScrollRect>();
      parentScrollRect.OnScroll(eventData);
    }
  }
}
