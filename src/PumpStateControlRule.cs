/*
 * Pump state rule on a link; the equipment-constraint converter passes 0 here to stop the pump.
 */
using System;

namespace FendaVia.Influx.Model.Hydraulic
{
    public class PumpStateControlRule : ControlRuleBase
    {
        public PumpStateControlRule(string linkId, InfluxPeriodInterval interval, int priority, double value)
            : base(linkId, interval, priority, value)
        {
        }

        public override ControlRuleType Type => ControlRuleType.State;
    }
}
