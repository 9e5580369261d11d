/*
 * Lists a selected house's citizen needs as pooled rows and refreshes them every frame. Update
 * gathers the house's service needs and the planet's consumption needs whose population level does
 * not exceed the house level. It sorts them by _houseMaxFill and feeds each one to a
 * CitizenNeedLayout row. Needs that share a _houseMaxFill form a group, and the figures given to a
 * row depend on the previous group's fill. SelectBuilding must run before the first Update.
 */
using System.Collections.Generic;
using Ixmezo.Buildings;
using Ixmezo.Data;
using Ixmezo.Managers;
using Ixmezo.Types;
using Ixmezo.Utilities;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Ixmezo.Ui
{
    public class HouseUiLayout : MonoBehaviour
    {
        [SerializeField] private CitizenNeedLayout _citizenNeedLayoutPrototype;
        [SerializeField] private RectTransform _citizenNeedPanel;

        private readonly List<CitizenNeedLayout> _citizenNeedLayouts = new();
        
        private ResourceManager _resourceManager;
        private IngameUiLayout _ingameUiLayout;
        private BuildingComponent _selectedBuilding;
        private HouseComponent _houseComponent;
        
        public void InitialiseDependencies(ResourceManager resourceManager, IngameUiLayout ingameUiLayout)
        {
            _resourceManager = resourceManager;
            _ingameUiLayout = ingameUiLayout;
        }

        private void Start()
        {
            _citizenNeedLayoutPrototype.gameObject.SetActive(false);
        }

        public void SelectBuilding(BuildingComponent selectedBuilding)
        {
            _selectedBuilding = selectedBuilding;
            _houseComponent = _selectedBuilding.GetComponent<HouseComponent>();
        }

        private void Update()
        {
            int inhabitantCount = _houseComponent.GetInhabitantCount();
            HouseData houseData = _houseComponent.GetHouseData();
            int index = 0;
            // Stays true only while every need so far is fulfilled. It is reassigned only while
            // still true, so after one unfulfilled need it stays false for all later rows.
            bool checkThisNeedStatus = true;
            // The _houseMaxFill of the previous completed group, or 0 before the first group.
            int lastRowMaxFill = 0;

            List<PopulationNeedData> populationNeedDatas = new();
            foreach (ServiceNeedData serviceNeedData in houseData._serviceNeedDatas)
            {
                if (serviceNeedData._populationLevel <= houseData._houseLevel)
                {
                    populationNeedDatas.Add(serviceNeedData);
                }
            }
            
            foreach (ConsumptionNeedData consumptionNeedData in _selectedBuilding.GetCurrentPlanet().GetPopulationManager().GetConsumptionNeeds())
            {
                if (consumptionNeedData._populationLevel <= houseData._houseLevel)
                {
                    populationNeedDatas.Add(consumptionNeedData);
                }
            }
            
            // Sorted ascending by _houseMaxFill, so needs covering fewer inhabitants come first.
            populationNeedDatas.Sort((data, needData) => data._houseMaxFill - needData._houseMaxFill);

            for (; index < populationNeedDatas.Count; index++)
            {
                PopulationNeedData needData = populationNeedDatas[index];
                if (index >= _citizenNeedLayouts.Count)
                {
                    //pool needs layout
                    CitizenNeedLayout layoutInstance =
                        Object.Instantiate(_citizenNeedLayoutPrototype, _citizenNeedPanel);
                    layoutInstance.InitialiseDependencies(_resourceManager, _ingameUiLayout);
                    
                    _citizenNeedLayouts.Add(layoutInstance);
                }

                _citizenNeedLayouts[index].gameObject.SetActive(true);
                bool isLastRow = true;
                
                //set need row layout
                if (index + 1 < populationNeedDatas.Count)
                {
                    // A row closes its group when the next need has a different _houseMaxFill, or
                    // when it is the final need.
                    isLastRow = populationNeedDatas[index]._houseMaxFill !=
                                populationNeedDatas[index + 1]._houseMaxFill;
                }
                
                if (checkThisNeedStatus)
                {
                    checkThisNeedStatus = needData._needStatus == NeedStatus.FULFILLED;
                }
                
                // Example: fills 2, 2 and 5 with 4 inhabitants give distribution counts 2, 2 and
                // 3. The third argument reduces to inhabitants minus the previous group's fill,
                // giving 4, 4 and 2.
                int houseDistributionCount = needData._houseMaxFill - lastRowMaxFill;
                _citizenNeedLayouts[index].SetValue(needData, checkThisNeedStatus,
                    inhabitantCount - needData._houseMaxFill + houseDistributionCount, isLastRow, houseDistributionCount);

                if (isLastRow)
                {
                    // Only a group's closing row moves the baseline, so all rows in a group share
                    // one baseline.
                    lastRowMaxFill = needData._houseMaxFill;
                }
            }

            //hide others needs
            for (; index < _citizenNeedLayouts.Count; index++)
            {
                // Surplus pooled rows are hidden rather than destroyed, so later frames can reuse
                // them.
                _citizenNeedLayouts[index].gameObject.SetActive(false);
            }
        }
    }
}
