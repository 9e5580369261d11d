/*
 * One cargo bay row in trade-route planning: a resource picker button, a quantity with increase
 * and decrease buttons, and a remove button. Quantity changes are reported to
 * TradeRoutePlanningLayout, which recomputes the ship payload and the unloaded resources. The
 * bay's capacity is then adjusted through SetAvailablePayload. InitialiseDependencies must run
 * before Initialise or SetSelectedResource, because both use the resource manager and the tooltip
 * component it sets.
 */
using Ixmezo.Managers;
using Ixmezo.Types;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Ixmezo.Ui
{
    public class CargoBayLayout : MonoBehaviour
    {
        [SerializeField] private ResourceButtonLayout _selectedResourceButton;
        [SerializeField] private TMP_Text _quantityText;
        [SerializeField] private Button _increaseQuantityButton;
        [SerializeField] private Button _decreaseQuantityButton;
        [SerializeField] private Button _removeBayButton;
        [SerializeField] private RectTransform _quantityPanel;

        private ResourceManager _resourceManager;
        private TradeRoutePlanningLayout _tradeRoutePlanningLayout;
        private StopoverUiLayout _stopoverUiLayout;

        /// <summary>
        /// ResourceType.NONE marks an empty bay, and SetSelectedResource hides the quantity panel
        /// for it.
        /// </summary>
        private ResourceType _selectedResourceType = ResourceType.NONE;
        private int _quantity;
        /// <summary>
        /// The largest quantity this bay may hold. It is the upper bound for the increase button.
        /// </summary>
        private int _availableSize;
        private Tooltipable _resourceButtonTooltipable;

        public void InitialiseDependencies(ResourceManager resourceManager, StopoverUiLayout stopoverUiLayout, TradeRoutePlanningLayout tradeRoutePlanningLayout, IngameUiLayout ingameUiLayout)
        {
            _resourceManager = resourceManager;
            _tradeRoutePlanningLayout = tradeRoutePlanningLayout;
            _stopoverUiLayout = stopoverUiLayout;
            _resourceButtonTooltipable = _selectedResourceButton.GetComponent<Tooltipable>();
            _resourceButtonTooltipable.InitialiseDependencies(ingameUiLayout);
        }

        private void Start()
        {
            _selectedResourceButton._button.onClick.AddListener(OnBayButton);
            _removeBayButton.onClick.AddListener(OnRemoveBayButton);
            _increaseQuantityButton.onClick.AddListener(OnIncreaseQuantityButton);
            _decreaseQuantityButton.onClick.AddListener(OnDecreaseQuantityButton);
        }

        public void Initialise(int availableSize)
        {
            _availableSize = availableSize;
            // A new bay starts full, with its quantity set to the whole available size.
            _quantity = availableSize;
            _quantityText.SetText($"{_quantity}/{availableSize}");

            SetSelectedResource(ResourceType.NONE);
            // The planner is told at once so the ship payload includes this bay.
            _tradeRoutePlanningLayout.UpdateShipPayload();
        }

        private void OnRemoveBayButton()
        {
            _stopoverUiLayout.RemoveBay(this);
        }

        private void OnIncreaseQuantityButton()
        {
            // The quantity is clamped to the available size. For example, at 5/5 a click leaves it
            // at 5.
            _quantity = Mathf.Min(_availableSize, _quantity + 1);
            _quantityText.SetText($"{_quantity}/{_availableSize}");
            _tradeRoutePlanningLayout.UpdateShipPayload();
            _tradeRoutePlanningLayout.UpdateUnloadedResources();
        }

        private void OnDecreaseQuantityButton()
        {
            // The quantity is clamped at zero so it never goes negative.
            _quantity = Mathf.Max(0, _quantity - 1);
            _quantityText.SetText($"{_quantity}/{_availableSize}");
            _tradeRoutePlanningLayout.UpdateShipPayload();
            _tradeRoutePlanningLayout.UpdateUnloadedResources();
        }

        public void OnBayButton()
        {
            // The bay passes itself and the button's world position to the planner, so the chosen
            // resource can be applied back through SetSelectedResource.
            _tradeRoutePlanningLayout.ShowResourceSelectionPanel(this, _selectedResourceButton._button.transform.position);
        }

        public ResourceType GetSelectedResourceType()
        {
            return _selectedResourceType;
        }

        public int GetQuantity()
        {
            return _quantity;
        }

        public void SetSelectedResource(ResourceType resourceType)
        {
            _selectedResourceType = resourceType;
            _selectedResourceButton._icon.sprite = _resourceManager.GetResourceSprite(resourceType);
            _resourceButtonTooltipable.SetTooltipText(LocalisationManager.GetResourceLocalisationString(resourceType));
            _quantityPanel.gameObject.SetActive(resourceType != ResourceType.NONE);
        }

        public void SetInteractable(bool isInteractable)
        {
            // This sets all four buttons. A later SetAvailablePayload call can override the
            // increase and decrease buttons again.
            _increaseQuantityButton.interactable = isInteractable;
            _decreaseQuantityButton.interactable = isInteractable;
            _selectedResourceButton._button.interactable = isInteractable;
            _removeBayButton.interactable = isInteractable;
        }
        
        public void SetAvailablePayload(int availablePayload)
        {
            // The capacity is the bay's own quantity plus the ship's remaining free payload. For
            // example, a quantity of 3 with 2 free shows 3/5, and the increase button turns off
            // when nothing is free.
            _availableSize = _quantity + availablePayload;
            _quantityText.SetText($"{_quantity}/{_availableSize}");

            _increaseQuantityButton.interactable = availablePayload > 0;
            // The decrease button is disabled at zero, matching the clamp in
            // OnDecreaseQuantityButton.
            _decreaseQuantityButton.interactable = _quantity > 0;
        }
    }
}
