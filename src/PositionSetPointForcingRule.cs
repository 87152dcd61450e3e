/*
 * Builds a gate position control rule for a time window, shared by the opening percentage and
 * absolute position rules. After the UTC and ordering checks, it picks the forcing type from the
 * instance's runtime type and passes LinkId and the value to GatePositionControlRule.
 */
using System;
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Model.Hydraulic;

[DataContract(
	Name = nameof(PositionSetPointForcingRule),
	Namespace = "http://schemas.vendor.example/influx/hydraulic/1.0.0")]
[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(PositionSetPointForcingRule))]
public abstract class PositionSetPointForcingRule
	: ModelForcingRuleBase
{
	public override ControlRuleBase Build(Guid controlRuleId, DateTime start, DateTime end, double value, Type ruleType)
	{
		ValidationHelper.IsUtcDateTime(start, nameof(start));
		ValidationHelper.IsUtcDateTime(end, nameof(end));
		ValidationHelper.IsGreaterOrEqualThan(end, start);

		InfluxPeriodInterval interval = new InfluxPeriodInterval(start, end);
		// Compares the exact runtime type, so a subclass of OpeningPercentageForcingRule would get
		// AbsolutePosition, not OpeningPercentage.
		PositionForcingRuleType forcingType = this.GetType() == typeof(OpeningPercentageForcingRule) ? PositionForcingRuleType.OpeningPercentage : PositionForcingRuleType.AbsolutePosition;

		// The same value goes out with whichever forcing type was chosen. For example, 40 on an
		// OpeningPercentageForcingRule is sent as OpeningPercentage with 40, and on an
		// AbsolutePositionForcingRule as AbsolutePosition with 40.
		GatePositionControlRule result = new GatePositionControlRule(
			this.LinkId,
			interval,
			0,
			value,
			forcingType);

		return result.WithControlRuleEntityId(controlRuleId).WithControlRuleEntityType(ruleType);
	}
}
