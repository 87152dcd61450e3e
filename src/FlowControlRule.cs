/*
 * Flow control rule on a model link. A PID regulator and the link it regulates are set only
 * through the longer constructor; the equipment-constraint converter uses the short one, which
 * leaves both null.
 */
using System;

namespace FendaVia.Influx.Model.Hydraulic
{
    public class FlowControlRule : ControlRuleBase
    {
        public FlowControlRule(string linkId, InfluxPeriodInterval interval, int priority, double value)
            : base(linkId, interval, priority, value)
        {
        }

        public FlowControlRule(string linkId, InfluxPeriodInterval interval, int priority, double value, ModelRegulatorPid pid, string modelLinkToRegulate)
            : this(linkId, interval, priority, value)
        {
            Pid = pid;
            ModelLinkToRegulate = modelLinkToRegulate;
        }

        public ModelRegulatorPid Pid { get; set; }

        public String ModelLinkToRegulate { get; set; }

        public override ControlRuleType Type => ControlRuleType.Flow;

    }
}
