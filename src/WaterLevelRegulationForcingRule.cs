/*
 * Turns a configured water-level regulation into a WaterLevelControlRule for a time window. It
 * passes LinkId, the target value, the node whose level is regulated and the PID settings.
 * GetTargetNodeId exposes that node, overriding the base's empty default.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Model.Hydraulic;

[DataContract(
	Name = nameof(WaterLevelRegulationForcingRule),
	Namespace = "http://schemas.vendor.example/influx/hydraulic/1.0.0")]
[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(WaterLevelRegulationForcingRule))]
public class WaterLevelRegulationForcingRule
	: ModelForcingRuleBase
{
	[DataMember(Name = nameof(Pid))]
	[ConfigurationPersistable]
	[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(ModelRegulatorPid))]
	[Required]
	public ModelRegulatorPid Pid { get; set; }

	/// <summary>
	/// Not marked Required, unlike Pid and LinkId, so it may be null when it reaches the control
	/// rule and GetTargetNodeId.
	/// </summary>
	[DataMember(Name = nameof(NodeId))]
	[ConfigurationPersistable]
	[LocalizableDisplayName(typeof(HydraulicResourcesUI), nameof(NodeId))]
	public string NodeId { get; set; }

	public override ControlRuleBase Build(Guid controlRuleId, DateTime start, DateTime end, double value, Type ruleType)
	{
		ValidationHelper.IsUtcDateTime(start, nameof(start));
		ValidationHelper.IsUtcDateTime(end, nameof(end));
		ValidationHelper.IsGreaterOrEqualThan(end, start);

		InfluxPeriodInterval interval = new InfluxPeriodInterval(start, end);


		// The argument order differs from the flow rule: here the node comes before the PID, while
		// there the PID comes before the link.
		WaterLevelControlRule result = new WaterLevelControlRule(
			this.LinkId,
			interval,
			0,
			value,
			this.NodeId,
			this.Pid);

		return result.WithControlRuleEntityId(controlRuleId).WithControlRuleEntityType(ruleType);
	}

	public override string GetTargetNodeId()
	{
		return this.NodeId;
	}
}
