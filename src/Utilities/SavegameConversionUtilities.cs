/*
 * Upgrades loaded save data between formats by copying fields from an older save object into a
 * newer SaveData. The target's planets, spaceships, buildings and stop-overs must already be laid
 * out in matching order. Each public step asserts the source version, walks planets by index and
 * checks alignment with assertions. It then converts nested parts through private helpers, and
 * only afterwards stamps the new version number. Resource lists from the oldest format become
 * per-type count dictionaries.
 */
using System.Collections.Generic;
using UnityEngine.Assertions;
using Ixmezo.Data;
using Ixmezo.Types;

namespace Ixmezo.Utilities
{
	public static class SavegameConversionUtilities
	{
		/// <summary>
		/// Planets are paired by list position and checked by planet reference, so the target needs
		/// at least as many planets as the source, in the same order. Only planet data changes in
		/// this step.
		/// </summary>
		public static void ConvertFromVersion003ToVersion004(SaveDataVersion003 saveDataVersion003, SaveData saveDataVersion004)
		{
			Assert.AreEqual(3, saveDataVersion003._saveVersion);
			for (int planetIndex = 0; planetIndex < saveDataVersion003._solarSystemSaveData._planetSaveDatas.Count; planetIndex++)
			{
				Assert.AreEqual(saveDataVersion003._solarSystemSaveData._planetSaveDatas[planetIndex]._planetReference, saveDataVersion004._solarSystemSaveData._planetSaveDatas[planetIndex]._planetReference);
				ConvertPlanetDataFromVersion003ToVersion004(saveDataVersion003._solarSystemSaveData._planetSaveDatas[planetIndex], saveDataVersion004._solarSystemSaveData._planetSaveDatas[planetIndex]);
			}
			// The version is written after all planets are converted, so a conversion that throws
			// leaves the target without the new number.
			saveDataVersion004._saveVersion = 4;
		}

		private static void ConvertPlanetDataFromVersion003ToVersion004(SaveDataVersion003.PlanetSaveData planetSaveDataVersion003, SaveData.PlanetSaveData planetSaveDataVersion004)
		{
			// A new population record replaces whatever the target planet held. The consumption,
			// level, progression and need data are assigned from the old planet, so the need list
			// is the same list object as in the old save.
			planetSaveDataVersion004._populationSaveData = new SaveData.PopulationSaveData()
			{
				_population = new List<CitizenData>(),
				_currentConsumption = planetSaveDataVersion003._currentConsumption,
				_availablePopulationLevel = planetSaveDataVersion003._availablePopulationLevel,
				_planetProgressionState = planetSaveDataVersion003._planetProgressionState,
				_populationNeedDatas = planetSaveDataVersion003._populationNeedDatas
			};
			// Each old citizen keeps only its arrival date and its house and job save ids. The
			// other CitizenData fields are not serialized and stay at their defaults here.
			foreach (SaveDataVersion003.CitizenSaveData citizenSaveData in planetSaveDataVersion003._citizenSaveDatas)
			{
				planetSaveDataVersion004._populationSaveData._population.Add(new CitizenData()
				{
					_arrivalDate = citizenSaveData._arrivalDate,
					_houseBuildingSaveId = citizenSaveData._houseBuildingSaveId,
					_jobBuildingSaveId = citizenSaveData._jobBuildingSaveId
				});
			}
		}

		/// <summary>
		/// Besides planets, spaceships are paired by index, and the assertion requires both saves
		/// to hold the same number of them.
		/// </summary>
		public static void ConvertFromVersion001ToVersion002(SaveDataVersion001 saveDataVersion001, SaveData saveDataVersion002)
		{
			Assert.AreEqual(1, saveDataVersion001._saveVersion);
			for (int planetIndex = 0; planetIndex < saveDataVersion001._solarSystemSaveData._planetSaveDatas.Count; planetIndex++)
			{
				Assert.AreEqual(saveDataVersion001._solarSystemSaveData._planetSaveDatas[planetIndex]._planetReference, saveDataVersion002._solarSystemSaveData._planetSaveDatas[planetIndex]._planetReference);
				ConvertPlanetDataFromVersion001ToVersion002(saveDataVersion001._solarSystemSaveData._planetSaveDatas[planetIndex], saveDataVersion002._solarSystemSaveData._planetSaveDatas[planetIndex]);
			}

			Assert.AreEqual(saveDataVersion001._spaceshipSaveDatas.Count, saveDataVersion002._spaceshipSaveDatas.Count);
			for (int spaceshipIndex = 0; spaceshipIndex < saveDataVersion001._spaceshipSaveDatas.Count; spaceshipIndex++)
			{
				ConvertSpaceRouteDataFromVersion001ToVersion002(saveDataVersion001._spaceshipSaveDatas[spaceshipIndex]._spaceRouteSaveData, saveDataVersion002._spaceshipSaveDatas[spaceshipIndex]._spaceRouteSaveData);
			}

			saveDataVersion002._saveVersion = 2;
		}

