using UnityEngine;

namespace Ixmezo
{
    public static class Config
    {
        public static readonly int CURRENT_SAVE_VERSION = 6;
        
        /// <summary>
        /// All durations are fraction of a second in game
        /// A day = 24 Hours
        /// A month (4 weeks) = 672 hours 
        ///  ========================= Times =========================
        /// </summary>

        public static readonly string DATE_FORMAT = "yyyy_MM_dd-HH_mm_ss";
        public static readonly float SCENE_TRANSITION_DURATION = 1.5f; // in seconds
        /// <summary>
        /// One game hour lasts 5 real seconds, so a game day lasts 120 seconds.
        /// </summary>
        public static readonly float GAME_HOUR_DURATION = 5f; // in seconds
        /// <summary>
        /// Camera default behavior
        /// </summary>
        public static readonly float CAMERA_SPEED_WITH_ARROWS = 25f;
        public static readonly float CAMERA_ZOOM_SPEED = 20f;
        /// <summary>
        /// This must stay between the minimal zoom level and the maximal zoom level.
        /// </summary>
        public static readonly float CAMERA_INITIAL_ZOOM_LEVEL = 1.2f; // start for default camera
        public static readonly float CAMERA_MINIMAL_ZOOM_LEVEL = 0.1f;
        public static readonly float CAMERA_MAXIMAL_ZOOM_LEVEL = 4f;
        public static readonly float CAMERA_SMOOTH_ZOOM_SPEED = 10;
        /// <summary>
        /// Camera spaceship behavior
        /// </summary>
        public static readonly float CAMERA_SPACESHIP_MINIMAL_ZOOM_LEVEL = 5.1f; // start for Spaceship camera
        public static readonly float CAMERA_SPACESHIP_MAXIMAL_ZOOM_LEVEL = 40.5f;
        public static readonly float CAMERA_CLOSE_ANGLE_ZOOM_THRESHOLD = 0.7f;
        public static readonly float CAMERA_CLOSE_ANGLE = 45f;
        public static readonly float CAMERA_TILT_STEP_ANGLE = 10f;
        public static readonly float CAMERA_MAX_TILT_ANGLE = 40f;
        public static readonly float CAMERA_SMOOTH_SPEED = 7f;
        public static readonly float CAMERA_PAN_ZOOM_LEVEL_RATIO = 0.04f;
        /// <summary>
        /// Camera Galaxy behavior
        /// </summary>
        public static readonly float CAMERA_GALAXY_MAXIMAL_ZOOM_LEVEL = 3000f;
        public static readonly float CAMERA_GALAXY_CENTER_OFFSET = 950f;
        public static readonly float BUILDING_ROTATION_MOUSE_DEAD_ZONE = 1f;
        public static readonly float PLANET_ORBIT_SEGMENT_RATIO = 0.1f;
        public static readonly float DESTINATION_REACHED_THRESHOLD = 1f; // kinda arbitrary
        public static readonly float WAYPOINT_REACHED_THRESHOLD = 0.5f;
        public static readonly float RESOURCES_LOGGING_RATE = 5f; // in GAME_DAYS (1 day), so every mins of textual game time
        public static readonly float MIN_BUILDING_EFFICIENCY_TO_AVOID_DEAD_LOCK = 0.05f;
        public static readonly float TOAST_MESSAGE_LENGTH = 5f;
        public static readonly float SPACESHIP_LAUNCH_TIME = 5f;
        public static readonly float SPACESHIP_ORBITING_ALTITUDE = 15;
        public static readonly float SPACESHIP_ORBITING_SPEED = 10;
        public static readonly float SPACESHIP_TAKING_OFF_DURATION = 10;
        public static readonly float RESOURCE_LOCATION_ICON_HEIGHT = 4.5f;
        public static readonly float BUILDING_INFO_ICON_ROTATION_SPEED = 10f;
        public static readonly float BUILDING_ROTATION_SPEED = 60f;

        /// <summary>
        ///  ========================= Colors =========================
        /// </summary>

