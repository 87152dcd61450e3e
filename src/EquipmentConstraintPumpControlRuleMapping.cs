/*
 * Abstract, otherwise empty subtype of the shared control rule mapping that gives pump-related
 * mappings their own data contract name.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Model.Hydraulic
{
    [DataContract(Name = "EquipmentConstraintPumpControlRuleMapping", Namespace = "http://schemas.fendavia.com/influx/hydraulic/1.0.0")]
    [LocalizableDisplayName(typeof(HydraulicResourcesUI), "EquipmentConstraintPumpControlRuleMapping")]
    public abstract class EquipmentConstraintPumpControlRuleMapping : EquipmentConstraintHydraulicModelControlRuleMapping
    {
        /// <summary>
        /// Protected, so only derived classes can construct it.
        /// </summary>
        protected EquipmentConstraintPumpControlRuleMapping()
        {
        }
    }
}
