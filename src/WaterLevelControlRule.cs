/*
 * Water level rule tying a controlled link to the node whose level it targets, given separately as
 * NodeId for INodeControlRule. The PID regulator comes only through the longer constructor, and no
 * constructor sets ModelLinkToRegulate.
 */
using System;

namespace FendaVia.Influx.Model.Hydraulic
{
    public class WaterLevelControlRule : ControlRuleBase, INodeControlRule
    {
        public WaterLevelControlRule(string linkId, InfluxPeriodInterval interval, int priority, double value, string nodeId)
            : base(linkId, interval, priority, value)
        {
            NodeId = nodeId;
        }

        public WaterLevelControlRule(string linkId, InfluxPeriodInterval interval, int priority, double value, string nodeId, ModelRegulatorPid pid)
            : this(linkId, interval, priority, value, nodeId)
        {
            Pid = pid;
        }

        public ModelRegulatorPid Pid { get; set; }

        public string ModelLinkToRegulate { get; set; }

        public string NodeId { get; set; }

        public override ControlRuleType Type => ControlRuleType.Level;
    }
}