        public static readonly string POSITIVE_COLOR= "#1FD999";
        public static readonly string MEDIAN_COLOR= "#FFCD00";
        public static readonly string NEGATIVE_COLOR= "#DA3340";
        public static readonly string BLUE_COLOR = "#4591FF";

        /// <summary>
        /// We've just forked the library and deleted the 'ContinuousRoadCreator' class,
        /// which was supposed to generate a path regularly in a moving object.
        /// We've then reused this Library to do exactly that in our game.
        /// The values are sometimes absolute, sometimes relative,
        /// but they are in fact relative to the _planet mesh scale of 2:
        /// - the mesh is 1 in diameter
        /// - the road is maximum 0.25 wide, and 0.25 height
        /// - the faces between points are maximally 100, which means the resolution of roads are a percent of an arc from one side of the _planet to the other
        ///
        /// Or, in other words, each scale of 2 is the equivalent of one planet.
        ///  ========================= Roads (legacy) =========================
        /// </summary>
        public static readonly float MAX_ROAD_SEGMENT_SIZE = 1f;
        public static readonly float ROAD_WIDTH = 0.7f;
        public static readonly float COLLIDING_ROAD_NODE_MULTIPLIER = 5;
        public static readonly float TRENDS_MEANINGFUL_CHANGE_VALUE = 1f; // we won't display positive/negative trends for relatively low changes (cf LogicSystem.GetTrend())
        /// <summary>
        /// Static readonly fields initialise in textual order. GAME_HOUR_DURATION is declared
        /// above, so this is round(5 × 24) = 120. Moving it below would read 0.
        /// </summary>
        public static readonly int PLANET_TREND_RANGE = Mathf.RoundToInt(GAME_HOUR_DURATION * 24); // days
        /// <summary>
        /// round(5 × 24 × 3) = 360.
        /// </summary>
        public static readonly int PLANET_HISTORY_GRAPH_RANGE = Mathf.RoundToInt(GAME_HOUR_DURATION * 24 * 3); // 3 days
        public static readonly int PLANET_GRAPH_MIN_TOP_VALUE = 10; // 10 days
        
        public static readonly float FRAME_PER_SECOND_SAMPLE_DURATION = 2f;
        
        /// <summary>
        /// Pathfinding
        /// </summary>
        public static readonly float NEW_ROAD_DISTANCE_MULTIPLIER_MALUS = 3;
        public static readonly float NEW_ROAD_CREATION_DISTANCE_MULTIPLIER_TOLERANCE = 1.3f;
        public static readonly int PATH_REQUEST_COUNT_BEFORE_NEW_ROAD_CREATION = 3;
        public static readonly float MAX_PATH_SIZE_THAT_TRIGGERS_NEW_ROAD_CREATION = 30;
        public static readonly float MAX_DISTANCE_TO_CONNECT_WITH_DIRECT_ROAD = 15;
        public static readonly float MERGE_NODE_THRESHOLD = 0.5f;
        public static readonly float MAX_ROAD_SAGITTA = 0.5f;

        /// <summary>
        /// The culling distance bands, nearest first. Band 0 is the range in which animators stay
        /// enabled.
        /// </summary>
        public static readonly float[] CULLING_GROUP_BOUNDING_DISTANCES = new[]{20f, 60f};

        public static readonly float AUTO_SAVE_INTERVAL_IN_MINUTES = 5f;
        public static readonly string DISCORD_URL = "https://community.example/invite";

        public static readonly float RANGE_UNIT_SIZE_MULTIPLIER = 3f;
        public static readonly float VISUAL_MIN_POLLUTION_THRESHOLD = 0.1f;
        /// <summary>
        /// 1 / 5 = 0.2 per second, which is a full change over one game hour.
        /// </summary>
        public static readonly float VISUAL_DEPOLLUTION_RATE = 1 / GAME_HOUR_DURATION;
        public static readonly float VISUAL_POLLUTION_RATE = 1 / GAME_HOUR_DURATION;
        public static readonly float VISUAL_POLLUTION_FACTOR = 0.6f;
    }
}
