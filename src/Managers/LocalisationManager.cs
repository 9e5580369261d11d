/*
 * Holds the names of the localisation tables and the key prefixes used with them. It builds table
 * keys and LocalizedString references for buildings, building categories, resources, services and
 * population levels. Keys follow the pattern PREFIX_name, where name is a building reference
 * string or an enum member's name. The LocalizedString helpers pair such a key with its table, and
 * the class keeps no instance state.
 */
using Ixmezo.Types;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;

namespace Ixmezo.Managers
{
    public class LocalisationManager
    {
        public static readonly string DATA_TEXT_LOCALISATION_TABLE_REFERENCE = "DataTexts";
        public static readonly string UI_TEXT_LOCALISATION_TABLE_REFERENCE = "UiTexts";
        public static readonly string KEYWORD_TEXTS_LOCALISATION_TABLE_REFERENCE = "KeywordTexts";
        public static readonly string RESOURCES_TEXT_LOCALISATION_TABLE_REFERENCE = "KeywordTexts";
        public static readonly string RESOURCE_LOCALISATION_PREFIX = "RESOURCE";
        public static readonly string SERVICE_TEXTS_LOCALISATION_TABLE_REFERENCE = "KeywordTexts";
        public static readonly string SERVICES_LOCALISATION_PREFIX = "SERVICE";
        
        public static readonly string MILESTONE_TEXT = "MILESTONE_TEXT";
        
        public static readonly string BUILDING_LOCALISATION_TABLE_REFERENCE = "BuildingTexts";
        public static readonly string BUILDING_CATEGORY_LOCALISATION_PREFIX = "BUILDING_CATEGORY";
        public static readonly string BUILDING_LOCALISATION_PREFIX = "BUILDING_NAME";
        public static readonly string BUILDING_DESCRIPTION_LOCALISATION_PREFIX = "BUILDING_DESCRIPTION";
        
        public static readonly string LOG_TEXTS_LOCALISATION_TABLE_REFERENCE = "LogTexts";
        public static readonly string HELP_TEXTS_LOCALISATION_TABLE_REFERENCE = "HelpTexts";

        /// <summary>
        /// Building name keys join the prefix and the reference with an underscore, so reference
        /// Foo gives BUILDING_NAME_Foo; the string converts implicitly to a TableEntryReference.
        /// </summary>
        public static TableEntryReference GetBuildingLocalisationKey(string buildingReference)
        {
            return BUILDING_LOCALISATION_PREFIX + "_" + buildingReference;
        }

        public static LocalizedString GetBuildingLocalisationString(string buildingReference)
        {
            LocalizedString unlockableBuildingNameString = new LocalizedString();
            unlockableBuildingNameString.TableReference = BUILDING_LOCALISATION_TABLE_REFERENCE;
            unlockableBuildingNameString.TableEntryReference = GetBuildingLocalisationKey(buildingReference);
            return unlockableBuildingNameString;
        }


        /// <summary>
        /// The description key is built inline from the description prefix rather than through a
        /// key helper, so Foo gives BUILDING_DESCRIPTION_Foo, looked up in the same table as
        /// building names.
        /// </summary>
        public static LocalizedString GetBuildingDescriptionLocalisationString(string buildingReference)
        {
            LocalizedString buildingDescriptionString = new LocalizedString();
            buildingDescriptionString.TableReference = BUILDING_LOCALISATION_TABLE_REFERENCE;
            buildingDescriptionString.TableEntryReference = BUILDING_DESCRIPTION_LOCALISATION_PREFIX + "_" + buildingReference;
            return buildingDescriptionString;
        }

        /// <summary>
        /// Enum values interpolate as their member names, so a member named Foo yields
        /// BUILDING_CATEGORY_Foo; renaming an enum member changes the key the table must contain.
        /// </summary>
        public static TableEntryReference GetBuildingCategoryLocalisationKey(BuildingCategoryType buildingCategoryType)
        {
            return $"{BUILDING_CATEGORY_LOCALISATION_PREFIX}_{buildingCategoryType}";
        }

        public static TableEntryReference GetResourceLocalisationKey(ResourceType resourceType)
        {
            return $"{RESOURCE_LOCALISATION_PREFIX}_{resourceType}";
        }

        /// <summary>
        /// Same naming rule as the other enum keys: a member named Foo gives SERVICE_Foo.
        /// </summary>
        public static TableEntryReference GetServiceLocalisationKey(ServiceType serviceType)
        {
            return $"{SERVICES_LOCALISATION_PREFIX}_{serviceType}";
        }

        public static LocalizedString GetResourceLocalisationString(ResourceType resourceType)
        {
            LocalizedString localizedStringResourceName = new LocalizedString();
            localizedStringResourceName.TableReference = RESOURCES_TEXT_LOCALISATION_TABLE_REFERENCE;
            localizedStringResourceName.TableEntryReference = GetResourceLocalisationKey(resourceType); ;
            return localizedStringResourceName;
        }
        
        /// <summary>
        /// The d2 format pads to at least two digits, so level 3 gives POPULATION_LEVEL_03 and
        /// level 12 gives POPULATION_LEVEL_12. Only the key string is returned, with no table
        /// attached.
        /// </summary>
        public static string GetLocalisedPopulationLevelKey(int citizenLevel)
        {
            return $"POPULATION_LEVEL_{citizenLevel:d2}";
        }
    }
}
