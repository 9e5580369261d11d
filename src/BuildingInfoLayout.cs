/*
 * Shows one status above a building, either as an icon prefab instantiated under the dock or as
 * plain text. UpdateStatus reads the building's shutdown flag and status dictionary and picks a
 * single message type. It passes that type to SetMessage or HideMessage, which swap the icon or
 * text and remember the current type. InitialiseDependencies must be called before UpdateStatus,
 * since it supplies the building and game manager; it also hides the whole layout while photo mode
 * is on. SetIsAnimating and SetColorPercentage act on whichever icon is currently shown.
 */
using System.Collections.Generic;
using Ixmezo.Buildings;
using Ixmezo.Events;
using Ixmezo.Managers;
using Ixmezo.Types;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;

namespace Ixmezo
{
    /// <summary>
    /// Manages information display above buildings
    /// </summary>
    public class BuildingInfoLayout : MonoBehaviour
    {        
        [SerializeField] private TMP_Text _text;
        [SerializeField] private Transform _iconDock;
        [SerializeField] private List<BuildingIconLayout> _buildingIconPrefabs;
        
        /// <summary>
        /// Built in Awake from _buildingIconPrefabs; Dictionary.Add throws if two prefabs share a
        /// message type, so each type may appear once.
        /// </summary>
        private readonly Dictionary<BuildingMessageType, BuildingIconLayout> _buildingIconLayouts = new Dictionary<BuildingMessageType, BuildingIconLayout>();
        private BuildingIconLayout _buildingIconLayout;
        private Animator _animator;
        /// <summary>
        /// Last type passed to SetMessage; NONE means nothing is shown or free text from
        /// SetTextMessage is shown, so the next SetMessage call with a status redraws.
        /// </summary>
        private BuildingMessageType _currentMessageType = BuildingMessageType.NONE;
        private bool isAnimating = true;
        private EventManager.EventLifecycleManagerHelper _eventLifecycleManagerHelper;
        private GameManager _gameManager;
        private BuildingComponent _buildingComponent;

        public void InitialiseDependencies(EventManager eventManager, GameManager gameManager, BuildingComponent buildingComponent)
        {
            _gameManager = gameManager;
            _eventLifecycleManagerHelper = new EventManager.EventLifecycleManagerHelper(eventManager);
            _eventLifecycleManagerHelper.RegisterManagedEvent<PhotoModeToggleEvent>(OnPhotoModeToggleEvent);
            _buildingComponent = buildingComponent;
        }
        
        private void Awake()
        {
            // Merges in one dictionary the different possibilities
            foreach (BuildingIconLayout buildingIconLayout in _buildingIconPrefabs)
            {
                _buildingIconLayouts.Add(buildingIconLayout._buildingMessageType, buildingIconLayout);
            }
        }

        private void OnEnable()
        {
            // Skipped until InitialiseDependencies has run; re-applies the photo mode state
            // whenever the layout is re-enabled.
            if (_gameManager != null) gameObject.SetActive(!_gameManager.GetIsPhotoModeEnabled());
        }

        private void OnDestroy()
        {
            _eventLifecycleManagerHelper?.Destroy();
        }

        private void OnPhotoModeToggleEvent(GameEvent gameEvent)
        {
            var photoModeToggleEvent = gameEvent as PhotoModeToggleEvent;
            gameObject.SetActive(!photoModeToggleEvent._isPhotoModeEnabled);
        }

