/*
 * Shows a custom tooltip panel while the pointer is over this UI element and hides it on exit, on
 * disable and at start. Callers can hook an action run once on each show and an action run every
 * frame while the panel is active, for example to refresh its content.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Ixmezo.Ui
{
    public class CustomTooltipable : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] public RectTransform _customTooltip;

        private Action _onShowTooltipAction;
        private Action _onTooltipUpdateAction;

        private void Start()
        {
            _customTooltip.gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            _customTooltip.gameObject.SetActive(false);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _customTooltip.gameObject.SetActive(true);
            _onShowTooltipAction?.Invoke();
        }

        private void Update()
        {
            // activeSelf reads only the panel's own flag, which this component sets on enter and
            // clears on exit or disable.
            if (_customTooltip.gameObject.activeSelf)
            {
                _onTooltipUpdateAction?.Invoke();
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _customTooltip.gameObject.SetActive(false);
        }

        public void SetOnShowTooltipAction(Action onShowTooltipAction)
        {
            _onShowTooltipAction = onShowTooltipAction;
        }

        public void SetOnTooltipUpdateAction(Action onTooltipUpdateAction)
        {
            _onTooltipUpdateAction = onTooltipUpdateAction;
        }
    }
}
