/*
 * Fluent helpers that set one optional property on a rule in place and return the same instance,
 * so calls can be chained. Two duplicators build a new rule through ControlRuleBuilder with one
 * interval bound replaced.
 */
using FendaVia.Em2s;
using System;

namespace FendaVia.Influx.Model.Hydraulic;

public static class ControlRuleBaseExtensions
{
    public static ControlRuleBase WithPatrimonialEntity(this ControlRuleBase controlRule, EntityBase entity)
    {
        controlRule.EquipmentConstraintPatrimonialEntity = entity;
        return controlRule;
    }

    public static ControlRuleBase WithControlRuleEntityId(this ControlRuleBase controlRule, Guid controlRuleId)
    {
        controlRule.ControlRuleId = controlRuleId;
        return controlRule;
    }

    public static ControlRuleBase WithControlRuleEntityType(this ControlRuleBase controlRule, Type ruleType)
    {
        controlRule.RuleEntityType = ruleType;
        return controlRule;
    }

    /// <summary>
    /// Returns a new instance and leaves the source untouched. The patrimonial entity,
    /// InfluxEntityRuleName and RuleEntityType are not carried over, because Build does not copy
    /// them.
    /// </summary>
    public static ControlRuleBase DuplicateWithStartTime(this ControlRuleBase controlRule, DateTime time) => new ControlRuleBuilder(controlRule).WithStartTime(time).Build();

    public static ControlRuleBase DuplicateWithEndTime(this ControlRuleBase controlRule, DateTime time) => new ControlRuleBuilder(controlRule).WithEndTime(time).Build();

    /// <summary>
    /// A rule counts as external only when no ControlRuleId has been attached.
    /// </summary>
    public static bool IsExternal(this ControlRuleBase controlRule) => !controlRule.ControlRuleId.HasValue;

}
