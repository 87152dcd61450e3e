/*
 * Defines a valve control rule that differs from the base rule only in which forcing rule types it
 * accepts, including position and opening forcing rules.
 */
using System;
using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.Model.Hydraulic;

/// <summary>
/// Valve control rule class.
/// </summary>
[DataContract(Name = nameof(ModelValveControlRule), Namespace = "http://schemas.fendavia.example/influx/hydraulic/1.0.0")]
[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(ModelValveControlRule))]
public class ModelValveControlRule : ModelControlRuleBase
{
    protected override Type[] GetSupportedForcingRulesTypes()
    {
        // Hindcast and forecast forcing rules are each checked against this list by exact runtime
        // type during validation.
        return new[]
        {
            typeof(FlowRegulationForcingRule),
            typeof(WaterLevelRegulationForcingRule),
            typeof(AbsolutePositionForcingRule),
            typeof(OpeningPercentageForcingRule),
        };
    }
}
