// Stand-in for the platform's offline simulation: a task replayed step by step over a past period.
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.OfflineSimulation;

public interface IOfflineSimulationExecutionContext : IInfluxTaskExecutionContext
{
    /// <summary>End of the simulated period.</summary>
    DateTime EndTime { get; }

    /// <summary>Start of the simulated period (initialization included).</summary>
    DateTime InitializationStartTime { get; }

    /// <summary>One run over the whole period instead of one run per step.</summary>
    bool SingleStepMode { get; }

    TimeSpan TimeStep { get; }
}

/// <summary>A task that can be replayed offline.</summary>
public interface IOfflineSimulationTask
{
    void ExecuteOffline(IOfflineSimulationExecutionContext context);
}

/// <summary>The offline context the host builds for each step (CurrentTime is the step's time).</summary>
public class OfflineSimulationExecutionContext : InfluxTaskExecutionContext, IOfflineSimulationExecutionContext
{
    public DateTime EndTime { get; set; }

    public DateTime InitializationStartTime { get; set; }

    public bool SingleStepMode { get; set; }

    public TimeSpan TimeStep { get; set; }
}
