/*
 * Pairs a flow boundary configuration with the inherited time window. The converter reads it for
 * both the time series and the catchment flow conversions, and checks the configuration only at
 * construction.
 */
namespace FendaVia.Influx.Model.Hydraulic.Execution;

using System;

public class ConvertFlowBoundaryContext : ConvertBoundaryContext
{
    public ConvertFlowBoundaryContext(FlowBoundaryConfiguration configuration, DateTime start, DateTime end, TimeSpan timeStep)
        : base(start, end, timeStep)
    {
        ValidationHelper.IsNotNull(configuration);

        Configuration = configuration;
    }

    public FlowBoundaryConfiguration Configuration { get; set; }
}
