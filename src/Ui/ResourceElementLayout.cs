/*
 * Shows one resource of the selected planet: its icon, a colour-coded count and two trend icons
 * whose visibility the caller sets. Pointer hover and click are forwarded to delegates supplied by
 * the owner.
 */
namespace Ixmezo.Ui
{
  using System;
  using Ixmezo.Managers;
  using Ixmezo.Types;
  using TMPro;
  using UnityEngine;
  using UnityEngine.Assertions;
  using UnityEngine.EventSystems;
  using UnityEngine.UI;

  public class ResourceElementLayout : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
  {
    private Action<bool> _hoverAction;
    private Action _clickAction;
    [SerializeField] private Image _resourceIcon;
    public Image _increasingTrendIcon;
    public Image _decreasingTrendIcon;
    [SerializeField] private TMP_Text _resourceText;

    private ResourceManager _resourceManager;
    private ResourceType _resourceType;

    /// <summary>
    /// Last count written to the text; starting at -1 makes the first SetResourceCount call always
    /// write.
    /// </summary>
    private int currentResourceCount = -1;

    public void InitialiseDependencies(ResourceManager resourceManager)
    {
      this._resourceManager = resourceManager;
    }

    public void SetHoverAction(Action<bool> action)
    {
      _hoverAction = action;
    }

    public void SetClickAction(Action action)
    {
      _clickAction = action;
    }

    /// <summary>
    /// Both delegates are invoked without a null check, so SetHoverAction and SetClickAction must
    /// run before pointer events arrive.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
      _hoverAction(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
      _hoverAction(false);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
      _clickAction();
    }

    public void SetResourceCount(ResourceType resourceType, int resourceCount, int planetStorageMaxValue)
    {
      // SetResourceType must have been called with the same type first.
      Assert.AreEqual(this._resourceType, resourceType);

      var textColor = "#000000";
      // With a storage size of 20, counts up to 1 use the negative colour, 19 and above the
      // positive colour, and anything between black.
      if (resourceCount <= 1)
      {
        textColor = Config.NEGATIVE_COLOR;
      }
      else if (resourceCount >= planetStorageMaxValue - 1)
      {
        textColor = Config.POSITIVE_COLOR;
      }

      // Only the count is compared, so an unchanged count leaves the text and its colour as they
      // are.
      if (currentResourceCount != resourceCount)
      {
        _resourceText.SetText($"<color={textColor}>{resourceCount}</color>");
        currentResourceCount = resourceCount;
      }
    }

    public void SetResourceType(ResourceType resourceType)
    {
      this._resourceType = resourceType;
      _resourceIcon.sprite = _resourceManager.GetResourceSmallSprite(resourceType);
    }
  }
}
