/*
 * Scene spot of one resource type that a single building can occupy. InitialiseDependencies must
 * run before the first Update: it stores the managers and spawns a hidden floating info icon that
 * shows either a matching resource icon or the type name as text. Each frame the icon is visible
 * only while the spot is free, and it spins while visible. SetOccupier records the building and
 * toggles the spot's colliders, and DockBuilding moves a building onto the dock transform.
 */
using Ixmezo.Buildings;
using Ixmezo.Managers;
using Ixmezo.Types;
using UnityEngine;

namespace Ixmezo
{
    public class ResourceLocation : MonoBehaviour
    {
        [SerializeField] Transform _highlight;
        [SerializeField] Transform _buildingDock;
        [SerializeField] ResourceType _resourceType;

        private ResourceManager _resourceManager;
        private GameManager _gameManager;

        private ResourceLocationInfoLayout _locationInfoIcon;

        private BuildingComponent _occupierBuilding;

        public void InitialiseDependencies(GameManager gameManager, ResourceManager resourceManager)
        {
            _gameManager = gameManager;
            _resourceManager = resourceManager;
            // The icon is parented to the first child, so the object needs at least one child.
            Transform spawnTransform = transform.GetChild(0);
            _locationInfoIcon = Instantiate(_resourceManager.GetResourceLocationInfoPrefab(), spawnTransform);
            _locationInfoIcon.transform.localPosition += Vector3.up * Config.RESOURCE_LOCATION_ICON_HEIGHT;
            _locationInfoIcon.gameObject.SetActive(false);

            // The type name is a fallback label, hidden below only when a matching icon prefab
            // exists; the first match wins.
            _locationInfoIcon._text.SetText($"{_resourceType}");
            foreach (var resourceIconLayout in _locationInfoIcon._resourceIconPrefabs)
            {
                if (resourceIconLayout._resourceType == _resourceType)
                {
                    _locationInfoIcon._text.gameObject.SetActive(false);
                    Instantiate(resourceIconLayout, _locationInfoIcon._resourceIconDock);
                    break;
                }
            }

            HideHighlight();
        }

        public void Select()
        {
            if (!_gameManager.GetAreInputLocked())
            {
                _gameManager.SetSelectedResourceLocation(this);
            }
        }

        private void Update()
        {
            // Unscaled time keeps the icon spinning when the time scale is zero.
            if (_locationInfoIcon.gameObject.activeSelf)
            {
                _locationInfoIcon.transform.Rotate(0, Config.BUILDING_INFO_ICON_ROTATION_SPEED * Time.unscaledDeltaTime, 0, Space.Self);
            }

            // Visibility is set after the rotation step, so a freshly freed spot appears this
            // frame and starts spinning the next.
            _locationInfoIcon.gameObject.SetActive(!IsOccupied());
        }

        public ResourceType GetResourceType()
        {
            return _resourceType;
        }

        public bool IsOccupied()
        {
            return _occupierBuilding != null;
        }

        public void SetOccupier(BuildingComponent buildingComponent)
        {
            _occupierBuilding = buildingComponent;
            // Colliders are switched on only for a free spot, so an occupied spot cannot be clicked.
            bool isFree = buildingComponent == null;

            foreach (var collider in GetComponentsInChildren<Collider>())
            {
                collider.enabled = isFree;
            }
        }

        public void DockBuilding(Transform rotationNodeTransform)
        {
            // Position is applied to the node's parent, while rotation is applied to the node
            // itself.
            rotationNodeTransform.parent.position = _buildingDock.position;
            rotationNodeTransform.rotation = _buildingDock.rotation;
        }

        public void ShowHighlight()
        {
            _highlight.gameObject.SetActive(true);
        }

        public void HideHighlight()
        {
            _highlight.gameObject.SetActive(false);
        }
    }
}
