/*
 * Resource kinds with explicit, unique values, mostly in steps of ten. The language still allows
 * casting any other integer to this type, so only the listed numbers correspond to members.
 */
namespace Ixmezo.Types
{
    public enum ResourceType
    {
        NONE = 0, //! Exceptional value for an empty resource output or input.

        WOOD = 10,
        PLANK = 20,
        BASIC_FOOD = 30,
        DIRTY_WATER = 40,
        WATER = 50,
        STONE = 60,
        FIBER = 70,
        BASIC_FABRIC = 80,
        BASIC_CLOTHES = 90,
        CHARCOAL = 100,
        IRON_ORE = 110,
        IRON = 120,
        BASIC_TOOLS = 130,
        COPPER_ORE = 140,
        COPPER = 150,
        GRAVEL = 160,
        GENERIC_COMPOSITE = 170,
        SMALL_SPACESHIP = 180,
        SAND = 190,
        CARBON_POWDER = 200,
        CARBON_FIBER = 210,
        WHEAT = 220,
        /// <summary>
        /// GRAIN's 225 places it numerically between WHEAT and FLOUR.
        /// </summary>
        GRAIN = 225,
        FLOUR = 230,
        ADVANCED_FOOD = 240,
        GOLD_ORE = 250,
        GOLD = 260,
        BASIC_JEWELLERY = 270,
        RED_MUD = 280,
        RED_SCIENCE = 290,
        BLUE_GAS = 300,
        BLUE_SCIENCE = 310,
        PAPER = 320,
        BASIC_KNOWLEDGE = 330,
        RUBY = 340,
        GREEN_MUD = 350,
        POLLUTION_BLOCK = 360,

        /// <summary>
        /// These three fall below the tens series, so ordering by value differs from declaration
        /// order.
        /// </summary>
        RED_SPACESHIP = 32,
        BLUE_SPACESHIP = 33,
        FISH = 34,
    }
}
