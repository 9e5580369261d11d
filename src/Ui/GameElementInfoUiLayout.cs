/*
 * Routes building, resource location and citizen selection events to three child info layouts, and
 * holds the shared title and information icon. InitialiseDependencies must run first. It passes
 * the managers to each child layout along with this instance, then registers the three selection
 * handlers through an event lifecycle helper. Start hides all three child panels, so a panel only
 * appears when its child's select call runs. The helper is destroyed with this object.
 */
using Ixmezo.Events;
using Ixmezo.Managers;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;

namespace Ixmezo.Ui
{
    public class GameElementInfoUiLayout : MonoBehaviour
    {
        [SerializeField] private LocalizeStringEvent _titleText;
        [SerializeField] private RectTransform _informationIcon;
        [SerializeField] private BuildingInfoUiLayout _buildingInfoUiLayout;
        [SerializeField] private CitizenInfoUiLayout _citizenInfoUiLayout;
        [SerializeField] private ResourceLocationInfoUiLayout _resourceLocationInfoUiLayout;

        /// <summary>
        /// Null until InitialiseDependencies runs, which is why OnDestroy checks it.
        /// </summary>
        private EventManager.EventLifecycleManagerHelper _eventLifecycleManagerHelper;

        public void InitialiseDependencies(GameManager gameManager, EventManager eventManager, ResourceManager resourceManager,
            GameStateManager gameStateManager, InputManager inputManager, LocalisationManager localisationManager,
            AudioManager audioManager, IngameUiLayout ingameUiLayout)
        {
            _buildingInfoUiLayout.InitialiseDependencies(gameManager, eventManager, resourceManager, gameStateManager, inputManager,
                localisationManager, audioManager, ingameUiLayout, this);
            _resourceLocationInfoUiLayout.InitialiseDependencies(resourceManager, this);
            _citizenInfoUiLayout.InitialiseDependencies(resourceManager, ingameUiLayout, this);
            
            // Handlers are registered only after the children have their dependencies, because
            // each handler calls straight into a child layout.
            _eventLifecycleManagerHelper = new EventManager.EventLifecycleManagerHelper(eventManager);
            _eventLifecycleManagerHelper.RegisterManagedEvent<BuildingSelectionEvent>(OnBuildingSelectionEvent);
            _eventLifecycleManagerHelper.RegisterManagedEvent<ResourceLocationSelectionEvent>(OnResourceLocationSelectionEvent);
            _eventLifecycleManagerHelper.RegisterManagedEvent<CitizenSelectionEvent>(OnCitizenSelectionEvent);
        }

        private void OnDestroy()
        {
            // The object can be destroyed without InitialiseDependencies ever having run, which
            // leaves the helper null.
            if (_eventLifecycleManagerHelper != null)
            {
                _eventLifecycleManagerHelper.Destroy();
            }
        }

        private void Start()
        {
            _buildingInfoUiLayout.gameObject.SetActive(false);
            _citizenInfoUiLayout.gameObject.SetActive(false);
            _resourceLocationInfoUiLayout.gameObject.SetActive(false);
        }

        private void OnBuildingSelectionEvent(GameEvent gameEvent)
        {
            // This handler is registered only for BuildingSelectionEvent, so the cast matches the
            // event it receives.
            BuildingSelectionEvent buildingSelectionEvent = gameEvent as BuildingSelectionEvent;
            
            _buildingInfoUiLayout.SelectBuilding(buildingSelectionEvent._building, buildingSelectionEvent._selectionStatusType);
            // Buildings show the information icon and the other two selection handlers hide it, so
            // it follows the most recent selection type.
            _informationIcon.gameObject.SetActive(true);
        }
        
        private void OnResourceLocationSelectionEvent(GameEvent gameEvent)
        {
            ResourceLocationSelectionEvent resourceLocationSelectionEvent = gameEvent as ResourceLocationSelectionEvent;
            
            _resourceLocationInfoUiLayout.SelectResourceLocation(resourceLocationSelectionEvent._resourceLocation, resourceLocationSelectionEvent._selectionStatusType);
            _informationIcon.gameObject.SetActive(false);
        }
        
        private void OnCitizenSelectionEvent(GameEvent gameEvent)
        {
            CitizenSelectionEvent citizenSelectionEvent = gameEvent as CitizenSelectionEvent;
            
            _citizenInfoUiLayout.SelectCitizen(citizenSelectionEvent._citizenComponent, citizenSelectionEvent._selectionStatusType);
            _informationIcon.gameObject.SetActive(false);
        }

        public void SetTitle(LocalizedString localizedString)
        {
            // Assigning a new StringReference makes the title display the text of that localized
            // string.
            _titleText.StringReference = localizedString;
        }
    }
}
