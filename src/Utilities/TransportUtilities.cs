using System.Collections.Generic;
using Ixmezo.Buildings;
using Ixmezo.Citizens;
using Ixmezo.Types;

namespace Ixmezo.Utilities
{
	public static class TransportUtilities
	{
		/// <summary>
		/// Requests one job per missing type, counting pending jobs as one incoming unit each.
		/// Requests are only made while the transporter is ready.
		/// </summary>
		public static void HandleInputTransport(LocalTransporterComponent localTransporterComponent, LocalJobRequestComponent localJobRequestComponent, InputStorageComponent inputStorage, Dictionary<ResourceType, int> inputSets)
		{
			if (localTransporterComponent.IsReady())
			{
				Dictionary<ResourceType, int> resourcesInStorage = new Dictionary<ResourceType, int>();
				ResourceUtilities.AddResources(resourcesInStorage, inputStorage.GetStoredResources());

				foreach (TransportJob transportJob in localJobRequestComponent.GetJobRequests())
				{
					if (!resourcesInStorage.ContainsKey(transportJob._resourceType))
					{
						resourcesInStorage.Add(transportJob._resourceType, 0);
					}
					resourcesInStorage[transportJob._resourceType] += 1; // A resource will be added in storage once the transport job is finished
				}

				// The quantity in missingResources is ignored. Each missing type gets a single job
				// per call.
				Dictionary<ResourceType, int> missingResources = ResourceUtilities.GetMissingResources(resourcesInStorage, inputSets);

				foreach (KeyValuePair<ResourceType, int> missingResource in missingResources)
				{
					var transportJob = new TransportJob()
					{
						_originStorageBuilding = null,
						_destinationStorageBuilding = inputStorage,
						_resourceType = missingResource.Key
					};
					localJobRequestComponent.AddJobRequest(transportJob);
				}
			}
		}

		/// <summary>
		/// Marks jobs done instead of removing them, so the list can be changed safely later by
		/// CleanTransportJobs.
		/// </summary>
		public static void CancelTransportJobs(List<TransportJob> transportJobs, Planet planet)
		{
			foreach (TransportJob transportJob in transportJobs)
			{
				if (transportJob._transporterComponent == null)
				{
					// No transporter component: Transport job canceled
					transportJob._isDone = true;
					continue;
				}
				else if (!transportJob._transporterComponent.IsLoaded())
				{
					// If destination building destroyed, the transport job is canceled and we need to cancel it on the transporter side
					transportJob._isDone = true;
					transportJob._transporterComponent.CancelTransport();
					continue;
				}
				else if (!transportJob._destinationStorageBuilding.GetIsPlanetStorage())
				{
					// Destination building not destroyed, but no longer exists (ie., convert to storage job)
					StorageProxyComponent otherDestination = MiscUtilities.GetNearestBuilding(transportJob._transporterComponent.transform, planet.GetStorageBuildings());
					if (otherDestination != null)
					{
						transportJob._destinationStorageBuilding = otherDestination;
						transportJob._transporterComponent.UpdateDestination();
					}
				}
			}
		}

		public static void CleanTransportJobs(List<TransportJob> transportJobs)
		{
			// Clean jobs that had no transporter, and are now considered as done
			for (int transportJobIndex = transportJobs.Count - 1; transportJobIndex >= 0; transportJobIndex--)
			{
				TransportJob transportJob = transportJobs[transportJobIndex];
				if (transportJob._isDone)
				{
					transportJobs.RemoveAt(transportJobIndex);
				}
			}
		}

		/// <summary>
		/// _originStorageBuilding must be set, and a null origin throws. The job is executable when
		/// the origin holds at least one unit.
		/// </summary>
		public static bool IsExecutable(TransportJob transportJob)
		{
			bool isExecutable = false;

			Dictionary<ResourceType, int> resource = new Dictionary<ResourceType, int>() { { transportJob._resourceType, 1 } };

			isExecutable = ResourceUtilities.HasResources(transportJob._originStorageBuilding.GetStoredResources(), resource);

			return isExecutable;
		}
	}
}
