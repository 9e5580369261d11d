/*
 * Shows a tooltip through the shared IngameUiLayout while the pointer is over this element,
 * anchored at the world-space centre of its rect. On pointer enter it picks content in a fixed
 * order: a building tooltip action, then a function that builds a localised string, then a stored
 * localised string, then raw text. The setters store new content and, while the pointer is inside,
 * push it to the displayed tooltip at once.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Assertions;
using UnityEngine.Localization;

namespace Ixmezo.Ui
{
    public class Tooltipable : MonoBehaviour,
    IPointerEnterHandler, IPointerExitHandler
    {
        private IngameUiLayout _ingameUiLayout;
        private string _tooltipText;
        private Action<BuildingTooltipLayout> _buildingTooltipAction;
        private LocalizedString _tooltipLocalizedString;
        /// <summary>
        /// Set on pointer enter and cleared on exit; the setters use it to decide whether to update
        /// the tooltip live.
        /// </summary>
        private bool _isTooltipDisplayed;
        private Func<LocalizedString> _onShowTooltipAction;

        public void InitialiseDependencies(IngameUiLayout ingameUiLayout)
        {        
            _ingameUiLayout = ingameUiLayout;         
        }
        
        /// <summary>
        /// Hides the shared tooltip when the component is disabled; the null check covers a
        /// component never given a layout.
        /// </summary>
        private void OnDisable()
        {
            if (_ingameUiLayout != null)
            {
                _ingameUiLayout.HideTooltip();
            }        
        }

        public void SetTooltipText(LocalizedString localizedString)
        {
            _tooltipLocalizedString = localizedString;
            if (_isTooltipDisplayed)
            {
                _ingameUiLayout.UpdateTooltip(_tooltipLocalizedString);
            }
        }
        
        public void SetTooltipAction(Func<LocalizedString> onShowTooltipAction)
        {
            _onShowTooltipAction = onShowTooltipAction;
            
            if(_isTooltipDisplayed){
                _ingameUiLayout.UpdateTooltip(onShowTooltipAction.Invoke());
            }
        }
        
        /// <summary>
        /// Clearing the localised string lets this raw text be chosen on the next enter, unless a
        /// tooltip action is set.
        /// </summary>
        public void SetTooltipText(string tooltipText)
        {
            _tooltipLocalizedString = null;
            _tooltipText = tooltipText;
            if (_isTooltipDisplayed)
            {
                _ingameUiLayout.UpdateRawTooltip(tooltipText);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _isTooltipDisplayed = true;
            // Fails with a named message when InitialiseDependencies was never called.
            Assert.IsNotNull(_ingameUiLayout,
                $"{name} has a {nameof(Tooltipable)} component but {nameof(_ingameUiLayout)} is not initialised!");
            var tooltipRectTransform = (RectTransform)transform;
            // A building action takes priority over all text content and ends the method.
            if (_buildingTooltipAction != null)
            {
                _ingameUiLayout.ShowBuildingTooltip(_buildingTooltipAction,
                    tooltipRectTransform.TransformPoint(tooltipRectTransform.rect.center));
                return;
            }

            if (_onShowTooltipAction != null)
            {
                _ingameUiLayout.ShowTooltip(_onShowTooltipAction.Invoke(),
                    tooltipRectTransform.TransformPoint(tooltipRectTransform.rect.center));
            }
            else if (_tooltipLocalizedString != null)
            {
                _ingameUiLayout.ShowTooltip(_tooltipLocalizedString,
                    tooltipRectTransform.TransformPoint(tooltipRectTransform.rect.center));
            }
            else
            {
                _ingameUiLayout.ShowRawTooltip(_tooltipText,
                    tooltipRectTransform.TransformPoint(tooltipRectTransform.rect.center));
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _isTooltipDisplayed = false;
            _ingameUiLayout.HideTooltip();
        }

        public void SetBuildingTooltipAction(Action<BuildingTooltipLayout> buildingTooltipAction)
        {
            _buildingTooltipAction = buildingTooltipAction;
        }
    }
}
