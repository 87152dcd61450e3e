/*
 * Abstract base for a time-bounded control rule on a link, with a priority and a value. The
 * constructor validates a non-blank link id, checks that both interval bounds are UTC and that the
 * end is not before the start, then copies everything into settable properties. The patrimonial
 * entity, rule name, id and rule entity type start unset and are attached afterwards.
 */
using FendaVia.Em2s;
using System;

namespace FendaVia.Influx.Model.Hydraulic;

public abstract class ControlRuleBase
{
    public abstract ControlRuleType Type { get; }

    public ControlRuleBase(string linkId, InfluxPeriodInterval interval, int priority, double value)
    {
        ValidationHelper.IsNotNullOrWhiteSpace(linkId, nameof(linkId));
        ValidationHelper.IsUtcDateTime(interval.StartTime, nameof(interval.StartTime));
        ValidationHelper.IsUtcDateTime(interval.EndTime, nameof(interval.EndTime));
        ValidationHelper.IsGreaterOrEqualThan(interval.EndTime, interval.StartTime);
        LinkId = linkId;
        StartTime = interval.StartTime;
        EndTime = interval.EndTime;
        Priority = priority;
        Value = value;
    }

    public EntityBase? EquipmentConstraintPatrimonialEntity { get; set; }

    public string InfluxEntityRuleName { get; set; } = string.Empty;

    /// <summary>
    /// When this is null, IsExternal reports the rule as external.
    /// </summary>
    public Guid? ControlRuleId { get; set; }
    public string LinkId { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public int Priority { get; set; }
    public double Value { get; set; }

    public Type? RuleEntityType { get; set; }
}
