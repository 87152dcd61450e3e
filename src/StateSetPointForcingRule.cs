/*
 * Forces a pump state over a time window. Build checks that start and end are UTC with end not
 * earlier than start. It then creates a PumpStateControlRule on LinkId with the given value and
 * tags it with the rule id and rule type.
 */
using System;
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Model.Hydraulic;

[DataContract(
	Name = nameof(StateSetPointForcingRule),
	Namespace = "http://schemas.vendor.example/influx/hydraulic/1.0.0")]
[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(StateSetPointForcingRule))]
public class StateSetPointForcingRule
	: ModelForcingRuleBase
{
	public override ControlRuleBase Build(Guid controlRuleId, DateTime start, DateTime end, double value, Type ruleType)
	{
		ValidationHelper.IsUtcDateTime(start, nameof(start));
		ValidationHelper.IsUtcDateTime(end, nameof(end));
		ValidationHelper.IsGreaterOrEqualThan(end, start);

		InfluxPeriodInterval interval = new InfluxPeriodInterval(start, end);

		// Unlike the regulation rules, it passes no PID and no second link or node; the value is
		// passed unchanged.
		PumpStateControlRule result = new PumpStateControlRule(
			this.LinkId,
			interval,
			0,
			value);

		return result.WithControlRuleEntityId(controlRuleId).WithControlRuleEntityType(ruleType);
	}
}
