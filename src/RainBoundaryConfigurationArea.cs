/*
 * Wraps a reference to a RainArea. The public Area property reads and writes through a private
 * EntityReference, and that reference is what gets serialized and persisted.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Model.Hydraulic
{
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/hydraulic/1.0.0")]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), "Area")]
    public class RainBoundaryConfigurationArea
    {
        public RainBoundaryConfigurationArea()
        {
            // Created up front because Area dereferences it without a null check.
            AreaReference = new FendaVia.Em2s.EntityReference<RainArea>();
        }

        public RainArea Area
        {
            get { return AreaReference.Instance; }
            set { AreaReference.Instance = value; }
        }

        /// <summary>
        /// Private but still a data member. It is serialized under the name Area, so the contract
        /// shows the area rather than the wrapper.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember(Name = nameof(Area))]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), "Area")]
        private FendaVia.Em2s.EntityReference<RainArea> AreaReference { get; set; }
    }
}
