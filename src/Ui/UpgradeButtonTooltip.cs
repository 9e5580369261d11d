/*
 * Tooltip for an upgrade button with three parts: a localized top text whose _shortcut variable
 * shows a key name, an optional resource cost panel, and a bottom text hidden when blank.
 * InitialiseDependencies must run before SetShortcut, because it fetches that variable, and it
 * starts with the cost panel hidden until SetCost fills and shows it.
 */
using System.Collections.Generic;
using Ixmezo.Managers;
using Ixmezo.Types;
using UnityEngine;
using UnityEngine.InputSystem.Controls;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using TMPro;

namespace Ixmezo.Ui
{
    public class UpgradeButtonTooltip : MonoBehaviour
    {
        [SerializeField] private LocalizeStringEvent _topUpgradeText;
        [SerializeField] private ResourceCostsLayout _resourceCostsPanel;
        [SerializeField] private TMP_Text _bottomUpgradeText;

        private StringVariable _shortcutLocalisationVariable;

        public void InitialiseDependencies(ResourceManager resourceManager)
        {
            _resourceCostsPanel.InitialiseDependencies(resourceManager);
            _shortcutLocalisationVariable = _topUpgradeText.StringReference["_shortcut"] as StringVariable;

            _resourceCostsPanel.gameObject.SetActive(false);
        }

        public void HideCost()
        {
            _resourceCostsPanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Both dictionaries go straight to the cost panel, which is shown on every call; HideCost
        /// hides it again.
        /// </summary>
        public void SetCost(Dictionary<ResourceType, int> buildingCosts, Dictionary<ResourceType, int> missingResources)
        {
            _resourceCostsPanel.SetCosts(buildingCosts, missingResources);
            _resourceCostsPanel.gameObject.SetActive(true);
        }

        public void SetBottomText(string upgradeText)
        {
            _bottomUpgradeText.SetText(upgradeText);
            _bottomUpgradeText.gameObject.SetActive(!string.IsNullOrWhiteSpace(upgradeText));
        }

        /// <summary>
        /// Writes the key's display name into the _shortcut variable so the localized top text can
        /// show it.
        /// </summary>
        public void SetShortcut(KeyControl shortcut)
        {
            _shortcutLocalisationVariable.Value = shortcut.displayName;
        }
    }
}
