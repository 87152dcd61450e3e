/*
 * Holds the custom field id used for priority and the string ids for each priority. These ids are
 * text, not numbers, and the values used are "0", "1", "2" and "4".
 */
namespace FendaVia.Influx.Model.Hydraulic
{
    internal static class WorksiteConfigurationConstants
    {
        public const string PriorityCustomFieldId = "PrioriteSurMesureTerrain";

        public static class PriorityIds
        {
            public const string None = "0";
            public const string Skip = "1";
            public const string OverrideObservedAndForecast = "2";
            public const string OverrideForecast = "4";
        }
    }
}
