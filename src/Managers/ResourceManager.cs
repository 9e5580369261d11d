/*
 * Loads three comma-separated definition texts (buildings, population unlocks, population needs)
 * and serves prefabs, atlas sprites and UI colours to the rest of the game. InitialiseDependencies
 * must be called first. It stores the event manager, which the building pass hands to every
 * matching prefab, then parses the three files in that order and reads four colours from Config.
 * The building pass writes each parsed row into the shared prefab assets and their optional
 * components. InitialiseData repeats the same row lookup for one building at run time. Sprite
 * getters build atlas keys from a prefix and a name, fall back to a default sprite with a warning,
 * and several cache their results.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Ixmezo.Buildings;
using Ixmezo.Data;
using Ixmezo.Types;
using Ixmezo.Utilities;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.U2D;
using ResourceUtilities = Ixmezo.Utilities.ResourceUtilities;

namespace Ixmezo.Managers
{
	public class ResourceManager : MonoBehaviour
	{
		/// <summary>
		/// Each definition file is read as comma-separated lines whose first remaining line is a
		/// header and is skipped.
		/// </summary>
		[SerializeField] private TextAsset _buildingDefinitionFile = null;
		[SerializeField] private TextAsset _populationUnlockDefinitionFile = null;
		[SerializeField] private TextAsset _populationNeedsDefinitionFile = null;
		[SerializeField] private SpriteAtlas _planetIconsAtlas = null;
		[SerializeField] private SpriteAtlas _populationIconsAtlas = null;
		[SerializeField] private SpriteAtlas _buildingIconsAtlas = null;
		[SerializeField] private SpriteAtlas _resourceIconsAtlas = null;
		[SerializeField] private ResourceLocationInfoLayout _resourceLocationInfoIconPrefab = null;
		[SerializeField] private Transform _roadSegmentPrefab = null;
		[SerializeField] private TreeComponent _treePrefab = null;
		public Transform _occlusionZoneDebugPrefab = null;
		public Citizens.CitizenComponent _citizenComponentPrefab = null;
		/// <summary>
		/// Registry searched by building reference for every building lookup. ReadBuildingFile
		/// writes the building file data into these prefab assets.
		/// </summary>
		public List<BuildingComponent> _buildingPrefabs = null;
		/// <summary>
		/// Searched by GetVehiclePrefab, which expects exactly one entry per vehicle type.
		/// </summary>
		public List<VehicleComponent> _vehiclePrefabs = null;
        
		private EventManager _eventManager = null;

		private Color _positiveColor;
		private Color _negativeColor;
		private Color _medianColor;
		
		private Color _blueColor;
		
		/// <summary>
		/// Per planet reference, the unlock rows in file order. GetPlanetUnlockConditions hands out
		/// the queue object directly.
		/// </summary>
		private readonly Dictionary<string, Queue<UnlockCondition>> _planetsUnlockConditions = 
			new Dictionary<string, Queue<UnlockCondition>>();

		/// <summary>
		/// Need rows for every planet together; the reader asserts that each row's planet column is
		/// GENERIC.
		/// </summary>
		private readonly List<PopulationNeedData> _populationNeedDatas = 
			new List<PopulationNeedData>();
		
		private readonly Dictionary<ServiceType, Sprite> _needSprites = 
			new Dictionary<ServiceType, Sprite>();

		private readonly Dictionary<ResourceType, Sprite> _resourceSmallSprites =
			new Dictionary<ResourceType, Sprite>();
		
		private readonly Dictionary<ResourceType, Sprite> _resourceSprites =
			new Dictionary<ResourceType, Sprite>();
		
		/// <summary>
		/// Keyed by level. Fallback sprites are cached too, so a missing icon warns only once.
		/// </summary>
		private readonly Dictionary<int,Sprite> _populationIconSprites = 
			new Dictionary<int, Sprite>();
		
		/// <summary>
		/// Keyed by the full atlas key including the mood suffix, separate from the level-only
		/// cache.
		/// </summary>
		private readonly Dictionary<string, Sprite> _populationHappinessIconSprites = 
			new Dictionary<string, Sprite>();

		/// <summary>
		/// Splitting on either character with empty entries removed gives one entry per line for
		/// both CRLF and LF endings and drops blank lines. Index 0 is therefore the first non-blank
		/// line, the header.
		/// </summary>
		private static readonly char[] FILE_LINE_SEPARATOR = new[] {'\r', '\n'};
		
		/// <summary>
		/// _eventManager is assigned before the files are read because ReadBuildingFile passes it
		/// to each prefab. The return values of the colour parses are ignored.
		/// </summary>
		public void InitialiseDependencies(EventManager eventManager)
		{
			_eventManager = eventManager;
			
			ReadBuildingFile();
			ReadPopulationUnlockFile();
			ReadPopulationNeedsFile();

			ColorUtility.TryParseHtmlString(Config.POSITIVE_COLOR, out _positiveColor);
			ColorUtility.TryParseHtmlString(Config.MEDIAN_COLOR, out _medianColor);
			ColorUtility.TryParseHtmlString(Config.NEGATIVE_COLOR, out _negativeColor);
			ColorUtility.TryParseHtmlString(Config.BLUE_COLOR, out _blueColor);
		}

		private void ReadPopulationNeedsFile()
		{
			string[] lines = _populationNeedsDefinitionFile.text.Split(FILE_LINE_SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 1; i < lines.Length; i++)
			{
				string line = lines[i];
				if (string.IsNullOrEmpty(line))
				{
					continue;
				}

				// Columns: 0 planet reference, 1 population level, 2 house max fill, 3 need type,
				// and 4 to 6 consumption values for keys 1, 2 and 3.
				string[] propertyContents = line.Split(',');
				string planetReference = propertyContents[0];
				Assert.AreEqual("GENERIC", planetReference, "Not yet ready to handle different needs on different planets");
				if (string.IsNullOrEmpty(planetReference))
				{
					continue;
				}
				PopulationNeedData populationNeedData = null;
				try
				{
					string needType = propertyContents[3];

					// A need name is tried as a ResourceType first, so a name valid in both enums
					// lands in the resource branch; the assertion reports that case.
					if (Enum.TryParse(needType, out ResourceType resourceType))
					{
						Assert.IsFalse(Enum.TryParse(needType, out ServiceType _), "needType is both a ResourceType and a ServiceType");
						ConsumptionNeedData consumptionNeedData = new()
						{
							_resourceType = resourceType
						};
						
						// Each speed column is optional. A blank or non-integer cell leaves its
						// key out instead of failing the row, so cells "4", blank, "10" yield keys
						// 1 and 3 only.
						if (int.TryParse(propertyContents[4], out int basically))
						{
							consumptionNeedData._consumptionSpeed.Add(1, ResourceUtilities.GetConsumptionSpeed(basically));
						}
						if (int.TryParse(propertyContents[5], out int moderately))
						{
							consumptionNeedData._consumptionSpeed.Add(2, ResourceUtilities.GetConsumptionSpeed(moderately));
						}
						if (int.TryParse(propertyContents[6], out int overwhelmingly))
						{
							consumptionNeedData._consumptionSpeed.Add(3, ResourceUtilities.GetConsumptionSpeed(overwhelmingly));
						}
						populationNeedData = consumptionNeedData;
					}
					else if (Enum.TryParse(needType, out ServiceType serviceType))
					{
						populationNeedData = new ServiceNeedData()
						{
							_serviceType = serviceType
						};
					}
					else
					{
						Debug.LogError($"{needType} is not a {typeof(ResourceType)} not {typeof(ServiceType)}");
					}

					// A row whose type matched neither enum stops here after the error log. A
					// non-integer level or fill throws into the catch, and the row is dropped.
					if (populationNeedData != null)
					{
						populationNeedData._populationLevel = int.Parse(propertyContents[1]);
						populationNeedData._houseMaxFill = int.Parse(propertyContents[2]);

						_populationNeedDatas.Add(populationNeedData);
					}
				}
				catch (Exception e)
				{
					// i counts lines after blank ones were removed, so it can differ from the line
					// number in the file.
					Debug.LogError($"File {_populationNeedsDefinitionFile.name} - Line {i} : {e}");
				}
			}
		}
		
		/// <summary>
		/// The planet reference is not used: every caller receives the same list instance, so a
		/// change made by one caller is seen by all.
		/// </summary>
		public List<PopulationNeedData> GetPlanetPopulationNeedDatas(string planetReference)
		{
			return _populationNeedDatas;
		}

		private void ReadPopulationUnlockFile()
		{
			string[] lines = _populationUnlockDefinitionFile.text.Split(FILE_LINE_SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 1; i < lines.Length; i++)
			{
				string line = lines[i];
				if (string.IsNullOrEmpty(line))
				{
					continue;
				}

				// Columns: 1 planet reference, 2 population level, 3 population count, 4 unlock
				// type name, 5 building reference, 6 need type, 7 help screen localisation key.
				// Column 0 is not read.
				string[] propertyValues = line.Split(',');
				string planetReference = propertyValues[1];
				if (string.IsNullOrEmpty(planetReference))
				{
					continue;
				}

				// The queue is created before the row is parsed, so a planet whose rows all fail
				// still gets an empty entry.
				if (!_planetsUnlockConditions.ContainsKey(planetReference))
				{
					_planetsUnlockConditions.Add(planetReference, new Queue<UnlockCondition>());
				}

				Queue<UnlockCondition> planetUnlockConditions = _planetsUnlockConditions[planetReference];
				try
				{
					// All of these throw into the catch and skip the row: Enum.Parse on an unknown
					// unlock type name, int.Parse on a bad number, or indexing past the end of a
					// short row.
					UnlockCondition unlockCondition = new()
					{
						_planetReference = planetReference,
						_populationLevel = int.Parse(propertyValues[2]),
						_populationCount = int.Parse(propertyValues[3]),
						_unlockedFeature = (UnlockType)Enum.Parse(typeof(UnlockType), propertyValues[4]),
						_buildingReferenceParameter = propertyValues[5],
						_needTypeParameter = propertyValues[6],
						_helpScreenContentLocalisationKey = propertyValues[7]
					};
					if (!string.IsNullOrEmpty(unlockCondition._buildingReferenceParameter))
					{
						// Only needs the serialized prefab list, not the building file data.
						Assert.IsNotNull(GetBuildingPrefab(unlockCondition._buildingReferenceParameter), "Building " + unlockCondition._buildingReferenceParameter + " has no registered prefab!");
					}
					// Enqueue keeps file order, so conditions come out in the order they appear in
					// the file.
					planetUnlockConditions.Enqueue(unlockCondition);
				}
				catch (Exception e)
				{
					Debug.LogError($"File : {_populationUnlockDefinitionFile.name} Line : {i} -> {line} - {e}");
				}
			}
		}

		/// <summary>
		/// Writes each row into every prefab whose reference matches column 1; rows with an empty
		/// reference are skipped.
		/// </summary>
		private void ReadBuildingFile()
		{
			string[] lines = _buildingDefinitionFile.text.Split(FILE_LINE_SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 1; i < lines.Length; i++)
			{
				string line = lines[i];
				string[] buildingParameters = line.Split(',');
				string buildingReference = buildingParameters[1];
				if (!string.IsNullOrEmpty(buildingReference))
				{
					bool found = false;
					// Every matching prefab is initialised, not just the first. Each gets this
					// manager, the event manager and a null third argument.
					foreach (var buildingPrefab in _buildingPrefabs)
					{
						if (buildingPrefab.GetBuildingReference() != buildingReference)
						{
							continue;
						}

						found = true;
						buildingPrefab.InitialiseDependencies(this, _eventManager, null);
						buildingPrefab.InitialiseData(buildingParameters);

						// Optional components read their own columns from the same row. When a
						// component is absent, its key column must be empty: 8 for producers, 11
						// for range, 14 for required resources. A filled column on a building
						// without the component is reported by the assertion.
						if (buildingPrefab.TryGetComponent(out ResourceProducerComponent resourceProducerComponent))
						{
							resourceProducerComponent.InitialiseData(buildingParameters);
						}
						else
						{
							Assert.IsTrue(string.IsNullOrEmpty(buildingParameters[8]), "ComponentMissing for " + buildingPrefab.GetBuildingReference());
						}

						if (buildingPrefab.TryGetComponent(out PollutionCollectorComponent pollutionCollectorComponent))
						{
							pollutionCollectorComponent.InitialiseData(buildingParameters);
						}

						if (buildingPrefab.TryGetComponent(out BuildingRangeComponent buildingRangeComponent))
						{
							buildingRangeComponent.InitialiseData(buildingParameters);
						}
						else
						{
							Assert.IsTrue(string.IsNullOrEmpty(buildingParameters[11]), "ComponentMissing for " + buildingPrefab.GetBuildingReference());
						}

						if (buildingPrefab.TryGetComponent(out RequireSpecificResourcesComponent requireSpecificResourcesComponent))
						{
							requireSpecificResourcesComponent.InitialiseData(buildingParameters);
						}
						else
						{
							Assert.IsTrue(string.IsNullOrEmpty(buildingParameters[14]), "ComponentMissing for " + buildingPrefab.GetBuildingReference());
						}
					}
					
					// Flags every building that is another building's upgrade. The loop sits
					// inside the row loop, so it repeats for each row and sets the same flag each
					// time. InitialiseData checks GetIsUpgrade before computing max levels.
					foreach (var buildingPrefab in _buildingPrefabs)
					{
						BuildingComponent upgradeComponent = buildingPrefab.GetBuildingUpgrade();
						if (upgradeComponent != null)
						{
							upgradeComponent.SetIsUpgrade(true);
						}
					}
					// Reports a row whose reference matched no prefab, giving the filtered line
					// index and the text.
					Assert.IsTrue(found, $"Building {buildingReference} has not been found!\nFile : {_buildingDefinitionFile.name} Line : {i} -> {line}");
				}
			}
		}
		
		/// <summary>
		/// Returns the stored queue itself, so dequeuing consumes conditions for later callers too.
		/// An unknown planet gets a new empty queue that is not stored.
		/// </summary>
		public Queue<UnlockCondition> GetPlanetUnlockConditions(string planetReference)
		{
			if (!_planetsUnlockConditions.TryGetValue(planetReference, out Queue<UnlockCondition> planetUnlockConditions))
			{
				planetUnlockConditions = new Queue<UnlockCondition>();
			}
			return planetUnlockConditions;
		}

		/// <summary>
		/// Applies the building file row to one building, splitting the whole file again on every
		/// call. With doesBuild set, it also runs the producer's component setup and, for a launch
		/// pad, the mission launcher setup. It asserts nothing about missing components.
		/// </summary>
		public void InitialiseData(BuildingComponent buildingToInitialise, bool doesBuild = false)
		{
			string[] lines = _buildingDefinitionFile.text.Split(FILE_LINE_SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 1; i < lines.Length; i++)
			{
				string line = lines[i];
				string[] buildingParameters = line.Split(',');
				string buildingReference = buildingParameters[1];
				if (buildingToInitialise.GetBuildingReference() != buildingReference)
				{
					continue;
				}
				
				buildingToInitialise.InitialiseDependencies(this, _eventManager, null);
				buildingToInitialise.InitialiseData(buildingParameters);
				if (buildingToInitialise.TryGetComponent(out ResourceProducerComponent resourceProducerComponent))
				{
					resourceProducerComponent.InitialiseData(buildingParameters);
					if (doesBuild)
					{
						resourceProducerComponent.InitialiseComponents();
					}
				}
				if (buildingToInitialise.TryGetComponent(out PollutionCollectorComponent pollutionCollectorComponent))
				{
					pollutionCollectorComponent.InitialiseData(buildingParameters);
				}
				if (buildingToInitialise.TryGetComponent(out BuildingRangeComponent buildingRangeComponent))
				{
					buildingRangeComponent.InitialiseData(buildingParameters);
				}
				if (buildingToInitialise.TryGetComponent(out RequireSpecificResourcesComponent requireSpecificResourcesComponent))
				{
					requireSpecificResourcesComponent.InitialiseData(buildingParameters);
				}

				if (doesBuild)
				{
					// A launch pad is expected to carry a MissionLauncherComponent.
					if (buildingToInitialise.GetBuildingType() == BuildingType.LAUNCH_PAD)
					{
						buildingToInitialise.GetComponent<MissionLauncherComponent>().InitialiseBuilding();
					}
				}
				
				// CHANGE BUILDING MAX LEVEL
				BuildingComponent currentBuilding = buildingToInitialise.GetBuildingUpgrade();
				// Only a base building gets a max level: one with an upgrade that is not itself
				// flagged as an upgrade. The count starts at 1 for the building itself and adds
				// one per link. For A upgrading to B and B to C, levelCount goes 1, 2, 3, so the
				// max level is 3.
				if (currentBuilding != null)
				{
					if (!buildingToInitialise.GetIsUpgrade())
					{
						UpgradableComponent upgradableComponent = buildingToInitialise.GetComponent<UpgradableComponent>();
						int levelCount = 1;
						while (currentBuilding != null)
						{
							levelCount++;
							currentBuilding = currentBuilding.GetBuildingUpgrade();
						}
						upgradableComponent.SetMaxLevel(levelCount);
					}
				}
			}
		}

		/// <summary>
		/// Linear scan asserting exactly one prefab per type. If assertions do not stop a
		/// duplicate, the last match is returned.
		/// </summary>
		public VehicleComponent GetVehiclePrefab(ResourceType vehicleType)
		{
			VehicleComponent foundVehicle = null;
			foreach (var vehicleComponent in _vehiclePrefabs)
			{
				if (vehicleComponent.GetVehicleType() == vehicleType)
				{
					Assert.IsNull(foundVehicle);
					foundVehicle = vehicleComponent;
				}
			}
			Assert.IsNotNull(foundVehicle);
			return foundVehicle;
		}

		/// <summary>
		/// Returns the last prefab with the reference, or null when none matches. There is no
		/// assertion here, so callers get null for an unknown reference.
		/// </summary>
		public BuildingComponent GetBuildingPrefab(string buildingReference)
		{
			BuildingComponent buildingFound = null;
			
			foreach (var building in _buildingPrefabs)
			{
				if (buildingReference == building.GetBuildingReference())
				{
					buildingFound = building;
				}	
			}
			return buildingFound;
		}

		public ResourceLocationInfoLayout GetResourceLocationInfoPrefab()
		{
			return _resourceLocationInfoIconPrefab;
		}

		public Transform GetRoadSegmentPrefab()
		{
			return _roadSegmentPrefab;
		}

		public TreeComponent GetTreePrefab()
		{
			return _treePrefab;
		}

		/// <summary>
		/// The key is BUILDING_ plus the reference. Results are not cached, so a missing sprite
		/// warns and falls back to DEFAULT_BUILDING on every call.
		/// </summary>
		public Sprite GetBuildingBigSprite(string buildingReference)
		{
			const string keyPrefix = "BUILDING_";
			string key = keyPrefix + buildingReference;
			Sprite buildingSprite = _buildingIconsAtlas.GetSprite(key);
			if (buildingSprite == null)
			{
				buildingSprite = _buildingIconsAtlas.GetSprite("DEFAULT_BUILDING");
				string message = $"{key} not found in {_buildingIconsAtlas}";
				Debug.LogWarning(message);
			}
			return buildingSprite;
		}

		/// <summary>
		/// Uses the same building atlas with a CATEGORY_ key built from the enum name. It is also
		/// uncached, with its own default sprite.
		/// </summary>
		public Sprite GetBuildingCategoryBigSprite(BuildingCategoryType buildingCategoryType)
		{
			const string keyPrefix = "CATEGORY_";
			string key = $"{keyPrefix}{buildingCategoryType}";
			Sprite categorySprite = _buildingIconsAtlas.GetSprite(key);
			if (categorySprite == null)
			{
				categorySprite = _buildingIconsAtlas.GetSprite("DEFAULT_CATEGORY");
				string message = $"{key} not found in {_buildingIconsAtlas}";
				Debug.LogWarning(message);
			}
			return categorySprite;
		}

		/// <summary>
		/// The key is RESOURCE_, the enum name and _32. The fallback sprite is cached too, so the
		/// warning is logged once per type.
		/// </summary>
		public Sprite GetResourceSmallSprite(ResourceType resourceType)
		{
			if (!_resourceSmallSprites.TryGetValue(resourceType, out Sprite resourceSprite))
			{
				const string keyPrefix = "RESOURCE_";
				string key = $"{keyPrefix}{resourceType}_32";
				resourceSprite = _resourceIconsAtlas.GetSprite(key);
				if (resourceSprite == null)
				{
					resourceSprite = _resourceIconsAtlas.GetSprite("DEFAULT_RESOURCE_32");
					string message = $"{key} not found in {_resourceIconsAtlas}";
					Debug.LogWarning(message);
				}
				_resourceSmallSprites.Add(resourceType, resourceSprite);
			}
			return resourceSprite;
		}
		
		/// <summary>
		/// Same lookup as the small variant, with the _128 suffix, its own default sprite and its
		/// own cache.
		/// </summary>
		public Sprite GetResourceSprite(ResourceType resourceType)
		{
			if (!_resourceSprites.TryGetValue(resourceType, out Sprite resourceSprite))
			{
				const string keyPrefix = "RESOURCE_";
				string key = $"{keyPrefix}{resourceType}_128";
				resourceSprite = _resourceIconsAtlas.GetSprite(key);
				if (resourceSprite == null)
				{
					resourceSprite = _resourceIconsAtlas.GetSprite("DEFAULT_RESOURCE_128");
					string message = $"{key} not found in {_resourceIconsAtlas}";
					Debug.LogWarning(message);
				}
				_resourceSprites.Add(resourceType, resourceSprite);
			}
			return resourceSprite;
		}
		
		public Sprite GetConsumptionNeedSprite(ConsumptionNeedData consumptionNeedData)
		{
			Assert.AreNotEqual(ResourceType.NONE, consumptionNeedData._resourceType, "RESOURCE NEED IS NOT CONFIGURED CORRECTLY");
			return GetResourceSprite(consumptionNeedData._resourceType);
		}

		/// <summary>
		/// The key has no size suffix, and the fallback DEFAULT_RESOURCE is taken from the resource
		/// atlas.
		/// </summary>
		public Sprite GetServiceSmallSprite(ServiceType serviceType)
		{
			if (!_needSprites.TryGetValue(serviceType, out Sprite needSprite))
			{
				const string keyPrefix = "SERVICE_";
				string key = $"{keyPrefix}{serviceType}";
				needSprite = _resourceIconsAtlas.GetSprite(key);
				if (needSprite == null)
				{
					needSprite = _resourceIconsAtlas.GetSprite("DEFAULT_RESOURCE");
					string message = $"{key} not found in {_resourceIconsAtlas}";
					Debug.LogWarning(message);
				}
				_needSprites.Add(serviceType, needSprite);
			}
			return needSprite;
		}
		
		public Sprite GetServiceNeedSmallSprite(ServiceNeedData serviceNeedData)
		{
			Assert.AreNotEqual(ServiceType.NONE, serviceNeedData._serviceType, "SERVICE NEED IS NOT CONFIGURED CORRECTLY");
			return GetServiceSmallSprite(serviceNeedData._serviceType);
		}

		/// <summary>
		/// The level is zero-padded to two digits: level 3 gives POPULATION_ICON_LEVEL_03, and
		/// level 12 gives POPULATION_ICON_LEVEL_12.
		/// </summary>
		public Sprite GetPopulationIcon(int populationLevel)
		{
			if (!_populationIconSprites.TryGetValue(populationLevel, out Sprite populationIconSprite))
			{
				const string keyPrefix = "POPULATION_ICON_LEVEL_";
				string key = $"{keyPrefix}{populationLevel:d2}";
				populationIconSprite = _populationIconsAtlas.GetSprite(key);
				if (populationIconSprite == null)
				{
					// The fallback is the level-1 icon, or null when the level-1 icon itself is
					// missing.
					populationIconSprite = populationLevel != 1 ? GetPopulationIcon(1) : null;
					string message = $"{key} not found in {_populationIconsAtlas}";
					Debug.LogWarning(message);
				}
				_populationIconSprites.Add(populationLevel, populationIconSprite);
			}
			return populationIconSprite;
		}
		
		/// <summary>
		/// Picks a mood suffix from happiness: below 0.25 angry, below 0.5 sad, 0.75 and above
		/// overjoyed, and none in between. At level 2, a value of 0.6 gives
		/// POPULATION_ICON_LEVEL_02 and 0.8 gives POPULATION_ICON_LEVEL_02_OVERJOYED. NaN fails
		/// every comparison and gets no suffix.
		/// </summary>
		public Sprite GetPopulationIcon(int populationLevel, float citizenHappinessValue)
		{
			Sprite populationIconSprite = null;
			const string keyPrefix = "POPULATION_ICON_LEVEL_";
			string key = $"{keyPrefix}{populationLevel:d2}";
			if (citizenHappinessValue < .25f)
			{
				key += "_ANGRY";
			}
			else if (citizenHappinessValue < .5f)
			{
				key += "_SAD";
			}
			else if (citizenHappinessValue >= .75f)
			{
				key += "_OVERJOYED";
			}
			if (!_populationHappinessIconSprites.TryGetValue(key, out populationIconSprite))
			{
				populationIconSprite = _populationIconsAtlas.GetSprite(key);
				if (populationIconSprite == null)
				{
					// The fallback ignores mood and level and uses the level-1 icon from the
					// single-argument overload.
					populationIconSprite = GetPopulationIcon(1);
					string message = $"{key} not found in {_populationIconsAtlas}";
					Debug.LogWarning(message);
				}
				_populationHappinessIconSprites.Add(key, populationIconSprite);
			}
			return populationIconSprite;
		}

		/// <summary>
		/// Unlike the other sprite getters, there is no cache, fallback or warning here; a missing
		/// key returns whatever the atlas returns.
		/// </summary>
		public Sprite GetPlanetIcon(string planetReference)
		{
			const string keyPrefix = "PLANET_ICON_";
			return _planetIconsAtlas.GetSprite(keyPrefix + planetReference);
		}

		/// <summary>
		/// The colour getters return the values parsed in InitialiseDependencies and only hold
		/// those values after that call.
		/// </summary>
		public Color GetPositiveColor()
		{
			return _positiveColor;
		}
		
		public Color GetNegativeColor()
		{
			return _negativeColor;
		}
		
		public Color GetMedianColor()
		{
			return _medianColor;
		}

		public Color GetBlueColor()
		{
			return _blueColor;
		}
	}
}
