/*
 * One row of a rain boundary's mapping table, pairing an area name with a model catchment
 * identifier. Both values are required.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Model.Hydraulic
{
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/hydraulic/1.0.0")]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), "TableMapping")]
    public class RainBoundaryConfigurationAreaMapping
    {
        /// <summary>
        /// Checked by RainBoundaryConfiguration against the names of the expanded rain areas during
        /// model-structure inspection.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), "AreaAquadvanced")]
        public string EntityAreaName { get; set; }

        /// <summary>
        /// Passed to the validation context together with the other catchment identifiers to check.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), "ModelCatchment")]
        public string CatchmentId { get; set; }
    }
}
