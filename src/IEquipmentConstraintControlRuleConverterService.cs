/*
 * Produces control rules from equipment constraints using the conversion context.
 */
using System.Collections.Generic;

namespace FendaVia.Influx.Model.Hydraulic
{
    public interface IEquipmentConstraintControlRuleConverterService
    {
        IEnumerable<ControlRuleBase> ConvertEquipmentConstraintToControlRule(IEquipmentConstraintControlRuleConversionContext context);
    }
}
