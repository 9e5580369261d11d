/*
 * Draws one population need as an icon tile: background colour and fill show whether the need is
 * locked, unmet or met and how far along it is, a tooltip names the need and its status, and needs
 * that cap inhabitants get a row of house slots showing which are filled. InitialiseDependencies
 * builds the tooltip strings once; SetValue is then called with fresh data to redraw the tile. For
 * consumption needs a button toggles a player lock flag on the data, which the locked icon
 * reflects on the next SetValue.
 */
using System.Collections.Generic;
using Ixmezo.Data;
using Ixmezo.Managers;
using Ixmezo.Types;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Ixmezo.Ui
{
    public class CitizenNeedLayout : MonoBehaviour
    {
        [SerializeField] private Image _needBackground;
        [SerializeField] private Image _needIcon;
        [SerializeField] private Button _needLockButton;
        [SerializeField] private RectTransform _needLockedIcon;
        [SerializeField] private Sprite _lockSprite;
        [SerializeField] private RectTransform _citizenLimitPanel;
        [SerializeField] private RectTransform _citizenHouseSlotPanel;
        [SerializeField] private CitizenHouseSlotLayout _citizenHouseSlotLayoutPrototype;

        /// <summary>
        /// Pool of slot views; index 0 is the scene prototype itself, added in Awake, and further
        /// entries are cloned on demand and never destroyed.
        /// </summary>
        private readonly List<CitizenHouseSlotLayout> _citizenHouseSlotLayouts = new List<CitizenHouseSlotLayout>();

        private ResourceManager _resourceManager;
        private IngameUiLayout _ingameUiLayout;
        private Tooltipable _tooltipable;
        private LocalizedString _needLocalisedString;
        private LocalizedString _needStatusLocalisedString;
        private PopulationNeedData _populationNeedData;

        public void InitialiseDependencies(ResourceManager resourceManager, IngameUiLayout ingameUiLayout)
        {
            _resourceManager = resourceManager;
            _ingameUiLayout = ingameUiLayout;
            _tooltipable = GetComponent<Tooltipable>();
            _tooltipable.InitialiseDependencies(_ingameUiLayout);

            // The need name is a nested string held as the _need variable of the status tooltip,
            // so later changes to its entry rename the need in the tooltip without rebuilding it.
            // RESOURCE_WOOD is only the starting entry; SetValue replaces it on every call.
            _needLocalisedString = new LocalizedString(LocalisationManager.KEYWORD_TEXTS_LOCALISATION_TABLE_REFERENCE,
                "RESOURCE_WOOD");
            _needStatusLocalisedString = new LocalizedString()
                { { "_need", _needLocalisedString } };
            _needStatusLocalisedString.TableReference = LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE;
            _needStatusLocalisedString.TableEntryReference = "NEED_NOT_FULFILLED_TOOLTIP";
            _tooltipable.SetTooltipText(_needStatusLocalisedString);
        }

        private void Awake()
        {
            _citizenHouseSlotLayouts.Add(_citizenHouseSlotLayoutPrototype);

            // Stays hidden until SetValue activates slot 0.
            _citizenHouseSlotLayoutPrototype.gameObject.SetActive(false);
            _needLockButton.onClick.AddListener(OnNeedLockButton);
            _needLockedIcon.gameObject.SetActive(false);
        }

        /// <summary>
        /// Flips the player's lock on the need last passed to SetValue; the button is only shown
        /// when that need is a ConsumptionNeedData. The tile is not redrawn here.
        /// </summary>
        private void OnNeedLockButton()
        {
            ConsumptionNeedData consumptionNeedData = _populationNeedData as ConsumptionNeedData;

            consumptionNeedData!._isPlayerLocked = !consumptionNeedData._isPlayerLocked;
        }

        public void SetValue(PopulationNeedData populationNeedData, bool areAllPreviousNeedsSatisfied,
            int inhabitedSlotCount, bool isSlotAnInhabitantLimit,
            int currentNeedInhabitantSlotCount)
        {
            _needLocalisedString.TableEntryReference = populationNeedData.GetLocalisationKey();
            _citizenLimitPanel.gameObject.SetActive(isSlotAnInhabitantLimit);
            _populationNeedData = populationNeedData;

            // Slots are labelled counting down from the house's maximum fill and coloured from the
            // left: with _houseMaxFill 6, currentNeedInhabitantSlotCount 3 and inhabitedSlotCount
            // 2, slots show 6, 5 and 4, the first two in the positive colour when all earlier
            // needs are met (negative otherwise) and the third in black.
            if (isSlotAnInhabitantLimit)
            {
                int slotIndex = 0;
                for (; slotIndex < currentNeedInhabitantSlotCount; slotIndex++)
                {
                    if (slotIndex >= _citizenHouseSlotLayouts.Count)
                    {
                        CitizenHouseSlotLayout citizenHouseSlotLayout =
                            Instantiate(_citizenHouseSlotLayoutPrototype, _citizenHouseSlotPanel);
                        _citizenHouseSlotLayouts.Add(citizenHouseSlotLayout);
                    }

                    _citizenHouseSlotLayouts[slotIndex]._citizenIndexText
                        .SetText((populationNeedData._houseMaxFill - slotIndex).ToString());

                    if (slotIndex < inhabitedSlotCount)
                    {
                        _citizenHouseSlotLayouts[slotIndex]._citizenFillImage.color =
                            areAllPreviousNeedsSatisfied
                                ? _resourceManager.GetPositiveColor()
                                : _resourceManager.GetNegativeColor();
                    }
                    else
                    {
                        _citizenHouseSlotLayouts[slotIndex]._citizenFillImage.color = Color.black;
                    }

                    _citizenHouseSlotLayouts[slotIndex].gameObject.SetActive(true);
                }

                // Hides pooled slots left over from an earlier call that needed more slots.
                for (; slotIndex < _citizenHouseSlotLayouts.Count; slotIndex++)
                {
                    _citizenHouseSlotLayouts[slotIndex].gameObject.SetActive(false);
                }
            }

            ConsumptionNeedData consumptionNeedData = populationNeedData as ConsumptionNeedData;
            switch (populationNeedData._needStatus)
            {
                case NeedStatus.LOCKED:
                    _needBackground.color = Color.gray;
                    _needIcon.sprite = _lockSprite;
                    _needBackground.fillAmount = 1.0f;
                    _needStatusLocalisedString.TableEntryReference = "NEED_LOCKED_TOOLTIP";
                    _needLockButton.gameObject.SetActive(false);
                    break;
                case NeedStatus.NOT_FULFILLED:
                    _needBackground.color = _resourceManager.GetNegativeColor();
                    _needIcon.sprite = populationNeedData.GetNeedSprite(_resourceManager);
                    // An unmet need fills by what is still missing: progress 0.25 draws a 0.75
                    // fill in the negative colour, while a met need fills by the progress itself.
                    _needBackground.fillAmount = 1.0f - populationNeedData._needProgress;
                    _needStatusLocalisedString.TableEntryReference = "NEED_NOT_FULFILLED_TOOLTIP";
                    _needLockButton.gameObject.SetActive(consumptionNeedData != null);
                    break;
                case NeedStatus.FULFILLED:
                    _needBackground.color = _resourceManager.GetPositiveColor();
                    _needIcon.sprite = populationNeedData.GetNeedSprite(_resourceManager);
                    _needBackground.fillAmount = populationNeedData._needProgress;
                    _needStatusLocalisedString.TableEntryReference = "NEED_FULFILLED_TOOLTIP";
                    _needLockButton.gameObject.SetActive(consumptionNeedData != null);
                    break;
                default:
                    // Any status other than the three handled here is rejected.
                    throw new System.ArgumentOutOfRangeException();
            }

            // Shown only for consumption needs the player has locked; every other need type hides
            // it.
            _needLockedIcon.gameObject.SetActive(consumptionNeedData is { _isPlayerLocked: true });
        }
    }
}
