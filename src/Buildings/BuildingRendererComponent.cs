using UnityEngine;

namespace Ixmezo.Buildings
{
	/// <summary>
	/// This component should is put at the building renderer node of a prefab to rederer on top of the model 
	/// </summary>
	public class BuildingRendererComponent : MonoBehaviour
	{
		public Transform _renderSpecificInfoDock;
		public Transform _parentToHighlight;
	}
}
