using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Model.Hydraulic;

/// <summary>
/// Adds no members; PositionSetPointForcingRule.Build maps every type other than
/// OpeningPercentageForcingRule, this one included, to PositionForcingRuleType.AbsolutePosition.
/// </summary>
[DataContract(
	Name = nameof(AbsolutePositionForcingRule),
	Namespace = "http://schemas.vendor.example/influx/hydraulic/1.0.0")]
[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(AbsolutePositionForcingRule))]
public class AbsolutePositionForcingRule
	: PositionSetPointForcingRule
{

}