        /// <summary>
        /// Select the most relevant status to show based on the building statuses dictionary
        /// </summary>
        public void UpdateStatus()
        {
            // Shutdown overrides every other status. Otherwise the chain below picks the first
            // active status in a fixed priority, from NEEDS_TRANSPORTERS down to LEVEL_UP, and a
            // key missing from the dictionary counts as false. Example: OUTPUT_FULL and LEVEL_UP
            // both true gives OUTPUT_FULL.
            if (!_buildingComponent.GetIsShutdown())
            {
                Dictionary<BuildingMessageType, bool> statuses = _buildingComponent.GetBuildingStatuses();
                BuildingMessageType messageType = BuildingMessageType.NONE;

                if (statuses.TryGetValue(BuildingMessageType.NEEDS_TRANSPORTERS, out bool isNeedingTransporters) &&
                    isNeedingTransporters)
                {
                    messageType = BuildingMessageType.NEEDS_TRANSPORTERS;
                }
                else if (statuses.TryGetValue(BuildingMessageType.OUTPUT_FULL, out bool hasFullOutput) && hasFullOutput)
                {
                    messageType = BuildingMessageType.OUTPUT_FULL;
                }
                else if (statuses.TryGetValue(BuildingMessageType.NEEDS_WORKERS, out bool isNeedingWorkers) &&
                         isNeedingWorkers)
                {
                    messageType = BuildingMessageType.NEEDS_WORKERS;
                }
                else if (statuses.TryGetValue(BuildingMessageType.NOT_ENOUGH_WORKERS, out bool isNotEnoughWorkers) &&
                         isNotEnoughWorkers)
                {
                    messageType = BuildingMessageType.NOT_ENOUGH_WORKERS;
                }
                else if (statuses.TryGetValue(BuildingMessageType.LIMITED_SLOT_REACHED,
                             out bool isLimitedSlotReached) && isLimitedSlotReached)
                {
                    messageType = BuildingMessageType.LIMITED_SLOT_REACHED;
                }
                else if (statuses.TryGetValue(BuildingMessageType.POPULATION_LEAVING, out bool isPopulationLeaving) &&
                         isPopulationLeaving)
                {
                    messageType = BuildingMessageType.POPULATION_LEAVING;
                }
                else if (statuses.TryGetValue(BuildingMessageType.LEVEL_UP, out bool isLevelingUp) && isLevelingUp)
                {
                    messageType = BuildingMessageType.LEVEL_UP;
                }

                // No active status clears both icon and text.
                if (messageType != BuildingMessageType.NONE)
                {
                    SetMessage(messageType);
                }
                else
                {
                    HideMessage();
                }
            }
            else
            {
                SetMessage(BuildingMessageType.IS_SHUTDOWN);
            }
        }

        private void SetMessage(BuildingMessageType buildingMessageType)
        {
            // Re-entering the same type returns early so UpdateStatus can run repeatedly without
            // destroying and re-instantiating the icon.
            if (_currentMessageType == buildingMessageType) return;

            // The enum name is set as text in every case but stays visible only when no icon
            // prefab exists for this type.
            _text.SetText(buildingMessageType.ToString());

            if (_buildingIconLayout != null)
            {
                Destroy(_buildingIconLayout.gameObject);
                // The animator belonged to the destroyed icon; it is replaced below if a new icon
                // is created.
                _animator = null;
            }

            if (_buildingIconLayouts.ContainsKey(buildingMessageType))
            {
                _buildingIconLayout = Instantiate(_buildingIconLayouts[buildingMessageType], _iconDock);
                _animator = _buildingIconLayout.GetComponentInChildren<Animator>();
                _text.gameObject.SetActive(false);

            }
            else
            {
                _text.gameObject.SetActive(true);
            }

            _currentMessageType = buildingMessageType;
        }

        private void HideMessage()
        {
            // Resetting the type means the next SetMessage call with any status recreates its icon
            // or text.
            _currentMessageType = BuildingMessageType.NONE;
            
            if (_buildingIconLayout != null)
            {
                Destroy(_buildingIconLayout.gameObject);
            }
            _text.gameObject.SetActive(false);
        }

        public void SetTextMessage(string message)
        {
            // Free text replaces any icon; with the type reset to NONE, a later UpdateStatus call
            // overwrites or hides this text.
            _currentMessageType = BuildingMessageType.NONE;

            if (_buildingIconLayout != null)
            {
                Destroy(_buildingIconLayout.gameObject);
            }
            
            _text.SetText(message);
            _text.gameObject.SetActive(true);
        }
        
        public void SetIsAnimating(bool shouldAnimate)
        {
            // The flag is stored even when no icon is shown, but it is written only to the
            // animator of the current icon.
            if (isAnimating == shouldAnimate) return;
            if (_animator != null)
            {
                _animator.enabled = shouldAnimate;
            }
            isAnimating = shouldAnimate;
        }

        /// <summary>
        /// Picks a material from the current icon's list by fraction, expecting colorPercentage in
        /// 0..1 and an icon already shown. Example: 5 materials and 0.6 give RoundToInt(4 * 0.6 =
        /// 2.4) = 2, the third material; 0 picks the first and 1 the last.
        /// </summary>
        public void SetColorPercentage(float colorPercentage)
        {
            Assert.IsNotNull(_buildingIconLayout._colorableMeshRenderer);
            var colorCount = _buildingIconLayout._colors.Count;
            var colorIndex = Mathf.RoundToInt((colorCount - 1) * colorPercentage);
            
            _buildingIconLayout._colorableMeshRenderer.material = _buildingIconLayout._colors[colorIndex];
        }
    }
}
