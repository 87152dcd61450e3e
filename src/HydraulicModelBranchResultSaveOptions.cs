namespace FendaVia.Influx.Model.Hydraulic
{
    using System.ComponentModel.DataAnnotations;
    using System.Runtime.Serialization;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;

    /// <summary>
    /// Defines the hydraulic model branch result save options
    /// </summary>

    [DataContract(Namespace = "http://schemas.fendavia.com/influx/hydraulic/1.0.0")]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.HydraulicModelBranchResultSaveOptions))]
    public class HydraulicModelBranchResultSaveOptions
    {
        /// <summary>
        /// All three result kinds default to saved; a caller must opt out of each one.
        /// </summary>
        public HydraulicModelBranchResultSaveOptions()
        {
            // bool is never null, so Required on these flags cannot fail. The defaults set here
            // are what decide the behaviour.
            this.SaveFlowResults = true;
            this.SaveSpeedResults = true;
            this.SaveLevelResults = true;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to save flow results
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.SaveFlowResults))]
        public bool SaveFlowResults { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to save speed results
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.SaveSpeedResults))]
        public bool SaveSpeedResults { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to save level results
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(HydraulicResourcesUI.SaveLevelResults))]
        public bool SaveLevelResults { get; set; }
    }
}
