/*
 * Holds gameplay tuning values as static read-only fields: movement speeds, storage capacities,
 * house population timing, pollution and happiness limits and tree growth. Being static readonly
 * rather than const, they are set once when the class is initialised, though the list's contents
 * can still be changed.
 */
using System.Collections.Generic;
using Ixmezo.Types;
using UnityEngine;

namespace Ixmezo
{
    public static class GameplayConfig
    {
        public static readonly float CITIZEN_SPEED  = 1f;

        public static readonly float TRANSPORTER_SPEED = 2.0f;
        public static readonly int TRANSPORTER_STORAGE = 3;

        // WarehouseComponent
        public static readonly int FREE_HOUSE_SLOT_BEFORE_REDUCING_MIN_TIME_BETWEEN_HOUSE_INHABITANT_INCREASE = 5;
        public static readonly float MIN_TIME_BETWEEN_HOUSE_INHABITANT_INCREASE = 5f;
        public static readonly float TIME_BETWEEN_HOUSE_INHABITANT_INCREASE = 20;
        public static readonly float TIME_BETWEEN_HOUSE_INHABITANT_DECREASE = 40;
        public static readonly float TIME_TO_REACH_FULFILLED_STATE = 30f;  
        public static readonly float TIME_TO_REACH_NOT_FULFILLED_STATE = 60f; 
        public static readonly int MAX_POPULATION_LEVEL = 3;
        public static readonly int INITIAL_HOUSE_POPULATION_COUNT = 3;

        // vehicles
        public static readonly float SPACESHIP_SPEED = 30f;

        // UI
        public static readonly float SPACESHIP_TAKE_OFF_POLLUTION = 0f;
        /// <summary>
        /// Five resource types, NONE and three spaceships among them, excluded from transport; as a
        /// List it is searched item by item.
        /// </summary>
        public static readonly List<ResourceType> NON_TRANSPORTABLE_RESOURCES = new List<ResourceType>()
                                                                 {
                                                                     ResourceType.NONE,
                                                                     ResourceType.SMALL_SPACESHIP, 
                                                                     ResourceType.RED_SPACESHIP, 
                                                                     ResourceType.BLUE_SPACESHIP,
                                                                     ResourceType.FISH
                                                                 };

        public static readonly int CITY_CENTER_STORAGE_SIZE = 5;
        public static readonly int WAREHOUSE_STORAGE_SIZE = 2;

        public static readonly float MAX_POLLUTION_VALUE = 100;
        public static readonly float MAX_POLLUTION_EFFICIENCY_DECREASE_VALUE = 0.5f; // 50%
        /// <summary>
        /// Range of the happiness-related consumption factor, from 0.8 up to 2.
        /// </summary>
        public static readonly float MIN_HAPPINESS_RELATED_CONSUMPTION_MALUS = 0.80f; // 80%
        public static readonly float MAX_HAPPINESS_RELATED_CONSUMPTION_MALUS = 2f; // 200%

        public static readonly float FIRST_POLLUTION_THRESHOLD = 0.1f; // 10%
        public static readonly float SECOND_POLLUTION_THRESHOLD = 0.6f; // 60%

        /// <summary>
        /// Reciprocal of 38.4 game hours: accumulating this rate per unit of time reaches 1 after
        /// 38.4 * GAME_HOUR_DURATION units, for example 384 if an hour lasted 10.
        /// </summary>
        public static readonly float TREES_GROW_RATE = 1f / (38.4f * Config.GAME_HOUR_DURATION);
    }
}
