/*
 * Plain data holder for a progression state, a list of population needs, an int-to-int map of
 * population levels and an available level starting at 0.
 */
using System.Collections.Generic;
using Ixmezo.Data;
using UnityEngine.Assertions;

namespace Ixmezo {
    public class PopulationInfo {
        public ProgressionState _progressionState;

        public readonly List<PopulationNeedData> _populationNeedDatas = new List<PopulationNeedData>();

        public Dictionary<int, int> _populationLevels;
        public int _availablePopulationLevel = 0;
    }
}
