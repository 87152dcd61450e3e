/*
 * Rebuilds a control rule with optionally changed start or end times. The constructor snapshots
 * the source rule's link id, priority, value, id and interval, plus the node id for
 * INodeControlRule sources. WithStartTime and WithEndTime only replace the stored bounds. Build
 * then creates a fresh rule of the same concrete kind, and for gate rules it also reuses the
 * source's OriginType. A source of an unlisted concrete type is accepted here and fails only when
 * Build throws InvalidOperationException.
 */
using FendaVia.Em2s;
using System;

namespace FendaVia.Influx.Model.Hydraulic;

public class ControlRuleBuilder
{
    private readonly ControlRuleBase initialRule;
    private readonly Guid? controlRuleId;
    private readonly string linkId;
    private readonly int priority;
    private readonly double value;
    private readonly string nodeId;
    private DateTime startTime;
    private DateTime endTime;

    public ControlRuleBuilder(ControlRuleBase controlRule)
    {
        ValidationHelper.IsNotNull(controlRule, nameof(controlRule));
        initialRule = controlRule;

        startTime = controlRule.StartTime;
        endTime = controlRule.EndTime;
        priority = controlRule.Priority;
        value = controlRule.Value;
        linkId = controlRule.LinkId;
        controlRuleId = controlRule.ControlRuleId;

        // For sources that do not implement INodeControlRule, nodeId stays null. Only the
        // water-level branch passes it on.
        if (controlRule is INodeControlRule node)
        {
            nodeId = node.NodeId;
        }
    }

    public ControlRuleBuilder WithStartTime(DateTime time)
    {
        ValidationHelper.IsUtcDateTime(time, nameof(time));
        // Only UTC is checked here; ordering against the end time is checked later, when Build
        // constructs the rule.
        startTime = time;
        return this;
    }

    public ControlRuleBuilder WithEndTime(DateTime time)
    {
        ValidationHelper.IsUtcDateTime(time, nameof(time));
        endTime = time;
        return this;
    }

    public ControlRuleBase Build()
    {
        // Every rule constructor passes through ControlRuleBase's, which rejects an end before the
        // start. So WithEndTime(earlier than start) fails here, not in the setter.
        var interval = new InfluxPeriodInterval(startTime, endTime);
        ControlRuleBase controlRule;
        if (initialRule is FlowControlRule)
        {
            controlRule = new FlowControlRule(linkId, interval, priority, value);
        }
        else if (initialRule is GatePositionControlRule gateRule)
        {
            // The rebuilt gate rule keeps the forcing type of the source rule.
            controlRule = new GatePositionControlRule(linkId, interval, priority, value, gateRule.OriginType);
        }
        else if (initialRule is PumpStateControlRule)
        {
            controlRule = new PumpStateControlRule(linkId, interval, priority, value);
        }
        else if (initialRule is WaterLevelControlRule)
        {
            controlRule = new WaterLevelControlRule(linkId, interval, priority, value, nodeId);
        }
        else if (initialRule is TimeControlRule)
        {
            controlRule = new TimeControlRule(linkId, interval, priority, value);
        }
        else throw new InvalidOperationException($"Not supported control rule type {initialRule.GetType().FullName}.");

        // The id is reattached only when the source had one, so an external rule stays external
        // after duplication.
        if (controlRuleId.HasValue)
            controlRule = controlRule.WithControlRuleEntityId(controlRuleId.Value);

        return controlRule;
    }
}
