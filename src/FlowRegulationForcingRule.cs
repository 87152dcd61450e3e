/*
 * Turns a configured flow regulation into a FlowControlRule for a time window. Build checks the
 * window, then passes the base LinkId, the target value, the PID settings and the link whose flow
 * is regulated. GetTargetLinkId and GetLinkToRegulate override the base's empty-string defaults,
 * so callers can read both links.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Model.Hydraulic;

[DataContract(
	Name = nameof(FlowRegulationForcingRule),
	Namespace = "http://schemas.vendor.example/influx/hydraulic/1.0.0")]
[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(FlowRegulationForcingRule))]
public class FlowRegulationForcingRule
	: ModelForcingRuleBase
{
	[DataMember(Name = nameof(Pid))]
	[ConfigurationPersistable]
	[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(ModelRegulatorPid))]
	[Required]
	public ModelRegulatorPid Pid { get; set; }

	[DataMember(Name = nameof(ModelLinkToRegulate))]
	[ConfigurationPersistable]
	[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(ModelLinkToRegulate))]
	public string ModelLinkToRegulate { get; set; }

	public override ControlRuleBase Build(Guid controlRuleId, DateTime start, DateTime end, double value, Type ruleType)
	{
		ValidationHelper.IsUtcDateTime(start, nameof(start));
		ValidationHelper.IsUtcDateTime(end, nameof(end));
		// Start and end must both be UTC, and end may equal start. For example, 08:00Z to 08:00Z
		// passes, while 09:00Z to 08:00Z fails.
		ValidationHelper.IsGreaterOrEqualThan(end, start);

		InfluxPeriodInterval interval = new InfluxPeriodInterval(start, end);

		// The third argument is 0 here, as in the other forcing rules. Before it is returned, the
		// result is tagged with the caller's rule id and rule type.
		FlowControlRule result = new FlowControlRule(
			this.LinkId,
			interval,
			0,
			value,
			this.Pid,
			this.ModelLinkToRegulate);

		return result.WithControlRuleEntityId(controlRuleId).WithControlRuleEntityType(ruleType);
	}

	public override string GetTargetLinkId()
	{
		return this.LinkId;
	}

	public override string GetLinkToRegulate()
	{
		return this.ModelLinkToRegulate;
	}
}
