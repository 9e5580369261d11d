/*
 * Draws a building's production as resource icons with amounts. Inputs go on one panel and outputs
 * on another, with an arrow between them, or a gear when there are no inputs. Each public Display
 * method builds or takes a ProductionData and passes it to DisplayProductionData, or else hands a
 * single icon and text to DisplayCustomData. Every path shares one pool of ResourceCostLayout
 * instances. Each pool entry is moved to the panel it is needed on, and any unused entries are
 * hidden. Amounts are coloured black, or the negative colour when a stock is missing or storage is
 * full.
 */
using System;
using System.Collections.Generic;
using Ixmezo.Buildings;
using Ixmezo.Managers;
using Ixmezo.Types;
using UnityEngine;
using UnityEngine.UI;

namespace Ixmezo.Ui
{
    public class ProductionUiLayout : MonoBehaviour
    {
        [SerializeField]
        RectTransform _inputResourcePanel;
        [SerializeField]
        RectTransform _outputResourcePanel;
        
        [SerializeField]
        Image _gearImage;
        [SerializeField]
        Image _arrowImage;
        [SerializeField]
        ResourceCostLayout _resourceCostPrefab;

        /// <summary>
        /// Shared by inputs and outputs in order. Slot i can move between panels from one call to
        /// the next.
        /// </summary>
        readonly List<ResourceCostLayout> _resourceCostLayouts = new List<ResourceCostLayout>();
        
        
        /// <summary>
        /// A null producer leaves the current display as it is.
        /// </summary>
        public void DisplayProducerMaxOutput(ResourceProducerComponent resourceProducer, ResourceManager resourceManager)
        {
            if (resourceProducer != null)
            {
                ResourceProducerComponent.ProductionData productionData = resourceProducer.GetProductionData();
                DisplayProductionData(productionData, resourceManager);
            }
        }

        public void DisplayLandingPadInputStockValue(LandingPadComponent landingPadComponent, ResourceManager resourceManager)
        {
            // SMALL_SPACESHIP is always listed and is the only type marked as in stock. Every
            // other ship type shows in the negative colour.
            ResourceProducerComponent.ProductionData productionData = new ResourceProducerComponent.ProductionData
                                                                      {
                                                                          _hasInputStock = new List<ResourceType>{ResourceType.SMALL_SPACESHIP},
                                                                          _inputs = new Dictionary<ResourceType, int>
                                                                                    {
                                                                                        {ResourceType.SMALL_SPACESHIP, 0}
                                                                                    },
                                                                          _outputs = new Dictionary<ResourceType, int>()
                                                                      };

            foreach (ResourceType spaceship in landingPadComponent.GetSpaceshipsToRecover())
            {
                if (!productionData._inputs.ContainsKey(spaceship))
                {
                    productionData._inputs.Add(spaceship,0);
                }
                // Counts each ship waiting to be recovered. For example, [SMALL, SMALL, X] gives
                // SMALL 2 in black and X 1 in red. A daily rate of 1 makes the displayed value the
                // raw count.
                productionData._inputs[spaceship] += 1;
            }

            productionData._productionEachDay = 1;
            DisplayProductionData(productionData, resourceManager);
        }

        /// <summary>
        /// Shows the stored amount of each input in place of the recipe amounts. Inputs with no
        /// stock, or with a stored value of 0, stay out of _hasInputStock and are drawn in red.
        /// Outputs are emptied, so only the input panel and the arrow show.
        /// </summary>
        public void DisplayProducerInputStockValue(ResourceProducerComponent resourceProducer, ResourceManager resourceManager)
        {
            ResourceProducerComponent.ProductionData productionData = resourceProducer.GetProductionData();
            Dictionary<ResourceType, int> inputs = new Dictionary<ResourceType, int>();

            productionData._hasInputStock = new List<ResourceType>();

            foreach(ResourceType resourceType in productionData._inputs.Keys)
            {
                int stockedResource = 0;
                if (resourceProducer.GetInputStorage().GetStoredResources().TryGetValue(resourceType, out int stockedResourceValue))
                {
                    stockedResource = stockedResourceValue;
                    if (stockedResourceValue > 0)
                    {
                        productionData._hasInputStock.Add(resourceType);
                    }
                }
                
                inputs.Add(resourceType, stockedResource);
            }

            productionData._inputs = inputs;
            
            productionData._outputs = new Dictionary<ResourceType, int>();

            productionData._productionEachDay = 1;
            DisplayProductionData(productionData, resourceManager);
        }
        