		private static void ConvertPlanetDataFromVersion001ToVersion002(SaveDataVersion001.PlanetSaveData planetSaveDataVersion001, SaveData.PlanetSaveData planetSaveDataVersion002)
		{
			planetSaveDataVersion002._storedResources = GetResourcesAsDictionary(planetSaveDataVersion001._storedResources);

			Assert.AreEqual(planetSaveDataVersion001._orbitingSpaceships.Count, planetSaveDataVersion002._orbitingSpaceships.Count);
			// The loop bound comes from the target list, which the assertion above ties to the
			// source count.
			for (int spaceshipIndex = 0; spaceshipIndex < planetSaveDataVersion002._orbitingSpaceships.Count; spaceshipIndex++)
			{
				ConvertSpaceRouteDataFromVersion001ToVersion002(planetSaveDataVersion001._orbitingSpaceships[spaceshipIndex]._spaceRouteSaveData, planetSaveDataVersion002._orbitingSpaceships[spaceshipIndex]._spaceRouteSaveData);
			}

			Assert.AreEqual(planetSaveDataVersion001._buildingSaveDatas.Count, planetSaveDataVersion002._buildingSaveDatas.Count);
			for (int buildingIndex = 0; buildingIndex < planetSaveDataVersion001._buildingSaveDatas.Count; buildingIndex++)
			{
				ConvertBuildingDataFromVersion001ToVersion002(planetSaveDataVersion001._buildingSaveDatas[buildingIndex], planetSaveDataVersion002._buildingSaveDatas[buildingIndex]);
			}
		}

		private static void ConvertBuildingDataFromVersion001ToVersion002(SaveDataVersion001.BuildingSaveData buildingSaveDataVersion001, SaveData.BuildingSaveData buildingSaveDataVersion002)
		{
			// Mission launcher data needs no conversion; the check only ensures the target has a
			// matching record.
			if (buildingSaveDataVersion001._missionLauncherSaveData != null)
			{
				Assert.IsNotNull(buildingSaveDataVersion002._missionLauncherSaveData);
			}
			if (buildingSaveDataVersion001._resourceProducerSaveData != null)
			{
				Assert.IsNotNull(buildingSaveDataVersion002._resourceProducerSaveData);

				// Producer input and output storage change from one list entry per unit to a count
				// per type.
				buildingSaveDataVersion002._resourceProducerSaveData._inputStorage = GetResourcesAsDictionary(buildingSaveDataVersion001._resourceProducerSaveData._inputStorage);
				buildingSaveDataVersion002._resourceProducerSaveData._outputStorage = GetResourcesAsDictionary(buildingSaveDataVersion001._resourceProducerSaveData._outputStorage);
			}
		}

		private static void ConvertSpaceRouteDataFromVersion001ToVersion002(SaveDataVersion001.SpaceRouteSaveData saveDataVersion001, SaveData.SpaceRouteSaveData saveDataVersion002)
		{
			saveDataVersion002._transportedResources = GetResourcesAsDictionary(saveDataVersion001._transportedResources);

			// Stop-overs are paired by index, and each one's loaded and unloaded resources are
			// converted the same way as the transported ones.
			Assert.AreEqual(saveDataVersion001._stopOvers.Count, saveDataVersion002._stopOvers.Count);
			for (int stopOverIndex = 0; stopOverIndex < saveDataVersion001._stopOvers.Count; stopOverIndex++)
			{
				saveDataVersion002._stopOvers[stopOverIndex]._loadedResources = GetResourcesAsDictionary(saveDataVersion001._stopOvers[stopOverIndex]._loadedResources);
				saveDataVersion002._stopOvers[stopOverIndex]._unloadedResources = GetResourcesAsDictionary(saveDataVersion001._stopOvers[stopOverIndex]._unloadedResources);
			}
		}

		/// <summary>
		/// Counts each occurrence, so a list holding one type twice and another once gives counts 2
		/// and 1. An empty list gives an empty dictionary.
		/// </summary>
		private static Dictionary<ResourceType, int> GetResourcesAsDictionary(List<ResourceType> resources)
		{
			Dictionary<ResourceType, int> resourceContent = new Dictionary<ResourceType, int>();
			foreach (ResourceType resourceType in resources)
			{
				if (!resourceContent.ContainsKey(resourceType))
				{
					resourceContent.Add(resourceType, 0);
				}

				resourceContent[resourceType]++;
			}

			return resourceContent;
		}
	}
}
