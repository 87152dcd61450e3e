/*
 * Groups the save options for a hydraulic run, one object for model results and one for branch
 * results, into a single data contract that configuration can persist. Both properties are marked
 * Required, and the constructor fills both with fresh default objects.
 */
using Newtonsoft.Json;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Model.Hydraulic
{
    /// <summary>
    /// Hydraulic run result options.
    /// </summary>
    [DataContract(Namespace = @"http://schemas.fendavia.com/influx/hydraulic/1.0.0")]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.HydraulicRunResultSaveOptions))]
    public class HydraulicRunResultSaveOptions
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public HydraulicRunResultSaveOptions()
        {
            // Creating both here means a newly constructed instance starts with neither option
            // null, so callers can set fields on them directly.
            ModelResultOption = new HydraulicModelResultSaveOptions();
            BranchResultOption = new HydraulicModelBranchResultSaveOptions();
        }

        /// <summary>
        /// Model result options.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.ModelResult))]
        public HydraulicModelResultSaveOptions ModelResultOption { get; set; }
        
        /// <summary>
        /// The branch result options.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.BranchResult))]
        public HydraulicModelBranchResultSaveOptions BranchResultOption { get; set; }
    }
}
