/*
 * Combines a sequence of control rules into a merged sequence.
 */
using System.Collections.Generic;

namespace FendaVia.Influx.Model.Hydraulic
{
    public interface IControlRuleMergeService
    {
        IEnumerable<ControlRuleBase> Merge(IEnumerable<ControlRuleBase> rules);
    }
}
