/*
 * Rain time series input that inherits the mixed double input base and is tagged with the
 * catchment it feeds. RainBoundaryConfiguration sends these catchment identifiers to
 * model-structure validation.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Model.Hydraulic
{
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/hydraulic/1.0.0")]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), "TimeSeries")]
    public class RainBoundaryConfigurationTimeSeries : ModelMixedInputDouble
    {
        /// <summary>
        /// Not marked required, unlike the CatchmentId in the mapping table.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), "CatchmentId")]
        public string CatchmentId { get; set; }
    }
}
