/*
 * Adds a required model entity identifier to the shared plant-entity mapping, so one mapping pairs
 * one plant entity mnemonic with one hydraulic model entity. Both values are serialized in the
 * hydraulic data contract namespace.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Model.Hydraulic
{
    [DataContract(Name = "EquipmentConstraintGateControlRuleMapping", Namespace = "http://schemas.fendavia.com/influx/hydraulic/1.0.0")]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), "EquipmentConstraintGateControlRuleMapping")]
    public class EquipmentConstraintGateControlRuleMapping : EquipmentConstraintHydraulicModelControlRuleMapping, IEquipmentConstraintHydraulicSingleElementMapping
    {
        /// <summary>
        /// Marked required and persistable, and serialized under its own property name.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), "ModelEntity")]
        [Required]
        public string ModelEntityIdentifier { get; set; }
    }
}
