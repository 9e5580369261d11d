/*
 * Owns a building's visual overlays: placement tint, selection highlight, collider mesh visibility
 * and a pollution layer. Awake caches the renderers and hides the pollution layer.
 * BuildingComponent then drives SetBuildOverlay during placement checks and SetPollution from its
 * balanced update with a value in the 0–1 range.
 */
using UnityEngine;

namespace Ixmezo.Buildings
{
	public class BuildingOverlayLayout : MonoBehaviour
	{
		[SerializeField] private Collider _buildingCollider;
		[SerializeField] private Transform _buildingPollution;
		[SerializeField] private HighlightComponent _highlightComponent;

		[SerializeField] private MeshRenderer _buildOverlayRenderer;
		[SerializeField] private Material _buildForbiddenMaterial;
		[SerializeField] private Material _buildAllowedMaterial;

		private MeshRenderer _buildingColliderMesh;
		private MeshRenderer _pollutionRenderer;
		private Color _pollutionMaterialColor;
		
		void Awake()
		{
			_buildingColliderMesh = _buildingCollider.GetComponent<MeshRenderer>();
			_pollutionRenderer = _buildingPollution.GetComponentInChildren<MeshRenderer>();
			
			// The color is cached so SetPollution only changes alpha and keeps the original RGB.
			_pollutionMaterialColor = _pollutionRenderer.material.color;
			
			_buildingPollution.gameObject.SetActive(false);
		}


		/// <summary>
		/// Swaps the whole material instead of changing a color.
		/// </summary>
		public void SetBuildOverlay(bool canBeBuild)
		{
			if (canBeBuild)
			{
				_buildOverlayRenderer.material = _buildAllowedMaterial;
			}
			else
			{
				_buildOverlayRenderer.material = _buildForbiddenMaterial;
			}
		}
        
		public void Select()
		{
			_highlightComponent.Select();
		}

		public void Deselect()
		{
			_highlightComponent.Deselect();
		}

		public void SetParentToHighlight(Transform parentToHighlight)
		{
			_highlightComponent.SetParentToHighlight(parentToHighlight);
		}

		public void EnableHighlight()
		{
			_highlightComponent.Enable();
		}
		
		public void DisableHighlight()
		{
			_highlightComponent.Disable();
		}

		public Collider GetCollider()
		{
			return _buildingCollider;
		}

		public void ShowCollider()
		{
			_buildingColliderMesh.enabled = true;
		}

		public void HideCollider()
		{
			_buildingColliderMesh.enabled = false;
		}

		public void SetPollution(float pollutionPercentage)
		{
			// Below VISUAL_MIN_POLLUTION_THRESHOLD the layer is hidden. Above it, alpha is the
			// factor times the input. Example: 0.25 gives VISUAL_POLLUTION_FACTOR * 0.25.
			_buildingPollution.gameObject.SetActive(pollutionPercentage >= Config.VISUAL_MIN_POLLUTION_THRESHOLD);
			
			_pollutionMaterialColor.a = Config.VISUAL_POLLUTION_FACTOR * pollutionPercentage;
			_pollutionRenderer.material.color = _pollutionMaterialColor;
		}
	}
}
