/*
 * Static helpers for resource dictionaries keyed by ResourceType. They run one production step
 * with top-ups from input storage, and check, add, remove and transfer stock. They also parse
 * bracketed resource strings, shape sampled history into chart points and write spreadsheet rows.
 * Storages are plain dictionaries, either passed directly or read from a storage component's
 * stored resources. The add, remove, transfer, clear and produce helpers change them in place.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Ixmezo.Types;
using UnityEngine;
using UnityEngine.Assertions;

namespace Ixmezo.Utilities
{
	public static class ResourceUtilities
	{
		/// <summary>
		/// Each input needs value × productionRate × productionTime units in consumingResources,
		/// and a shortfall is topped up from inputStorage in whole units, rounded up. Example: need
		/// 2, rate 0.5 and time 3 give 3 units. With 1.2 buffered, 2 units move from storage,
		/// leaving 3.2. After conversion 0.2 remains, and an output of 1 yields 1.5. Every input
		/// key must exist in both consumingResources and inputStorage, or the indexer throws.
		/// </summary>
		public static Dictionary<ResourceType, float> Produce(Dictionary<ResourceType, int> inputs, Dictionary<ResourceType, int> outputs, Dictionary<ResourceType, int> inputStorage, float productionRate, float productionTime, Dictionary<ResourceType, float> consumingResources)
		{
			Dictionary<ResourceType, float> produceOutputs = new Dictionary<ResourceType, float>();

			// Check if there is enough resources to make a single production
			bool enoughResources = true;
			foreach (KeyValuePair<ResourceType, int> input in inputs)
			{
				float totalQuantity = input.Value * productionRate * productionTime;
				if (consumingResources[input.Key] < totalQuantity)
				{
					int missingResources = Mathf.CeilToInt(totalQuantity - consumingResources[input.Key]);
					if (inputStorage[input.Key] >= missingResources)
					{
						inputStorage[input.Key] -= missingResources;
						consumingResources[input.Key] += missingResources;
					}
					else
					{
						// Top-ups already made for earlier inputs stay in consumingResources even
						// when a later input is short. In that case nothing is consumed and the
						// returned dictionary is empty.
						enoughResources = false;
					}
				}
			}

			// Otherwise, do the resource conversion normally
			if (enoughResources)
			{
				// Consumption happens in a second pass, so no input is spent unless every input
				// was covered.
				foreach (KeyValuePair<ResourceType, int> input in inputs)
				{
					consumingResources[input.Key] -= input.Value * productionRate * productionTime;
				}
				foreach (KeyValuePair<ResourceType, int> output in outputs)
				{
					produceOutputs.Add(output.Key, output.Value * productionRate * productionTime);
				}
			}

			return produceOutputs;
		}

		/// <summary>
		/// Samples are (hour, value) pairs that the backward walk expects in ascending hour order,
		/// and the result runs from minHour to currentHour in ascending order. Example: a current
		/// time of 10.7 and a range of 3 give hours 10 and 7. Samples (6,a) and (9,c) then yield
		/// (7,a), (8,a), (9,c), (10,c).
		/// </summary>
		public static List<Tuple<int, int>> GetResourcesHistoryInRange(List<Tuple<int, int>> sampledValues, float timeRange, float currentTime)
		{
			List<Tuple<int, int>> itemsInRange = new List<Tuple<int, int>>();

			int currentHour = Mathf.FloorToInt(currentTime);
			int minHour = Mathf.RoundToInt(currentHour - timeRange);
			int earliestAddedHour = currentHour;

			// Handle when there's 0 or 1 sampled values
			if (sampledValues.Count == 0)
			{
				// With no samples the chart is a flat line at 0 across the whole range.
				itemsInRange.Add(new Tuple<int, int>(minHour, 0));
				itemsInRange.Add(new Tuple<int, int>(currentHour, 0));
			}
			else if (sampledValues.Count == 1)
			{
				// The single sample's own hour is ignored, and its value spans the whole range.
				int value = sampledValues[0].Item2;
				itemsInRange.Add(new Tuple<int, int>(minHour, value));
				itemsInRange.Add(new Tuple<int, int>(currentHour, value));
			}
			if (sampledValues.Count > 1)
			{
				// Handle the data for the closest hours to present time without being sampled yet
				itemsInRange.Add(new Tuple<int, int>(currentHour, sampledValues[sampledValues.Count - 1].Item2));

				// Handle sampled data
				for (int i = sampledValues.Count - 1; i >= 0; i--)
				{
					Tuple<int, int> sampledValue = sampledValues[i];
					// A sample at the same hour as the earliest point already added is skipped.
					// This also covers a newest sample taken at currentHour, which the first added
					// point already represents.
					if (sampledValue.Item1 >= minHour)
					{
						if (sampledValue.Item1 != earliestAddedHour)
						{
							// Add more samples to make the graph look more continuous
							if (earliestAddedHour - 1 > sampledValue.Item1)
							{
								// The filler point holds the older value until one hour before the
								// newer point, which draws a step instead of a slope. For example,
								// points at 5 and 8 add a point at hour 7.
								itemsInRange.Insert(0, new Tuple<int, int>(earliestAddedHour - 1, sampledValue.Item2));
							}

							// Put the data sample at the end of the chart
							itemsInRange.Insert(0, sampledValue);
							earliestAddedHour = sampledValue.Item1;
						}
					}
					else
					{
						// The first sample older than minHour supplies the value at minHour, so
						// the line starts at the range edge. Nothing is added when a point already
						// sits exactly at minHour.
						if (earliestAddedHour != minHour)
						{
							// Add more samples to make the graph look more coherent
							if (earliestAddedHour - 1 > sampledValue.Item1)
							{
								itemsInRange.Insert(0, new Tuple<int, int>(earliestAddedHour - 1, sampledValue.Item2));
							}

							// Put the final sample of the history just outside the time range
							itemsInRange.Insert(0, new Tuple<int, int>(minHour, sampledValue.Item2));
						}

						// Break the loop since we're outside the time range
						break;
					}
				}
			}

			return itemsInRange;
		}

		/// <summary>
		/// Expects entries like [Name:quantity] using ResourceType member names. Repeated types are
		/// summed, so two entries of one type with 2 and 3 give 5. An unknown name makes Enum.Parse
		/// throw, a non-integer quantity makes int.Parse throw, and an entry without a colon throws
		/// on resourceData[1]. An empty string gives an empty dictionary.
		/// </summary>
		public static Dictionary<ResourceType, int> GetResources(string stringData)
		{
			Dictionary<ResourceType, int> neededResources = new Dictionary<ResourceType, int>();
			string[] resourceLines = stringData.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (string resourceLine in resourceLines)
			{
				string[] resourceData = resourceLine.Split(':');
				ResourceType resourceType = (ResourceType)Enum.Parse(typeof(ResourceType), resourceData[0]);
				int quantity = int.Parse(resourceData[1]);
				if (!neededResources.ContainsKey(resourceType))
				{
					neededResources.Add(resourceType, 0);
				}
				neededResources[resourceType] += quantity;
			}
			return neededResources;
		}

		/// <summary>
		/// Types absent from storage are reported with their full need, even a need of 0. Stored
		/// amounts below the need are reported as the difference, so need 5 with 3 stored gives 2.
		/// Covered types are left out.
		/// </summary>
		public static Dictionary<ResourceType, int> GetMissingResources(Dictionary<ResourceType, int> storage, Dictionary<ResourceType, int> neededResources)
		{
			Dictionary<ResourceType, int> missingResources = new Dictionary<ResourceType, int>();
			foreach (KeyValuePair<ResourceType, int> neededResource in neededResources)
			{

				if (!storage.ContainsKey(neededResource.Key))
				{
					missingResources.Add(neededResource.Key, neededResource.Value);
				}
				else if (storage[neededResource.Key] < neededResource.Value)
				{
					missingResources.Add(neededResource.Key, neededResource.Value - storage[neededResource.Key]);
				}
			}
			return missingResources;
		}

		/// <summary>
		/// Needs of zero or less are ignored, and an empty needs dictionary returns true. The loop
		/// has no early exit, so every entry is checked.
		/// </summary>
		public static bool HasResources(Dictionary<ResourceType, int> storage, Dictionary<ResourceType, int> neededResources)
		{
			bool hasResources = true;
			foreach (KeyValuePair<ResourceType, int> neededResource in neededResources)
			{
				if (neededResource.Value > 0 && (!storage.TryGetValue(neededResource.Key, out int storedValue) || storedValue < neededResource.Value))
				{
					hasResources = false;
				}
			}
			return hasResources;
		}

		public static void RemoveResources(Dictionary<ResourceType, int> storage, Dictionary<ResourceType, int> resourcesToRemove)
		{
			Assert.IsTrue(HasResources(storage, resourcesToRemove)); // This check should have been made earlier
			foreach (KeyValuePair<ResourceType, int> resourceToRemove in resourcesToRemove)
			{
				// Only positive amounts are removed. Their keys must already exist in storage or
				// the indexer throws, which the assertion above covers together with sufficient
				// stock.
				if (resourceToRemove.Value > 0)
				{
					storage[resourceToRemove.Key] -= resourceToRemove.Value;
				}
			}
		}

		/// <summary>
		/// Missing keys are created at 0 before adding, so this works on an empty storage. Negative
		/// amounts are added as given and lower the stock.
		/// </summary>
		public static void AddResources(Dictionary<ResourceType, int> storage, Dictionary<ResourceType, int> resourcesToAdd)
		{
			foreach (KeyValuePair<ResourceType, int> resourceToAdd in resourcesToAdd)
			{
				if (!storage.ContainsKey(resourceToAdd.Key))
				{
					storage.Add(resourceToAdd.Key, 0);
				}
				storage[resourceToAdd.Key] += resourceToAdd.Value;
			}
		}

		/// <summary>
		/// Writes one separator per ResourceType value, followed by its amount when present, so
		/// absent types leave an empty cell. The cells line up with
		/// GetSpreadsheetResourcesColumnText, which walks the same enum order.
		/// </summary>
		public static string GetSpreadsheetResourcesText(Dictionary<ResourceType, int> resources)
		{
			StringBuilder resourcesLine = new StringBuilder();

			foreach (ResourceType resourceType in Enum.GetValues(typeof(ResourceType)))
			{
				resourcesLine.Append(";");
				if (resources.ContainsKey(resourceType))
				{
					resourcesLine.Append(resources[resourceType]);
				}
			}

			return resourcesLine.ToString();
		}

		public static string GetSpreadsheetResourcesColumnText()
		{
			StringBuilder resourcesColumn = new StringBuilder();

			foreach (ResourceType resourceType in Enum.GetValues(typeof(ResourceType)))
			{
				resourcesColumn.Append($";{resourceType}");
			}

			return resourcesColumn.ToString();
		}

		public static List<ResourceType> GetTransportableResources()
		{
			List<ResourceType> availableResources = new List<ResourceType>();
			foreach (ResourceType resourceType in Enum.GetValues(typeof(ResourceType)))
			{
				if (!GameplayConfig.NON_TRANSPORTABLE_RESOURCES.Contains(resourceType))
				{
					availableResources.Add(resourceType);
				}
			}
			return availableResources;
		}

		public static void TransferResources(StorageProxyComponent originStorage, StorageProxyComponent destinationStorage, Dictionary<ResourceType, int> resourcesToTransfer)
		{
			TransferResources(originStorage.GetStoredResources(), destinationStorage.GetStoredResources(), resourcesToTransfer);
		}

		/// <summary>
		/// Removal runs first, so the assertion in RemoveResources checks the origin before the
		/// destination changes. Passing the same dictionary as origin and destination leaves it
		/// unchanged.
		/// </summary>
		public static void TransferResources(Dictionary<ResourceType, int> originStorage, Dictionary<ResourceType, int> destinationStorage, Dictionary<ResourceType, int> resourcesToTransfer)
		{
			// Transfer resources
			RemoveResources(originStorage, resourcesToTransfer);
			AddResources(destinationStorage, resourcesToTransfer);
		}

		/// <summary>
		/// A type with no entry counts as having room. Otherwise room means stored below the
		/// maximum, so a store at exactly the maximum is full.
		/// </summary>
		public static bool HasAvailableStorage(Dictionary<ResourceType, int> storedResources, ResourceType resourceType, int planetStorageMaxValue)
		{
			bool hasAvailableStorage = true;
			if (storedResources.TryGetValue(resourceType, out int storedResourceValue))
			{
				hasAvailableStorage = (storedResourceValue < planetStorageMaxValue);
			}

			return hasAvailableStorage;
		}

		/// <summary>
		/// Only positive amounts make a storage non-empty. Zero or negative entries, and an empty
		/// dictionary, count as empty.
		/// </summary>
		public static bool IsStorageEmpty(Dictionary<ResourceType, int> storage)
		{
			bool isEmpty = true;
			foreach (KeyValuePair<ResourceType, int> storedResource in storage)
			{
				if (storedResource.Value > 0)
				{
					isEmpty = false;
					break;
				}
			}
			return isEmpty;
		}

		public static bool IsStorageEmpty(StorageProxyComponent storage)
		{
			return IsStorageEmpty(storage.GetStoredResources());
		}

		/// <summary>
		/// Sums every stored amount across types, including any zero or negative entries.
		/// </summary>
		public static int GetStorageCount(StorageProxyComponent storageComponent)
		{
			int storageCount = 0;
			var storedResources = storageComponent.GetStoredResources();
			foreach (var storedResource in storedResources)
			{
				storageCount += storedResource.Value;
			}
			return storageCount;
		}

		/// <summary>
		/// Keys are collected first because removing from a Dictionary while enumerating it throws
		/// InvalidOperationException. Amounts of zero and below are removed.
		/// </summary>
		public static void ClearEmptyEntries(Dictionary<ResourceType, int> resources)
		{
			List<ResourceType> entriesToRemove = new List<ResourceType>();
			foreach (KeyValuePair<ResourceType, int> currentResource in resources)
			{
				if (currentResource.Value <= 0)
				{
					entriesToRemove.Add(currentResource.Key);
				}
			}
			foreach (ResourceType resourceType in entriesToRemove)
			{
				resources.Remove(resourceType);
			}
		}

		/// <summary>
		/// Keeps only planet storages holding at least one unit of the type, in the order the
		/// planet returns them. An empty list means none hold it.
		/// </summary>
		public static List<OutputStorageComponent> GetResourceStorageBuilding(Planet currentPlanet, ResourceType resourceType)
		{
			List<OutputStorageComponent> availableOutputStorage = new List<OutputStorageComponent>();

			List<OutputStorageComponent> outputStorageBuildings = currentPlanet.GetStorageBuildings();

			for (int storageIndex = 0; storageIndex < outputStorageBuildings.Count; storageIndex++)
			{
				OutputStorageComponent currentStorage = outputStorageBuildings[storageIndex];
				if (currentStorage.GetStoredResources().TryGetValue(resourceType, out int storedResources) && storedResources > 0)
				{
					availableOutputStorage.Add(currentStorage);
				}
			}

			return availableOutputStorage;
		}

		/// <summary>
		/// Example: a support of 2 means one unit lasts 48 game hours, so the result is 1 / (48 ×
		/// GAME_HOUR_DURATION). A support of 0 gives float infinity.
		/// </summary>
		public static float GetConsumptionSpeed(float oneUnitPopulationSupport)
		{
			// Consuming one unit of the resource per day
			return 1f / (oneUnitPopulationSupport * 24 * Config.GAME_HOUR_DURATION);
		}
	}
}
