/*
 * Concrete single-element mapping that ties the inherited plant entity mnemonic to one model
 * entity identifier. EquipmentConstraints keeps a list of these and flags duplicates on either
 * value.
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
    public class EquipmentConstraintHydraulicSingleElementRuleMapping : EquipmentConstraintHydraulicModelControlRuleMapping, IEquipmentConstraintHydraulicSingleElementMapping
    {
        /// <summary>
        /// Must be unique across the single-element list, or validation reports an error naming it.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(HydraulicResourcesUI), "ModelIdentifier")]
        [Required]
        public string ModelEntityIdentifier { get; set; }
    }
}
