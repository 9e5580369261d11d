/*
 * Tags an icon prefab with the resource type it shows, matched by ResourceLocation.
 */
using Ixmezo.Types;
using UnityEngine;

namespace Ixmezo
{
    public class ResourceIconModelLayout : MonoBehaviour
    {
        public ResourceType _resourceType;
    }
}
