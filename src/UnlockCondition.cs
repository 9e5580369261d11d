/*
 * Plain data describing a feature to unlock, the planet, population level and population count it
 * depends on, optional building and need parameters, and a help screen localisation key.
 */
using Newtonsoft.Json;

namespace Ixmezo
{
    public class UnlockCondition
    {
        public string _planetReference = null;
        public int _populationLevel;

        public int _populationCount;

        public UnlockType _unlockedFeature;

        public string _buildingReferenceParameter = null;
        public string _needTypeParameter = null;

        public string _helpScreenContentLocalisationKey;
    }
}
