// Stand-in for the platform's task execution context: what a running task gets from the platform.
using FendaVia.Influx.Execution.TasksManagement;

namespace FendaVia.Influx.Execution;

public interface IInfluxTaskExecutionContext
{
    FendaVia.Em2s.IServiceProvider ServiceProvider { get; }

    IExecutionEntityStore EntityStore { get; }

    IModelExecutionRepository ModelExecutionRepository { get; }

    TaskProgress Progress { get; }

    CancellationToken CancellationToken { get; }

    /// <summary>Time (UTC) the run is started for.</summary>
    DateTime CurrentTime { get; }

    /// <summary>True for the run made right after the scheduler starts.</summary>
    bool IsStartupTask { get; }
}

/// <summary>The context the host builds for each run.</summary>
public class InfluxTaskExecutionContext : IInfluxTaskExecutionContext
{
    public FendaVia.Em2s.IServiceProvider ServiceProvider { get; set; }

    public IExecutionEntityStore EntityStore { get; set; }

    public IModelExecutionRepository ModelExecutionRepository { get; set; }

    public TaskProgress Progress { get; set; }

    public CancellationToken CancellationToken { get; set; }

    public DateTime CurrentTime { get; set; }

    public bool IsStartupTask { get; set; }

    /// <summary>True when a user started the run (host verb), not the scheduler.</summary>
    public bool IsManualExecution { get; set; }

    /// <summary>The user's options of a manual run (null for scheduled runs).</summary>
    public TaskUserParameters UserParameters { get; set; }
}
