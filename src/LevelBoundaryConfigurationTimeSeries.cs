/*
 * Level boundary time series entry that adds nothing to the inherited model time series. It is a
 * distinct data contract type for LevelBoundaryConditionalTimeSeries lists and supplies the NodeId
 * read there.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Model.Hydraulic
{
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/hydraulic/1.0.0")]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), "TimeSeries")]
    public class LevelBoundaryConfigurationTimeSeries : HydraulicModelConfigurationTimeSeries
    {
    }
}
