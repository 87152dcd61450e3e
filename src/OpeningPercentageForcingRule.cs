using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Model.Hydraulic;

/// <summary>
/// Adds no members; its exact type alone makes PositionSetPointForcingRule.Build choose
/// PositionForcingRuleType.OpeningPercentage.
/// </summary>
[DataContract(
	Name = nameof(OpeningPercentageForcingRule),
	Namespace = "http://schemas.vendor.example/influx/hydraulic/1.0.0")]
[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(OpeningPercentageForcingRule))]
public class OpeningPercentageForcingRule
	: PositionSetPointForcingRule
{

}
