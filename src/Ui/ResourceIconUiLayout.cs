/*
 * Holds one resource icon's count text, image and tooltip, and runs an optional click action on
 * pointer click; with none set, clicks do nothing.
 */
namespace Ixmezo.Ui
{
  using System;
  using TMPro;
  using UnityEngine;
  using UnityEngine.EventSystems;
  using UnityEngine.UI;

  public class ResourceIconUiLayout : MonoBehaviour, IPointerClickHandler
  {
    public TMP_Text _resourceCount;
    public Image _resourceIcon;
    public Tooltipable _tooltipable;

    private Action _clickAction;

    public void SetClickAction(Action action)
    {
      _clickAction = action;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
      if (_clickAction != null)
      {
        _clickAction();
      }
    }
  }
}
