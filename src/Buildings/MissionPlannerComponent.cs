using UnityEngine;

namespace Ixmezo.Buildings
{
    /// <summary>
    /// Marks the building whose info panel opens the trade route planner.
    /// </summary>
    public class MissionPlannerComponent : MonoBehaviour
    {
    }
}