        /// <summary>
        /// Shows one icon with "stored/max" for the landing pad's output storage. It is red once
        /// the count reaches the maximum. With empty storage, it shows a small spaceship with
        /// "0/max".
        /// </summary>
        public void DisplayLandingPadOutputStockValue(LandingPadComponent landingPadComponent, ResourceManager resourceManager)
        {
            ResourceProducerComponent.ProductionData productionData = new ResourceProducerComponent.ProductionData();
            Dictionary<ResourceType, int> outputs = new Dictionary<ResourceType, int>();
            ResourceType displayedResource = ResourceType.SMALL_SPACESHIP;
            string displayedText = "";
            bool showNegativeFeedback = false;
            int count = 0;
            
            
            foreach (KeyValuePair<ResourceType, int> stockedResource in landingPadComponent.GetOutputStorage().GetStoredResources())
            {
                if (!outputs.ContainsKey(stockedResource.Key))
                {
                    outputs.Add(stockedResource.Key, 0);
                }
                outputs[stockedResource.Key] += stockedResource.Value;
                displayedResource = stockedResource.Key;
                // The count and icon come from the last stored entry enumerated. Only one entry is
                // shown.
                count = outputs[stockedResource.Key];
            }
            
            displayedText = $"{count}/{landingPadComponent.GetMaxStorage()}";
            showNegativeFeedback = count >= landingPadComponent.GetMaxStorage();

            productionData._inputs = new Dictionary<ResourceType, int>();
            productionData._outputs = outputs;
            productionData._productionEachDay = 1;
            DisplayCustomData(resourceManager, displayedResource, displayedText, showNegativeFeedback);
        }

        /// <summary>
        /// Shows "stored/max" for the producer's output. It is red when the stock is at or above
        /// the maximum storage, for example "10/10". If there are several outputs, the last one
        /// enumerated is shown. If there are none, the icon is for NONE and the text is empty.
        /// </summary>
        public void DisplayProducerOutputStockValue(ResourceProducerComponent resourceProducer, ResourceManager resourceManager)
        {
            ResourceProducerComponent.ProductionData productionData = resourceProducer.GetProductionData();
            Dictionary<ResourceType, int> outputs = new Dictionary<ResourceType, int>();
            ResourceType displayedResource = ResourceType.NONE;
            string displayedText = "";
            bool showNegativeFeedback = false;

            foreach(ResourceType resourceType in productionData._outputs.Keys)
            {
                int stockedResource = 0;
                if (resourceProducer.GetOutputStorage().GetStoredResources().TryGetValue(resourceType, out int stockedResourceValue))
                {
                    stockedResource = stockedResourceValue;
                }
                
                outputs.Add(resourceType, stockedResource);
                
                displayedText = $"{stockedResource}/{resourceProducer.GetMaxStorage()}";
                showNegativeFeedback = stockedResource >= resourceProducer.GetMaxStorage();
                displayedResource = resourceType;
            }
            
            productionData._inputs = new Dictionary<ResourceType, int>();
            productionData._outputs = outputs;
            productionData._productionEachDay = 1;
            DisplayCustomData(resourceManager, displayedResource, displayedText, showNegativeFeedback);
        }

