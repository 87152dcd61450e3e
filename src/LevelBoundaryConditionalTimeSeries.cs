/*
 * Pairs a boundary-condition generation setting with a list of level time series.
 * LevelBoundaryConfiguration reads that list to collect node identifiers for model-structure
 * validation.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Model.Hydraulic
{
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/hydraulic/1.0.0")]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), "TimeSeries")]
    public class LevelBoundaryConditionalTimeSeries
    {
        public LevelBoundaryConditionalTimeSeries()
        {
            // Only a constructed instance starts with an empty list. A deserialized one may carry
            // null, which is why the reader uses a null-conditional.
            TimeSeriesCollection = new System.Collections.ObjectModel.Collection<LevelBoundaryConfigurationTimeSeries>();
        }

        /// <summary>
        /// No default is created, so this may be null.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), "ConditionGeneration")]
        public BoundaryConditionalTimeSeries ConditionalTimeSeries { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), "TimeSeries")]
        public System.Collections.ObjectModel.Collection<LevelBoundaryConfigurationTimeSeries> TimeSeriesCollection { get; set; }
    }
}
