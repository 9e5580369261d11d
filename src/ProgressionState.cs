/*
 * Splits unlock conditions into a locked queue marked NonSerialized and an unlocked queue that is
 * kept. Update hands the state to the generic unlock processing only while locked conditions
 * remain. Load redistributes the current locked conditions between the two queues by comparing
 * each with the conditions a saved state had unlocked, so the locked queue must be filled before
 * Load is called.
 */
using System.Collections.Generic;
using Ixmezo.Managers;
using UnityEngine.Assertions;
using UnityEngine;

namespace Ixmezo {
    /// <summary>
    /// Represents a state of progression. Allows to avoid unlocking features/gameplay multiple times
    /// </summary>
    [System.Serializable]
    public class ProgressionState {
        [System.NonSerialized] public Queue<UnlockCondition> _lockedConditions;
        public Queue<UnlockCondition> _unlockedConditions = new Queue<UnlockCondition>();

        public void Update(Dictionary<int, int> population, GameManager gameManager, ResourceManager resourceManager, EventManager eventManager)
        {
            // Skipped when the locked queue was never assigned or has emptied.
            if (_lockedConditions != null && _lockedConditions.Count > 0)
            {
                Utilities.MiscUtilities.ProcessUnlockConditions("GENERIC", this, population, gameManager, resourceManager, eventManager);
            }
        }

        public void Load(ProgressionState progressionState) {
            if (_lockedConditions != null) {
                // The snapshot is needed because both queues are cleared and refilled below;
                // conditions already in the unlocked queue are discarded.
                List<UnlockCondition> lockedConditions = new List<UnlockCondition>(_lockedConditions);
                _lockedConditions.Clear();
                _unlockedConditions.Clear();

                foreach (UnlockCondition unlockCondition in lockedConditions) {
                    bool unlocked = false;
                    foreach (UnlockCondition progressionStateUnlockedFeature in progressionState._unlockedConditions) {
                        // The match compares these five fields by value, not by reference; e.g. a
                        // saved condition with the same feature, parameters, help key and level
                        // marks the local one unlocked.
                        if (progressionStateUnlockedFeature._unlockedFeature == unlockCondition._unlockedFeature &&
                            progressionStateUnlockedFeature._buildingReferenceParameter == unlockCondition._buildingReferenceParameter &&
                            progressionStateUnlockedFeature._needTypeParameter == unlockCondition._needTypeParameter &&
                            progressionStateUnlockedFeature._helpScreenContentLocalisationKey == unlockCondition._helpScreenContentLocalisationKey &&
                            progressionStateUnlockedFeature._populationLevel == unlockCondition._populationLevel) {
                            unlocked = true;
                        }
                    }

                    if (unlocked) {
                        // The local instance is kept, not the saved one.
                        _unlockedConditions.Enqueue(unlockCondition);
                    }
                    else {
                        _lockedConditions.Enqueue(unlockCondition);
                    }
                }
            }
            else {
                // Without a locked queue, the saved state must not have unlocked anything.
                Assert.AreEqual(0, progressionState._unlockedConditions.Count);
            }
        }
    }
}
