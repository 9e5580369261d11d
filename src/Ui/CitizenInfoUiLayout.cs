/*
 * Shows the details panel for one selected citizen: its house-level icon and category, arrival
 * time, job building and, for a citizen carrying a transporter, the resources it holds.
 * InitialiseDependencies must run first, since it wires the resource sub-panel and pulls the
 * persistent variables out of the two localized texts. SelectCitizen stores the citizen, sets the
 * title and arrival time once, and shows or hides the panel. Update then refreshes the house- and
 * job-dependent parts every frame while the panel is active.
 */
using Ixmezo.Buildings;
using Ixmezo.Citizens;
using Ixmezo.Managers;
using Ixmezo.Types;
using Ixmezo.Utilities;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;

namespace Ixmezo.Ui
{
    public class CitizenInfoUiLayout : MonoBehaviour
    {
        [SerializeField] private Image _citizenIcon;
        [SerializeField] private LocalizeStringEvent _citizenInfoText;
        [SerializeField] private LocalizeStringEvent _citizenJobInfoText;
        [SerializeField] private LocalizeStringEvent _citizenTransportInfoText;
        [SerializeField] private System.Collections.Generic.List<Sprite> _citizenTypeSprites;
        [SerializeField] private ResourceContentUiLayout _resourceContentUiLayout;

        private CitizenComponent _selectedCitizenComponent;
        private GameElementInfoUiLayout _gameElementInfoUiLayout;

        private LocalizedString _buildingNameLocalisationVariable;
        private LocalizedString _citizenCategoryLocalisationVariable;
        private StringVariable _arrivalDateLocalisationVariable;

        /// <summary>
        /// Looks up variables by name in the strings already assigned to the text components, so
        /// those strings must define _buildingName, _citizenCategory and _arrivalDate; each as cast
        /// leaves its field null when the variable is missing or of another type.
        /// </summary>
        public void InitialiseDependencies(ResourceManager resourceManager, IngameUiLayout ingameUiLayout,
            GameElementInfoUiLayout gameElementInfoUiLayout)
        {
            _gameElementInfoUiLayout = gameElementInfoUiLayout;
            _resourceContentUiLayout.InitialiseDependencies(resourceManager, ingameUiLayout);

            _buildingNameLocalisationVariable =
                _citizenJobInfoText.StringReference["_buildingName"] as LocalizedString;

            _citizenCategoryLocalisationVariable =
                _citizenInfoText.StringReference["_citizenCategory"] as LocalizedString;

            _arrivalDateLocalisationVariable = _citizenInfoText.StringReference["_arrivalDate"] as StringVariable;
        }

        /// <summary>
        /// Arrival time is written only here, on selection, while everything else is refreshed in
        /// Update. Any status other than SELECTED clears the citizen and hides the panel.
        /// </summary>
        public void SelectCitizen(CitizenComponent citizenComponent, SelectionStatusType selectionStatusType)
        {
            if (selectionStatusType == SelectionStatusType.SELECTED)
            {
                _selectedCitizenComponent = citizenComponent;
                _gameElementInfoUiLayout.SetTitle(new LocalizedString
                {
                    TableReference = LocalisationManager.UI_TEXT_LOCALISATION_TABLE_REFERENCE,
                    TableEntryReference = "CITIZEN_TITLE_BAR_TEXT"
                });
                _arrivalDateLocalisationVariable.Value = MiscUtilities
                    .GetLocalisedWorldTime(citizenComponent.GetCitizenData()._arrivalDate).GetLocalizedString();
            }
            else
            {
                _selectedCitizenComponent = null;
            }

            gameObject.SetActive(selectionStatusType == SelectionStatusType.SELECTED);
        }

        /// <summary>
        /// Runs only while the panel is active, which SelectCitizen ties to having a selected
        /// citizen.
        /// </summary>
        private void Update()
        {
            Assert.IsNotNull(_selectedCitizenComponent);

            BuildingComponent jobBuildingComponent = _selectedCitizenComponent.GetJobBuilding();

            HouseComponent houseComponent = _selectedCitizenComponent.GetHouseBuilding();
            if (houseComponent != null)
            {
                // House levels start at 1 while the sprite list starts at 0: a level 2 house reads
                // sprite index 1 and the category key for level 2. The sprite list needs at least
                // as many entries as the highest house level.
                int houseLevelIndex = houseComponent.GetHouseData()._houseLevel - 1;
                _citizenIcon.sprite = _citizenTypeSprites[houseLevelIndex];
                _citizenCategoryLocalisationVariable.TableEntryReference =
                    LocalisationManager.GetLocalisedPopulationLevelKey(houseLevelIndex + 1);
            }
            else //No house building, no need to display
            {
                // Hiding the panel does not return early, so the job part below still runs for
                // this frame.
                gameObject.SetActive(false);
            }

            // Transport text and resource list are first tied to having a job, then narrowed below
            // to citizens that also carry a TransporterComponent.
            bool hasJobBuilding = jobBuildingComponent != null;
            _citizenTransportInfoText.gameObject.SetActive(hasJobBuilding);
            _resourceContentUiLayout.gameObject.SetActive(hasJobBuilding);

            if (hasJobBuilding)
            {
                _citizenJobInfoText.StringReference.TableEntryReference = "CITIZEN_JOB_INFO";
                // Changing the entry of this nested LocalizedString changes the _buildingName
                // value inside CITIZEN_JOB_INFO.
                _buildingNameLocalisationVariable.TableEntryReference =
                    LocalisationManager.GetBuildingLocalisationKey(
                        jobBuildingComponent.GetBuildingReference());

                bool possessTransporter = _selectedCitizenComponent.
                    TryGetComponent(out TransporterComponent transporterComponent);
                _citizenTransportInfoText.gameObject.SetActive(possessTransporter);
                _resourceContentUiLayout.gameObject.SetActive(possessTransporter);

                if (possessTransporter)
                {
                    // The transporter's stored resources are passed again every frame, so the
                    // sub-panel follows the storage as it changes.
                    _resourceContentUiLayout.Initialise(transporterComponent.GetStorage().GetStoredResources(), true);
                }
            }
            else
            {
                _citizenJobInfoText.StringReference.TableEntryReference = "CITIZEN_JOB_INFO_UNEMPLOYED";
            }
        }
    }
}
