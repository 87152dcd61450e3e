/*
 * Defines a pump control rule that differs from the base rule only in which forcing rule types it
 * accepts.
 */
using System;
using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.Model.Hydraulic;

/// <summary>
/// Pump control rule class.
/// </summary>
[DataContract(Name = nameof(ModelPumpControlRule), Namespace = "http://schemas.fendavia.example/influx/hydraulic/1.0.0")]
[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(ModelPumpControlRule))]
public class ModelPumpControlRule : ModelControlRuleBase
{
    protected override Type[] GetSupportedForcingRulesTypes()
    {
        // Matching is by exact runtime type, so a subclass of a listed forcing rule is still
        // reported as not supported by validation.
        return new[]
        {
            typeof(FlowRegulationForcingRule),
            typeof(WaterLevelRegulationForcingRule),
            typeof(StateSetPointForcingRule),
        };
    }
}
