/*
 * Immutable request that pairs a model control rule with a forecast time and a start–end window.
 * The constructor checks that all three times are UTC without milliseconds and ordered start <=
 * forecast <= end.
 */
using FendaVia.Em2s;
using System;

namespace FendaVia.Influx.Model.Hydraulic;

public class ControlRuleConvertQuery
{
    public ControlRuleConvertQuery(ModelControlRuleBase controlRule,
        DateTime timeOfForecast,
        DateTime startTime,
        DateTime endTime,
        bool reduceIntervals)
    {
        ValidationHelper.IsNotNull(controlRule);
        ValidationHelper.IsUtcDateTime(timeOfForecast);
        ValidationHelper.IsUtcDateTime(startTime);
        ValidationHelper.IsUtcDateTime(endTime);
        ValidationHelper.HasNoMillisecond(timeOfForecast);
        ValidationHelper.HasNoMillisecond(startTime);
        ValidationHelper.HasNoMillisecond(endTime);
        // For example, start 00:00, forecast 06:00 and end 12:00 pass, while a forecast at 13:00
        // fails the next check.
        ValidationHelper.IsGreaterOrEqualThan(timeOfForecast, startTime);
        ValidationHelper.IsGreaterOrEqualThan(endTime, timeOfForecast);

        ControlRule = controlRule;
        TimeOfForecast = timeOfForecast;
        StartTime = startTime;
        EndTime = endTime;
        ReduceIntervals = reduceIntervals;
    }

    public ModelControlRuleBase ControlRule { get; }

    public DateTime TimeOfForecast { get; }

    public DateTime StartTime { get; }

    public DateTime EndTime { get; }

    public bool ReduceIntervals { get; }
}
