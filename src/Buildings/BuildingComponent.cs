/*
 * Models one placed building on a planet. InitialiseDependencies supplies the managers and
 * InitialiseData parses a data row into slots, cost, categories, upgrade and pollution rate; Awake
 * and Start then wire up the rotation node, info layout and overlay collider. CanBuild and
 * CanBuildOnGround combine planet resources, trigger overlap, city-center range and a mouse
 * raycast, and tint the placement overlay with the result. After Build, ResumeActivity and
 * Shutdown keep the planet's job count and pollution registry in step with this building, while
 * HireWorker and FireWorker recompute efficiency, pollution share and the status flags shown by
 * the info layout.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using System.Collections.Generic;

using DG.Tweening;
using System.Text;
using Newtonsoft.Json.Linq;
using Ixmezo.Data;
using Ixmezo.Events;
using Ixmezo.Managers;
using Ixmezo.Types;
using Ixmezo.Utilities;
using Sirenix.Serialization;
using System;
using static Ixmezo.SaveData;

namespace Ixmezo.Buildings
{
	public class BuildingComponent : MonoBehaviour,LoadBalanceable
	{
		public event Action<CitizenData> onHireWorker;
		public event Action<CitizenData> onFireWorker;
		public event Action onBuildingStarted;
		public event Action onBuildingStopped;
		
		[SerializeField] private string _buildingReference;
		[SerializeField] private BuildingRendererComponent _renderNode;
		[SerializeField] private MeshRenderer _customPollutionRenderer;
		[NonSerialized] public BuildingOverlayLayout _buildingOverlayLayout;

		public void InitialiseDependencies(ResourceManager resourceManager,EventManager eventManager,GameManager gameManager)
		{
			_resourceManager = resourceManager;
			_eventManager = eventManager;
			_gameManager = gameManager;

			_buildingOverlayLayout = GetComponentInChildren<BuildingOverlayLayout>();
		}

		public void InitialiseData(string[] buildingDataColumn)
		{
			// Each Parse call throws on a malformed cell, so the data row must be complete and
			// well formed before this runs.
			int buildingOrderId = int.Parse(buildingDataColumn[(int) BuildingDataColumnType.BUILDING_ID]);
			var buildingType = (BuildingType)System.Enum.Parse(typeof(BuildingType), buildingDataColumn[(int) BuildingDataColumnType.BUILDING_TYPE]);
			int maxWorkerSlotCount = int.Parse(buildingDataColumn[(int) BuildingDataColumnType.BUILDING_CAPACITY]);
			string buildingCost = buildingDataColumn[(int) BuildingDataColumnType.BUILDING_COST];

			// Categories are ';'-separated and every piece must be a valid BuildingCategoryType
			// name; an empty cell splits into one empty piece, which Enum.Parse rejects.
			var categoriesRaw = buildingDataColumn[(int) BuildingDataColumnType.BUILDING_CATEGORIES].Split(';');
			List<BuildingCategoryType> buildingCategories = new List<BuildingCategoryType>();
			foreach (var buildingCategoryRaw in categoriesRaw)
			{
				buildingCategories.Add((BuildingCategoryType)System.Enum.Parse(typeof(BuildingCategoryType), buildingCategoryRaw));
			}

			string buildingUpgradeReference = buildingDataColumn[(int) BuildingDataColumnType.BUILDING_UPGRADE_REFERENCE];

			string buildingPollutionRate = buildingDataColumn[(int) BuildingDataColumnType.POLLUTION];

			_buildingOrderId = buildingOrderId;
			_buildingData._buildingComponent = this;
			// Reconciles an existing current slot count with the new maximum, using the previous
			// maximum that is still stored here (1 by default, or a loaded value). Example: old
			// max 1, current 1 and new max 4 takes the else branch, so current becomes 4. Old max
			// 4, current 2 and new max 3 clamps to 2. A current of -1 is also replaced by the new
			// max.
			if (_maxWorkerSlotCount != 0)
			{
				if (_buildingData._currentWorkerSlotCount != -1 && _buildingData._currentWorkerSlotCount != _maxWorkerSlotCount)
				{
					_buildingData._currentWorkerSlotCount = Mathf.Clamp(_buildingData._currentWorkerSlotCount, 0, maxWorkerSlotCount);
				}
				else
				{
					_buildingData._currentWorkerSlotCount = maxWorkerSlotCount;
				}
			}
			else
			{
				// With a previous maximum of 0, the current count may only shrink to the new
				// maximum and is never raised.
				_buildingData._currentWorkerSlotCount = Mathf.Min(_buildingData._currentWorkerSlotCount, maxWorkerSlotCount);
			}
			
			// Overwritten only after the reconciliation above, which needs the old value.
			_maxWorkerSlotCount = maxWorkerSlotCount;
			_buildingCost = ResourceUtilities.GetResources(buildingCost);
			_buildingData._type = buildingType;

			_buildingCategories = buildingCategories;

			// The upgrade prefab is resolved only when the cell is not blank; the assertion
			// reports an unknown reference in builds with Unity assertions enabled.
			if (!string.IsNullOrWhiteSpace(buildingUpgradeReference))
			{
				_buildingUpgrade = _resourceManager.GetBuildingPrefab(buildingUpgradeReference);
				UnityEngine.Assertions.Assert.IsNotNull(_buildingUpgrade, _buildingReference + " upgrade does not exists \"" + buildingUpgradeReference + "\"");
			}

			// An empty cell leaves the pollution rate at its field default of 0, which disables
			// every pollution registration below.
			if (!string.IsNullOrEmpty(buildingPollutionRate))
			{
				_pollutionRate = float.Parse(buildingPollutionRate);
			}
		}

		private void Awake()
		{
			// The first child must be the rotation node; Save and Load read and write its local
			// rotation.
			_rotationNode = transform.GetChild(0);
			
			// Disable pollution shader node
			if (_customPollutionRenderer != null)
			{
				// The custom pollution visual starts hidden; BalancedUpdate re-enables it once
				// pollution passes the threshold.
				_customPollutionRenderer.transform.parent.gameObject.SetActive(false);

				// Reading Renderer.material gives this renderer its own material instance, so
				// later alpha changes affect this building only.
				_pollutionMaterialColor = _customPollutionRenderer.material.color;
			}
		}

		private void Start()
		{
			// Passing true also finds the layout while its GameObject is inactive.
			_buildingInfoLayout = GetComponentInChildren<BuildingInfoLayout>(true);

			UnityEngine.Assertions.Assert.IsNotNull(_buildingInfoLayout, "_buildingInfoLayout is NULL for " + name);


			_buildingInfoLayout.gameObject.SetActive(true);//To let the animation execute OnEnable. Otherwise, for a model far away, the enable of the gameObject and the launch of the animation are not synchornized


			//Init Dependencies
			_buildingInfoLayout.InitialiseDependencies(_eventManager,_gameManager, this);

			//Enable CustomCollider
			_buildingOverlayLayout.GetCollider().gameObject.SetActive(true);

			// Cached layer index compared against in the trigger callbacks.
			_buildingLayer = LayerMask.NameToLayer("Buildings");
			_occlusionComponent = GetComponent<OcclusionComponent>();
			
			// Pushes the statuses already set before Start, since SetBuildingStatus skips the
			// layout while it is still null.
			_buildingInfoLayout.UpdateStatus();
		}

		/// <summary>
		/// Called with the elapsed time since its previous call; does nothing before Build and
		/// while culled.
		/// </summary>
		public void BalancedUpdate(float timeSinceLastUpdate)
		{
			if (!_isBuilt)
				return;

			if (_occlusionComponent == null || _occlusionComponent.IsVisible())
			{
				// Pollution VFX
				if (_buildingData._isShutdown)
				{
					// The tracked pollution falls toward 0 while shut down and otherwise rises,
					// capped at the planet-wide value; it is stored in save data.
					_currentPollution = Mathf.Max(0, _currentPollution - Config.VISUAL_DEPOLLUTION_RATE * timeSinceLastUpdate);
				}
				else
				{
					_currentPollution = Mathf.Min(_currentPollution + Config.VISUAL_POLLUTION_RATE * timeSinceLastUpdate, _currentPlanet.GetPollutionManager().GetPollutionValue());
				}

				// Visuals use the planet-wide ratio squared, not the tracked value. Example:
				// planet pollution at half of MAX_POLLUTION_VALUE gives 0.5, then 0.25, and alpha
				// becomes VISUAL_POLLUTION_FACTOR * 0.25.
				float cappedPollution = _currentPlanet.GetPollutionManager().GetPollutionValue() / GameplayConfig.MAX_POLLUTION_VALUE;
				cappedPollution *= cappedPollution;

				_buildingOverlayLayout.SetPollution(cappedPollution);

				// Custom shader pollution
				if (_customPollutionRenderer != null)
				{
					_customPollutionRenderer.transform.parent.gameObject.SetActive(cappedPollution >= Config.VISUAL_MIN_POLLUTION_THRESHOLD);

					_pollutionMaterialColor.a = Config.VISUAL_POLLUTION_FACTOR * cappedPollution;
					_customPollutionRenderer.material.color = _pollutionMaterialColor;
				}
			}
		}

		private void LateUpdate()
		{
			if (!_isBuilt)
				return;
			
			if (_buildingInfoLayout.gameObject.activeSelf)
			{
				// Stops the icon when time is paused or the building is culled; rotation uses
				// unscaled time, so its speed does not follow timeScale while it runs.
				bool doesAnimate = Time.timeScale > 0 && (_occlusionComponent == null || _occlusionComponent.IsVisible());
				_buildingInfoLayout.SetIsAnimating(doesAnimate);
				if (doesAnimate)
				{
					_buildingInfoLayout.transform.Rotate(0, Config.BUILDING_INFO_ICON_ROTATION_SPEED * Time.unscaledDeltaTime, 0, Space.Self);
				}
			}
		}

		public Transform GetRotationNode()
		{
			return _rotationNode;
		}

		public int GetBuildingOrderId()
		{
			return _buildingOrderId;
		}

		public Planet GetCurrentPlanet()
		{
			return _currentPlanet;
		}

		public void SetCurrentPlanet(Planet currentPlanet)
		{
			_currentPlanet = currentPlanet;
		}

		/// <summary>
		/// ResumeActivity(false) registers jobs and pollution without recomputing employment; the
		/// caller decides when that runs.
		/// </summary>
		public void Build()
		{
			_isBuilt = true;
			ResumeActivity(false);
		}

		/// <summary>
		/// A city center only needs its cost covered. Any other building needs an existing city
		/// center and, when it has a RequireSpecificResourcesComponent, the planet's specific
		/// resources, and only then are stored resources compared with the cost.
		/// </summary>
		public bool CanBuild(Planet planet)
		{
			bool canBuild = false;
			if (_buildingData._type == BuildingType.CITY_CENTER)
			{
				canBuild = true;
			}
			else
			{
				if (planet.HasCityCenter())
				{
					canBuild = true;
					RequireSpecificResourcesComponent requireSpecificResourcesComponent;
					if (TryGetComponent<RequireSpecificResourcesComponent>(out requireSpecificResourcesComponent))
					{
						canBuild = ResourceUtilities.HasResources(planet.GetSpecificResources(), requireSpecificResourcesComponent.GetSpecificResources());
					}
				}
			}

			if (canBuild)
			{
				var planetResources = planet.GetStoredResources();
				var buildingResources = GetBuildingCosts();

				canBuild = ResourceUtilities.HasResources(planetResources, buildingResources);
			}

			return canBuild;
		}
		
		private void OnTriggerEnter(Collider other)
		{
			if (other.gameObject.layer == _buildingLayer)
			{
				_isCollidingWithBuilding = true;
			}
		}

		/// <summary>
		/// Re-sets the flag on every physics step so it stays true while a building overlaps.
		/// </summary>
		private void OnTriggerStay(Collider other)
		{
			if (other.gameObject.layer == _buildingLayer)
			{
				_isCollidingWithBuilding = true;
			}
		}

		private void OnTriggerExit(Collider other)
		{
			if (other.gameObject.layer == _buildingLayer)
			{
				_isCollidingWithBuilding = false;
			}
		}

		/// <summary>
		/// Runs the checks in order and each one runs only if the previous ones passed: costs and
		/// prerequisites, building overlap, city-center range, then the ground raycast. hitInfo
		/// stays a default RaycastHit when an earlier check fails.
		/// </summary>
		public bool CanBuildOnGround(Planet planet, Camera playerCamera, float distanceToGround, int navZoneMask, out RaycastHit hitInfo)
		{
			bool canBuild = CanBuild(planet);

			bool doesNeedResourceLocation = false;
			RequireSpecificResourcesComponent requireSpecificResourcesComponent;
			if (TryGetComponent<RequireSpecificResourcesComponent>(out requireSpecificResourcesComponent))
			{
				if (requireSpecificResourcesComponent.GetDoesRequireResourceLocation())
				{
					doesNeedResourceLocation = true;
				}
			}

			hitInfo = new RaycastHit();
			
			// check If the building is on something already built
			if (canBuild)
			{
				// Buildings that need a resource location may overlap other buildings.
				canBuild = !_isCollidingWithBuilding || doesNeedResourceLocation;	
			}

			// check if the building is too far away from the planet city center if not the city center
			if (canBuild)
			{
				if (_buildingData._type != BuildingType.CITY_CENTER)
				{
					bool isBuildingInRangeOfCityCenter = planet.IsInCityCenterRange(transform.position);
					canBuild = isBuildingInRangeOfCityCenter;
				}
			}

			// check if the building is on the ground
			if (canBuild)
			{
				// Casts from the current mouse position, reaching distanceToGround + 1 and hitting
				// only layers in navZoneMask.
				var mouseRay = playerCamera.ScreenPointToRay(Mouse.current.position.ReadValue());
				if (!Physics.Raycast(mouseRay, out hitInfo, distanceToGround + 1, navZoneMask))
				{
					canBuild = false;	
				}
				else
				{
					if (doesNeedResourceLocation)
					{
						ResourceLocation resourceLocation = hitInfo.transform.GetComponent<ResourceLocation>();
						// The hit object must be a free resource location whose resource type is
						// one of those this building requires.
						var hasValidResourceLocation = !resourceLocation.IsOccupied() && requireSpecificResourcesComponent.GetSpecificResources().ContainsKey(resourceLocation.GetResourceType());
						canBuild = hasValidResourceLocation;
					}
				}
			}

			// The overlay shows the final result every call, whichever check failed.
			_buildingOverlayLayout.SetBuildOverlay(canBuild);

			return canBuild;
		}

		public Dictionary<ResourceType, int> GetBuildingCosts()
		{
			return _buildingCost;
		}

		public bool GetIsBuilt()
		{
			return _isBuilt;
		}

		public float GetBuildingEfficiency()
		{
			return _buildingEfficiency;
		}

		/// <summary>
		/// All-or-nothing: if the planet lacks any required specific resource, the whole required
		/// set is returned, not just the shortfall. It returns an empty dictionary when nothing is
		/// missing or the component is absent.
		/// </summary>
		public Dictionary<ResourceType, int> GetMissingSpecificResources(Planet planet)
		{
			var missingResources = new Dictionary<ResourceType, int>();
			RequireSpecificResourcesComponent requireSpecificResourcesComponent;
			if (TryGetComponent<RequireSpecificResourcesComponent>(out requireSpecificResourcesComponent))
			{
				var requiredResources = requireSpecificResourcesComponent.GetSpecificResources();
				if (!ResourceUtilities.HasResources(planet.GetSpecificResources(), requiredResources))
				{
					ResourceUtilities.AddResources(missingResources, requiredResources);
				}
			}
			return missingResources;
		}

		public int GetCurrentWorkerSlotCount()
		{
			return _buildingData._currentWorkerSlotCount;
		}

		public int GetMaxWorkerSlotCount()
		{
			return _maxWorkerSlotCount;
		}

		/// <summary>
		/// Houses are not counted as jobs. The delta is taken before the field is overwritten.
		/// Example: going from 2 to 5 slots adds 3 planet jobs. Employment is not recomputed while
		/// a savegame loads.
		/// </summary>
		public void SetCurrentWorkerSlotCount(int currentWorkerSlotCount)
		{
			if (_currentPlanet != null && GetBuildingType() != BuildingType.HOUSE)
			{
				_currentPlanet.ChangeJobCount(currentWorkerSlotCount - _buildingData._currentWorkerSlotCount);
			}

			_buildingData._currentWorkerSlotCount = currentWorkerSlotCount;

			if (_currentPlanet != null && !_currentPlanet.GetIsLoadingSavegame())
			{
				_currentPlanet.GetPopulationManager().UpdatePopulationEmployment();
			}
		}

		public string GetBuildingReference()
		{
			return _buildingReference;
		}

		public BuildingType GetBuildingType()
		{
			return _buildingData._type;
		}

		public List<BuildingCategoryType> GetBuildingCategories()
		{
			return _buildingCategories;
		}

		/// <summary>
		/// Shutdown removes this building's current slots from the planet job count and its
		/// pollution registration, and announces the stop through onBuildingStopped.
		/// </summary>
		public void Shutdown()
		{
			_buildingData._isShutdown = true;
			
			SetBuildingStatus(BuildingMessageType.IS_SHUTDOWN, true);

			onBuildingStopped?.Invoke();

			if (GetBuildingType() != BuildingType.HOUSE)
			{
				_currentPlanet.ChangeJobCount(-GetCurrentWorkerSlotCount());
				if (!_currentPlanet.GetIsLoadingSavegame())//Will be computed after
				{
					_currentPlanet.GetPopulationManager().UpdatePopulationEmployment();
					UpdateBuildingEfficiency();
				}
			}

			if (_pollutionRate > 0)
			{
				_currentPlanet.GetPollutionManager().RemovePollutionRate(this);
			}
		}

		public bool GetIsShutdown()
		{
			return _buildingData._isShutdown;
		}

		/// <summary>
		/// Mirror of Shutdown: it adds the current slots back as jobs and registers the
		/// worker-scaled pollution rate. Employment is recomputed only on request, but efficiency
		/// always is.
		/// </summary>
		public void ResumeActivity(bool doesUpdateEmployment)
		{
			_buildingData._isShutdown = false;
			
			SetBuildingStatus(BuildingMessageType.IS_SHUTDOWN, false);

			onBuildingStarted?.Invoke();
			
			if (GetBuildingType() != BuildingType.HOUSE)
			{
				_currentPlanet.ChangeJobCount(GetCurrentWorkerSlotCount());
			}

			if (_pollutionRate > 0)
			{
				_currentPlanet.GetPollutionManager().AddPollutionRate(this, GetPollutionRate());
			}

			if (doesUpdateEmployment)
			{
				_currentPlanet.GetPopulationManager().UpdatePopulationEmployment();
			}
			UpdateBuildingEfficiency();
		}

		public float GetMaxPollutionRate()
		{
			return _pollutionRate;
		}

		/// <summary>
		/// Scales the base rate by the filled share of the maximum slots. Example: rate 10 with 2
		/// workers out of 4 slots gives 5. With a maximum of 0 the full rate is returned.
		/// </summary>
		public float GetPollutionRate()
		{
			float pollutionToAdd = _pollutionRate;
			if (_maxWorkerSlotCount > 0)
			{
				pollutionToAdd = _pollutionRate * (GetWorkerCount() / (float)_maxWorkerSlotCount);
			}

			return pollutionToAdd;
		}

		/// <summary>
		/// Shuts down first so jobs and pollution are deregistered, then frees any occupied
		/// resource location and refunds half the cost, rounded up, to planet storage.
		/// </summary>
		public void DestroyBuilding()
		{
			if (!GetIsShutdown())
			{
				Shutdown();
			}

			ResourceProducerComponent resourceProducerComponent;
			if (TryGetComponent<ResourceProducerComponent>(out resourceProducerComponent))
			{
				resourceProducerComponent.CancelTransports();
			}

			RequireSpecificResourcesComponent requireSpecificResourcesComponent;
			if (TryGetComponent<RequireSpecificResourcesComponent>(out requireSpecificResourcesComponent))
			{
				if (requireSpecificResourcesComponent.GetDoesRequireResourceLocation())
				{
					requireSpecificResourcesComponent.GetResourceLocation().SetOccupier(null);	
				}
			}

			var remboursedResources = new Dictionary<ResourceType, int>();
			foreach (var keyValuePair in _buildingCost)
			{
				// Example: a cost of 5 refunds 3, a cost of 1 refunds 1, and a cost of 0 adds no
				// entry.
				var remboursedResourceAmount = Mathf.CeilToInt(keyValuePair.Value / 2f);
				if (remboursedResourceAmount > 0)
					remboursedResources.Add(keyValuePair.Key, remboursedResourceAmount);
			}
			ResourceUtilities.AddResources(_currentPlanet.GetStoredResources(), remboursedResources);

			_currentPlanet.DestroyBuilding(this);

			_eventManager.TriggerEvent(new SoundGameEvent(SoundGameEvent.SoundType.BUILDING_DESTROYED));
		}

		/// <summary>
		/// Returns the localised description followed by a newline, or an empty string when the
		/// localised text is blank.
		/// </summary>
		public string GetBuildingDescription()
		{
			StringBuilder sb = new StringBuilder();

			LocalizedString buildingDescriptionLocalisationString = LocalisationManager.GetBuildingDescriptionLocalisationString(GetBuildingReference());
			string buildingDescription = buildingDescriptionLocalisationString.GetLocalizedString();
			if (!string.IsNullOrWhiteSpace(buildingDescription))
			{
				sb.AppendLine(buildingDescription);
			}

			return sb.ToString();
		}

		public BuildingSaveData Save()
		{
			BuildingSaveData data = new BuildingSaveData
			{
				_buildingReference = _buildingReference,
				_buildingPosition = transform.localPosition,
				_buildingRotation = transform.localRotation,
				_buildingOrientationRotation = _rotationNode.localRotation,
				_isShutdown = _buildingData._isShutdown,
				_saveId = _saveId,
				_maxWorkerSlotCount = _maxWorkerSlotCount,
				_currentWorkerSlotCount = _buildingData._currentWorkerSlotCount,
				_currentPollution = _currentPollution
			};
			return data;
		}

		/// <summary>
		/// Writes slot counts directly, so no job or employment updates fire here. If
		/// InitialiseData runs afterward, these saved counts feed its reconciliation step.
		/// </summary>
		public void Load(BuildingSaveData buildingSaveData)
		{
			transform.localPosition = buildingSaveData._buildingPosition;
			transform.localRotation = buildingSaveData._buildingRotation;
			_rotationNode.localRotation = buildingSaveData._buildingOrientationRotation;
			_currentPollution = buildingSaveData._currentPollution;
			_saveId = buildingSaveData._saveId;
			_buildingData._currentWorkerSlotCount = buildingSaveData._currentWorkerSlotCount;
			_maxWorkerSlotCount = buildingSaveData._maxWorkerSlotCount;
		}

		public void SetSaveId(long buildingIndex)
		{
			_saveId = buildingIndex;
		}

		public long GetSaveId()
		{
			return _saveId;
		}

		public BuildingComponent GetBuildingUpgrade()
		{
			return _buildingUpgrade;
		}

		/// <summary>
		/// The new maximum must not be smaller than the old one. Example: max 4 to 6 adds 2 planet
		/// max jobs, then SetCurrentWorkerSlotCount raises the current slots to 6 and adds the job
		/// delta.
		/// </summary>
		public void Upgrade(int newWorkerSlotCount, float newPollutionRate)
		{
			UnityEngine.Assertions.Assert.IsTrue(newWorkerSlotCount >= _maxWorkerSlotCount);

			if (_currentPlanet != null && GetBuildingType() != BuildingType.HOUSE)
			{
				_currentPlanet.ChangeMaxJobCount(newWorkerSlotCount - _maxWorkerSlotCount);
			}

			_maxWorkerSlotCount = newWorkerSlotCount;
			_pollutionRate = newPollutionRate;
			SetCurrentWorkerSlotCount(newWorkerSlotCount);
		}

		public bool GetIsUpgrade()
		{
			return _isUpgrade;
		}

		public void SetIsUpgrade(bool isUpgrade)
		{
			_isUpgrade = isUpgrade;
		}

		public BuildingRendererComponent GetRenderNode()
		{
			return _renderNode;
		}

		/// <summary>
		/// A status missing from the dictionary counts as false, so setting it to false for the
		/// first time triggers no layout refresh. The layout refreshes only on a real change.
		/// </summary>
		public void SetBuildingStatus(BuildingMessageType buildingStatus, bool statusValue)
		{
			if (!_buildingsStatuses.ContainsKey(buildingStatus))
			{
				_buildingsStatuses.Add(buildingStatus, false);
			}

			if (_buildingsStatuses[buildingStatus] != statusValue)
			{
				_buildingsStatuses[buildingStatus] = statusValue;
				if (_buildingInfoLayout != null)
				{
					_buildingInfoLayout.UpdateStatus();
				}
			}
		}

		public bool IsCulled()
		{
			bool doesRender = _occlusionComponent == null || _occlusionComponent.IsVisible();
			return !doesRender;
		}

		public void Select()
		{
			_gameManager.SetSelectedBuilding(this);
		}

		public void SetInfoDockPosition(Transform renderSpecificInfoDock)
		{
			if (renderSpecificInfoDock != null)
			{
				// Fetched again because this can run before Start has cached the layout.
				_buildingInfoLayout = GetComponentInChildren<BuildingInfoLayout>(true);
				_buildingInfoLayout.transform.position = renderSpecificInfoDock.position;
			}
		}

		public int GetWorkerCount()
		{
			return _buildingData._workers.Count;
		}

		public BuildingData GetBuildingData()
		{
			return _buildingData;
		}

		/// <summary>
		/// Listeners run first, so efficiency, pollution share and flags below read the worker
		/// count after the handlers have run. Example flags: 3 slots of max 4 with 3 workers gives
		/// NEEDS_WORKERS false, NOT_ENOUGH_WORKERS false and LIMITED_SLOT_REACHED true.
		/// </summary>
		public void HireWorker(CitizenData worker)
		{
			onHireWorker?.Invoke(worker);
			UpdateBuildingEfficiency();
			TransporterProviderComponent transporterProviderComponent;
			if (TryGetComponent(out transporterProviderComponent))
			{
				_eventManager.TriggerEvent(new TransporterProviderWorkersChangeEvent(_currentPlanet, transporterProviderComponent));
			}
			
			ServiceProviderComponent serviceProviderComponent;
			if (TryGetComponent(out serviceProviderComponent))
			{
				_eventManager.TriggerEvent(new ServiceProviderWorkersChangeEvent(_currentPlanet, serviceProviderComponent));
			}

			if (_pollutionRate > 0)
			{
				_currentPlanet.GetPollutionManager().UpdatePollutionRate(this, GetPollutionRate());
			}
			SetBuildingStatus(BuildingMessageType.NEEDS_WORKERS, _buildingData._workers.Count == 0);
			SetBuildingStatus(BuildingMessageType.NOT_ENOUGH_WORKERS, _buildingData._workers.Count < GetCurrentWorkerSlotCount());
			SetBuildingStatus(BuildingMessageType.LIMITED_SLOT_REACHED, GetCurrentWorkerSlotCount() < GetMaxWorkerSlotCount() && !(_buildingData._workers.Count < GetCurrentWorkerSlotCount()));
		}

		/// <summary>
		/// A building with no worker slots always runs at efficiency 1; otherwise MiscUtilities
		/// computes it from the worker count and the maximum slots.
		/// </summary>
		private void UpdateBuildingEfficiency()
		{
			_buildingEfficiency = 1f;
			if (_maxWorkerSlotCount > 0)
			{
				_buildingEfficiency = MiscUtilities.ComputeBuildingEfficiency(_buildingData._workers.Count, _maxWorkerSlotCount);
			}
		}

		/// <summary>
		/// Same follow-up sequence as HireWorker, run after onFireWorker listeners have changed the
		/// workers.
		/// </summary>
		public void FireWorker(CitizenData worker)
		{
			onFireWorker?.Invoke(worker);
			UpdateBuildingEfficiency();
			TransporterProviderComponent transporterProviderComponent;
			if (TryGetComponent(out transporterProviderComponent))
			{
				_eventManager.TriggerEvent(new TransporterProviderWorkersChangeEvent(_currentPlanet, transporterProviderComponent));
			}
			
			ServiceProviderComponent serviceProviderComponent;
			if (TryGetComponent(out serviceProviderComponent))
			{
				_eventManager.TriggerEvent(new ServiceProviderWorkersChangeEvent(_currentPlanet, serviceProviderComponent));
			}
			
			if (_pollutionRate > 0)
			{
				_currentPlanet.GetPollutionManager().UpdatePollutionRate(this, GetPollutionRate());
			}
			SetBuildingStatus(BuildingMessageType.NEEDS_WORKERS, _buildingData._workers.Count == 0);
			SetBuildingStatus(BuildingMessageType.NOT_ENOUGH_WORKERS, _buildingData._workers.Count < GetCurrentWorkerSlotCount());
			SetBuildingStatus(BuildingMessageType.LIMITED_SLOT_REACHED, GetCurrentWorkerSlotCount() < GetMaxWorkerSlotCount() && !(_buildingData._workers.Count < GetCurrentWorkerSlotCount()));
		}

		/// <summary>
		/// Applies to any rate of 0 or more. Example: planet pollution at its maximum gives 1
		/// squared, times MAX_POLLUTION_EFFICIENCY_DECREASE_VALUE. A negative rate gives 0.
		/// </summary>
		public float GetPollutionMalus()
		{
			float malus = 0;
			
			if (_pollutionRate >= 0)
			{
				malus = _currentPlanet.GetPollutionManager().GetPollutionValue() / GameplayConfig.MAX_POLLUTION_VALUE;
				malus *= malus;
				malus *= GameplayConfig.MAX_POLLUTION_EFFICIENCY_DECREASE_VALUE;
			}

			return malus;
		}

		public Dictionary<BuildingMessageType, bool> GetBuildingStatuses()
		{
			return _buildingsStatuses;
		}
		
		private bool _isBuilt = false;

		/// <summary>
		/// The default of 1 steers the first InitialiseData call into its nonzero-maximum branch.
		/// </summary>
		private int _maxWorkerSlotCount = 1;
		
		//Save
		private long _saveId = -1;

		private BuildingData _buildingData = new BuildingData();

		/// <summary>
		/// Returned by reference from GetBuildingStatuses, so callers see live values.
		/// </summary>
		private readonly Dictionary<BuildingMessageType, bool> _buildingsStatuses = new Dictionary<BuildingMessageType, bool>();

		private Planet _currentPlanet;

		// Managers
		private ResourceManager _resourceManager;
		private EventManager _eventManager;
		private GameManager _gameManager;

		private Dictionary<ResourceType, int> _buildingCost;
		private List<BuildingCategoryType> _buildingCategories;

		private BuildingComponent _buildingUpgrade ;
		
		private bool _isUpgrade = false;

		private BuildingInfoLayout _buildingInfoLayout;
		
		private int _buildingOrderId;

		private Transform _rotationNode;
		
		private bool _isCollidingWithBuilding;
		private int _buildingLayer;
		private OcclusionComponent _occlusionComponent;
		
		//Pollution
		private float _pollutionRate;

		private float _currentPollution;
		private Color _pollutionMaterialColor;
		
		private float _buildingEfficiency;
	}
}
