/*
 * Control rule holding only the base link, period, priority and value, with a type that reports
 * Unknown.
 */
using System;

namespace FendaVia.Influx.Model.Hydraulic
{
    public class TimeControlRule : ControlRuleBase
    {
        public TimeControlRule(string linkId, InfluxPeriodInterval interval, int priority, double value)
            : base(linkId, interval, priority, value)
        {
        }

        public override ControlRuleType Type => ControlRuleType.Unknown;
    }
}
