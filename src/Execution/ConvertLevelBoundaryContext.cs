/*
 * Pairs a level boundary configuration with the inherited time window for ConvertLevelBoundaries,
 * which samples each configured series at the context's step.
 */
namespace FendaVia.Influx.Model.Hydraulic.Execution;

using System;

public class ConvertLevelBoundaryContext : ConvertBoundaryContext
{
    public ConvertLevelBoundaryContext(LevelBoundaryConfiguration configuration, DateTime start, DateTime end, TimeSpan timeStep)
        : base(start, end, timeStep)
    {
        ValidationHelper.IsNotNull(configuration);

        Configuration = configuration;
    }

    public LevelBoundaryConfiguration Configuration { get; set; }
}
