using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Model.Hydraulic
{
    /// <summary>
    /// Base class for initial condition input data
    /// </summary>
    [DataContract(Namespace = @"http://schemas.fendavia.com/influx/hydraulic/1.0.0")]
    public abstract class InitialConditionInput : HydraulicModelMixedInput
    {
        /// <summary>
        /// Maximum duration from which the result is still considered valid.  
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.MaxAgeing))]
        [PositiveValue(true)]
        public TimeSpan MaxAgeing { get; set; } = TimeSpan.FromHours(1);
    }
}
