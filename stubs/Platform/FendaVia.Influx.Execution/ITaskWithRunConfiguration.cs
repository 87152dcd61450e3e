// Stand-in for the platform's task contracts: a task tied to a run configuration, and how tasks are registered.
using FendaVia.Influx.Entities.Models;
using FendaVia.Influx.Execution.TasksManagement;

namespace FendaVia.Influx.Execution;

/// <summary>A task started by the scheduler (or manually) for one run configuration.</summary>
public interface ITaskWithRunConfiguration
{
    RunConfigurationBase RunConfiguration { get; }

    void Execute(IInfluxTaskExecutionContext context);

    /// <summary>The options a manual run starts from.</summary>
    TaskUserParameters GetUserRunDefaultOptions();
}

/// <summary>Where modules register their periodic tasks.</summary>
public interface ITaskRegistrationService
{
    void RegisterTask(string key, ITaskWithRunConfiguration task, TaskConfiguration configuration);
}

/// <summary>How the scheduler runs one registered task.</summary>
public class TaskConfiguration
{
    public TaskConfiguration(InfluxSchedulerConfiguration scheduler)
    {
        Scheduler = scheduler;
    }

    /// <summary>Gives the period of the runs.</summary>
    public InfluxSchedulerConfiguration Scheduler { get; }

    /// <summary>Run once as the startup task as soon as the scheduler starts.</summary>
    public bool RunImmediatelyAfterStartup { get; set; }

    /// <summary>When false, a run never overlaps another run of the same task.</summary>
    public bool AllowConcurrentExecution { get; set; }

    /// <summary>When false, the periods missed while a run was going are still executed afterwards.</summary>
    public bool SkipNonExecutedPeriodicActions { get; set; }
}