        /// <summary>
        /// Uses only slot 0, moving it to the output panel, and hides every other pool entry. The
        /// arrow and gear are left as they were.
        /// </summary>
        void DisplayCustomData(ResourceManager resourceManager, ResourceType resourceType, string customText, bool doesShowNegativeFeedback)
        {
            int i = 0;
            string color = "#000000";
            // Creates the first pool entry if the pool is still empty.
            if (i >= _resourceCostLayouts.Count)
            {
                ResourceCostLayout resourceCost = Instantiate(_resourceCostPrefab);
                _resourceCostLayouts.Add(resourceCost);
            }

            if (doesShowNegativeFeedback)
            {
                color = Config.NEGATIVE_COLOR;
            }

            _resourceCostLayouts[i].transform.SetParent(_outputResourcePanel, false);
            _resourceCostLayouts[i]._icon.sprite = resourceManager.GetResourceSmallSprite(resourceType);
            _resourceCostLayouts[i]._text.SetText($"<color={color}>{customText}</color>");
            _resourceCostLayouts[i].gameObject.SetActive(true);

            ++i;

            for (; i < _resourceCostLayouts.Count; ++i)
            {
                _resourceCostLayouts[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Walks the inputs and then the outputs with one running index into the pool, so outputs
        /// take the slots after the inputs. The amount shown is the per-cycle amount times
        /// _productionEachDay, formatted with up to three decimals. For example, 3 at a rate of 0.5
        /// shows 1.5.
        /// </summary>
        void DisplayProductionData(ResourceProducerComponent.ProductionData productionData, ResourceManager resourceManager, bool doesShowTooltips = false, IngameUiLayout ingameUiLayout = null)
        {
            int i = 0;

            foreach(KeyValuePair<ResourceType,int> input in productionData._inputs)
            {
                string color = "#000000";
                if (i >= _resourceCostLayouts.Count)
                {
                    ResourceCostLayout resourceCost = Instantiate(_resourceCostPrefab);

                    // A Tooltipable is added only to entries created here. Entries that already
                    // exist are reused as they are.
                    if (doesShowTooltips)
                    {
                        Tooltipable tooltipable = resourceCost.gameObject.AddComponent<Tooltipable>();
                        tooltipable.InitialiseDependencies(ingameUiLayout);
                    }
                    
                    _resourceCostLayouts.Add(resourceCost);
                }

                // A null _hasInputStock means stock is not checked, and everything stays black.
                if ((productionData._hasInputStock != null) && (!productionData._hasInputStock.Contains(input.Key)))
                {
                    color = Config.NEGATIVE_COLOR;
                }

                _resourceCostLayouts[i].transform.SetParent(_inputResourcePanel, false);
                _resourceCostLayouts[i]._icon.sprite = resourceManager.GetResourceSmallSprite(input.Key);
                _resourceCostLayouts[i]._text.SetText($"<color={color}>{(input.Value * productionData._productionEachDay):0.###}</color>");
                _resourceCostLayouts[i].gameObject.SetActive(true);

                if (doesShowTooltips)
                {
                    _resourceCostLayouts[i].GetComponent<Tooltipable>().SetTooltipText(LocalisationManager.GetResourceLocalisationString(input.Key));
                }
                
                ++i;
            }
            
            // The arrow is shown when there are inputs, and the gear is shown when there are none.
            _arrowImage.gameObject.SetActive(productionData._inputs.Count > 0);
            _gearImage.gameObject.SetActive(productionData._inputs.Count <= 0);

            foreach(KeyValuePair<ResourceType,int> output in productionData._outputs)
            {
                string color = "#000000";
                if (i >= _resourceCostLayouts.Count)
                {
                    ResourceCostLayout resourceCost = Instantiate(_resourceCostPrefab);

                    if (doesShowTooltips)
                    {
                        Tooltipable tooltipable = resourceCost.gameObject.AddComponent<Tooltipable>();
                        tooltipable.InitialiseDependencies(ingameUiLayout);
                    }
                    
                    _resourceCostLayouts.Add(resourceCost);
                }

                // The same rule applies to outputs, using _hasOutputStorage.
                if ((productionData._hasOutputStorage != null) && (!productionData._hasOutputStorage.Contains(output.Key)))
                {
                    color = Config.NEGATIVE_COLOR;
                }

                _resourceCostLayouts[i].transform.SetParent(_outputResourcePanel, false);
                _resourceCostLayouts[i]._icon.sprite = resourceManager.GetResourceSmallSprite(output.Key);
                _resourceCostLayouts[i]._text.SetText($"<color={color}>{(output.Value * productionData._productionEachDay):0.###}</color>");
                _resourceCostLayouts[i].gameObject.SetActive(true);

                if (doesShowTooltips)
                {
                    _resourceCostLayouts[i].GetComponent<Tooltipable>().SetTooltipText(LocalisationManager.GetResourceLocalisationString(output.Key));
                }
                
                ++i;
            }

            // Hides the pool entries left over from an earlier, longer display.
            for(; i < _resourceCostLayouts.Count; ++i)
            {
                _resourceCostLayouts[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Scales the daily rate by the building's current efficiency before drawing. For example,
        /// an input of 2 at efficiency 0.5 shows 1.
        /// </summary>
        public void DisplayCurrentProduction(BuildingComponent buildingComponent, ResourceProducerComponent resourceProducer, ResourceManager resourceManager, bool doesShowTooltips = false, IngameUiLayout ingameUiLayout = null)
        {
            float efficiency = buildingComponent.GetBuildingEfficiency();
            DisplayProductionBasedOnEfficiency(efficiency, resourceProducer, resourceManager, doesShowTooltips, ingameUiLayout);
        }

        void DisplayProductionBasedOnEfficiency(float efficiency, ResourceProducerComponent resourceProducer, ResourceManager resourceManager, bool doesShowTooltips = false, IngameUiLayout ingameUiLayout = null)
        {
            ResourceProducerComponent.ProductionData productionData = resourceProducer.GetProductionData();
            productionData._productionEachDay *= efficiency;

            DisplayProductionData(productionData, resourceManager, doesShowTooltips, ingameUiLayout);
        }
    }
}
