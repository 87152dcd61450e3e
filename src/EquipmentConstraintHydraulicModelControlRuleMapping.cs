/*
 * Abstract base for equipment-constraint control rule mappings. It holds the plant entity mnemonic
 * that every derived mapping serializes and persists, and EquipmentConstraints groups
 * single-element mappings by this value to find duplicates.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Model.Hydraulic
{
    [DataContract(Name = "EquipmentConstraintHydraulicModelControlRuleMapping", Namespace = "http://schemas.fendavia.com/influx/hydraulic/1.0.0")]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), "EquipmentConstraintHydraulicModelControlRuleMapping")]
    public abstract class EquipmentConstraintHydraulicModelControlRuleMapping : IEquipmentConstraintHydraulicModelControlRuleMapping
    {
        /// <summary>
        /// Required. Within the single-element list each mnemonic may appear only once.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), "EquipmentConstraintEntity")]
        [Required]
        public string PlantEntityMnemonic { get; set; }
    }
}
