/*
 * Turns possibly overlapping rules into a sequence for each link, in which a higher-priority rule
 * cuts a lower one short. A rule that overlaps its predecessor is moved to start where the
 * predecessor ends. For each LinkId group, the loop starts from the earliest rule (the highest
 * priority on ties) and asks GetNextPriorityRule for a successor. It trims the pair, appends the
 * current rule and moves on. It stops when no successor exists or the current start reaches the
 * latest end time across all input rules.
 */
using FendaVia.Em2s;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Influx.Model.Hydraulic;

public class ControlRuleMergeService : IControlRuleMergeService
{
    public IEnumerable<ControlRuleBase> Merge(IEnumerable<ControlRuleBase> rules)
    {
        ValidationHelper.IsNotNull(rules);
        ValidationHelper.AllItemsAreNotNull(rules);

        var mergedRules = new List<ControlRuleBase>();

        // If no rules provided, return empty list
        if (rules.Count() == 0) return mergedRules;

        _ = rules.Min(r => r.StartTime);
        var finalTime = rules.Max(r => r.EndTime);

        // Build link merges
        foreach (var controlRulesByLinkIdGroup in rules.GroupBy(r => r.LinkId))
        {
            var currentRule = controlRulesByLinkIdGroup
                .OrderBy(rule => rule.StartTime)
                .ThenByDescending(rule => rule.Priority)
                .First();

            while (currentRule.StartTime < finalTime)
            {
                var nextRule = GetNextPriorityRule(controlRulesByLinkIdGroup, currentRule);

                if (nextRule == null)
                {
                    mergedRules.Add(currentRule);
                    break;
                }

                // For example, current 00:00–10:00 with priority 1 and next 04:00–08:00 with
                // priority 2 make current 00:00–04:00, and next keeps its interval.
                if (currentRule.EndTime > nextRule.StartTime && currentRule.Priority < nextRule.Priority)
                {
                    currentRule = currentRule.DuplicateWithEndTime(nextRule.StartTime);
                }

                // This runs after the trim above, so it only fires when next did not outrank
                // current. For example, current 00:00–10:00 with priority 2 and next 04:00–12:00
                // with priority 1 give next 10:00–12:00.
                if (currentRule.EndTime > nextRule.StartTime)
                {
                    nextRule = nextRule.DuplicateWithStartTime(currentRule.EndTime);
                }

                mergedRules.Add(currentRule);

                currentRule = nextRule;
            }
        }

        return mergedRules;

    }

    /// <summary>
    /// Picks from the group without the current instance, in three tiers. First comes the
    /// highest-priority overlapping rule that outranks current. Then comes an overlapping rule
    /// ending after current ends. Last comes the earliest rule starting strictly after current's
    /// end. "Overlapping" includes a rule starting exactly at current's end.
    /// </summary>
    private ControlRuleBase GetNextPriorityRule(IEnumerable<ControlRuleBase> rules, ControlRuleBase currentRule)
    {
        var rulesList = new List<ControlRuleBase>(rules);
        rulesList.Remove(currentRule);

        var orderedRules = rulesList
            .Where(rule => rule.StartTime <= currentRule.EndTime && rule.EndTime > currentRule.StartTime)
            .OrderByDescending(rule => rule.Priority)
            .ThenBy(rule => rule.StartTime);

        // Try to get a more prioritized rule
        var candidate = orderedRules.FirstOrDefault(rule => rule.Priority > currentRule.Priority);

        if (candidate != default) return candidate;

        candidate = orderedRules.FirstOrDefault(rule => rule.EndTime > currentRule.EndTime);
        if (candidate != default) return candidate;

        // Go for a less or same priority rule starting after
        return rulesList
            .OrderBy(rule => rule.StartTime)
            .ThenByDescending(rule => rule.Priority)
            .FirstOrDefault(rule => rule.StartTime > currentRule.EndTime);
    }
}
