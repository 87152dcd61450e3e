/*
 * Pairs a rain boundary configuration with the inherited time window. The rain converter reads
 * only StartTime and EndTime from it and never reads TimeStep.
 */
namespace FendaVia.Influx.Model.Hydraulic.Execution;

using System;

public class ConvertRainBoundaryContext : ConvertBoundaryContext
{
    public ConvertRainBoundaryContext(RainBoundaryConfiguration configuration, DateTime start, DateTime end, TimeSpan timeStep)
        : base(start, end, timeStep)
    {
        ValidationHelper.IsNotNull(configuration);

        Configuration = configuration;
    }

    public RainBoundaryConfiguration Configuration { get; set; }
}
