/*
 * Gate position rule whose OriginType says how its value is read, defaulting to an absolute
 * position; the equipment-constraint converter relies on that default for gate levels.
 */
using System;

namespace FendaVia.Influx.Model.Hydraulic
{
    public class GatePositionControlRule : ControlRuleBase
    {
        public GatePositionControlRule(string linkId, InfluxPeriodInterval interval, int priority, double value, PositionForcingRuleType originType = PositionForcingRuleType.AbsolutePosition)
            : base(linkId, interval, priority, value)
        {
            OriginType = originType;
        }

        public PositionForcingRuleType OriginType { get; set; }

        public override ControlRuleType Type => ControlRuleType.Position;
    }
}
