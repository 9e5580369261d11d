/*
 * Computes a building's service radius and draws it as a highlight. The base range comes from the
 * data row, is scaled by the sibling BuildingComponent's efficiency, and Update resizes the
 * highlight while ShowRange keeps it visible.
 */
using UnityEngine;
using Ixmezo.Types;

namespace Ixmezo.Buildings
{
	public class BuildingRangeComponent : MonoBehaviour
	{
		[SerializeField] private Transform _rangeHighlight;

		private float _serviceRange;
		private bool _doesAlwaysUseFullRange = false;

		private BuildingComponent _buildingComponent;
		private bool _doesShowFullRange;

		public void InitialiseData(string[] buildingDataColumn)
		{
			_serviceRange = float.Parse(buildingDataColumn[(int) BuildingDataColumnType.SERVICE_RANGE]);

			TransporterProviderComponent transporterProviderComponent;
			if (TryGetComponent<TransporterProviderComponent>(out transporterProviderComponent))
			{
				// Transporter providers always use their full range, whatever their efficiency.
				_doesAlwaysUseFullRange = true;
			}
		}

		private void Awake()
		{
			_buildingComponent = GetComponent<BuildingComponent>();
			
			_rangeHighlight.gameObject.SetActive(false);
		}

		public float GetMaxServiceRange()
		{
			return _serviceRange;
		}

		public float GetServiceRange(bool doesShowFullRange = false)
		{
			float nonProportionalEfficiency = _buildingComponent.GetBuildingEfficiency();
			// Efficiency is ignored for a city center, an unbuilt building (so placement previews
			// show full range), a transporter provider, or when full range is requested. Example:
			// range 10 with efficiency 0.5 gives 5.
			if ((
					!(_buildingComponent.GetBuildingType() != BuildingType.CITY_CENTER && 
					  _buildingComponent.GetIsBuilt()
					   ) 
				 || _doesAlwaysUseFullRange) 
				|| doesShowFullRange)
			{
				nonProportionalEfficiency = 1;
			}
			return _serviceRange * nonProportionalEfficiency;
		}

		private void Update()
		{
			if (_rangeHighlight.gameObject.activeSelf)
			{
				// The radius is doubled into a diameter scale. Example: radius 5 gives scale 10 on
				// every axis.
				_rangeHighlight.localScale = Vector3.one * (GetServiceRange(_doesShowFullRange) * 2);
			}
		}

		public void ShowRange(bool doesShowFullRange = false)
		{
			_doesShowFullRange = doesShowFullRange;
			_rangeHighlight.gameObject.SetActive(true);
		}

		public void HideRange()
		{
			_doesShowFullRange = false;
			_rangeHighlight.gameObject.SetActive(false);
		}
	}
}
