/*
 * Holds four serializable, configuration-persisted switches that choose which result kinds are
 * saved: flow, speed, level and volume. The constructor turns every switch on, so a new instance
 * saves everything until a caller clears a flag.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Model.Hydraulic
{
    [DataContract(Namespace = InfluxConstants.HydraulicContractNamespace)]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicModelResultSaveOptions))]
    public class HydraulicModelResultSaveOptions
    {
        /// <summary>
        /// DataContract deserialization does not run constructors, so a switch missing from
        /// serialized data comes back false rather than true.
        /// </summary>
        public HydraulicModelResultSaveOptions()
        {
            SaveFlowResults = true;
            SaveSpeedResults = true;
            SaveLevelResults = true;
            SaveVolumeResults = true;
        }

        /// <summary>
        /// Save flow results.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(SaveFlowResults))]
        public bool SaveFlowResults { get; set; }

        /// <summary>
        /// Save speed results.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(SaveSpeedResults))]
        public bool SaveSpeedResults { get; set; }

        /// <summary>
        /// Save level results.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(SaveLevelResults))]
        public bool SaveLevelResults { get; set; }

        /// <summary>
        /// Save volume results.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(SaveVolumeResults))]
        public bool SaveVolumeResults { get; set; }
    }
}
