/*
 * Holds the time window and step that the flow, level and rain conversion contexts share. The
 * constructor runs ValidationHelper checks on both bounds and on their order, and stores TimeStep
 * as given.
 */
namespace FendaVia.Influx.Model.Hydraulic.Execution;

using System;

using Entities;
using TimeSeries;

public abstract class ConvertBoundaryContext
{
    protected ConvertBoundaryContext(DateTime start, DateTime end, TimeSpan timeStep)
    {
        ValidationHelper.IsUtcDateTime(start);
        ValidationHelper.IsUtcDateTime(end);
        ValidationHelper.IsGreaterOrEqualThan(end, start);

        StartTime = start;
        EndTime = end;
        TimeStep = timeStep;
    }

    public DateTime StartTime { get; }
    public DateTime EndTime { get; }
    public TimeSpan TimeStep { get; }
}
