/*
 * Scales the configured culling-group bounding distances by the quality settings' level-of-detail
 * bias into a new array, so the configured values are not written.
 */
using UnityEngine;

namespace Ixmezo.Utilities
{
    public static class PerformanceUtilities
    {
        #region Methods

        public static float[] GetQualityBiasedCullingGroupBoundingDistances()
        {
            float[] toReturn = new float[Config.CULLING_GROUP_BOUNDING_DISTANCES.Length];
            
            for (int i = 0; i < Config.CULLING_GROUP_BOUNDING_DISTANCES.Length; i++)
            {
                // With a bias of 2, a configured distance of 50 becomes 100.
                toReturn[i] = Config.CULLING_GROUP_BOUNDING_DISTANCES[i] * QualitySettings.lodBias;
            }
            
            return toReturn;
        }

        #endregion
    }
}
