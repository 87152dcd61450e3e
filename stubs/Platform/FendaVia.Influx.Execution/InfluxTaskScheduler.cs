// Stand-in for the platform's task scheduler: keeps the registered tasks and runs them periodically in the background.
namespace FendaVia.Influx.Execution;

/// <summary>
/// Runs each registered task: once right after start when RunImmediatelyAfterStartup (as the startup task), then at
/// every multiple of its scheduler period (UTC). Without AllowConcurrentExecution a run never overlaps the previous
/// one; the periods that passed meanwhile are then run late, or skipped when SkipNonExecutedPeriodicActions.
/// Failures of scheduled runs are printed, not thrown.
/// </summary>
public sealed class InfluxTaskScheduler : ITaskRegistrationService
{
    private readonly Dictionary<string, (ITaskWithRunConfiguration Task, TaskConfiguration Configuration)> tasks = new();

    /// <summary>Registers a task; a key used twice is an error.</summary>
    public void RegisterTask(string key, ITaskWithRunConfiguration task, TaskConfiguration configuration) =>
        tasks.Add(key, (task, configuration));

    /// <summary>
    /// Starts the background runs and returns at once; the returned task ends when <paramref name="cancellationToken"/>
    /// stops the scheduling. <paramref name="contextFactory"/> builds the context of a run from the task key, the run's
    /// time (UTC) and whether it is the startup run.
    /// </summary>
    public Task Start(Func<string, DateTime, bool, IInfluxTaskExecutionContext> contextFactory,
        CancellationToken cancellationToken)
    {
        var loops = tasks.Select(entry =>
            Task.Run(() => ScheduleAsync(entry.Key, entry.Value.Task, entry.Value.Configuration, contextFactory,
                cancellationToken)));
        return Task.WhenAll(loops.ToArray());
    }

    private static async Task ScheduleAsync(string key, ITaskWithRunConfiguration task, TaskConfiguration configuration,
        Func<string, DateTime, bool, IInfluxTaskExecutionContext> contextFactory, CancellationToken cancellationToken)
    {
        var period = configuration.Scheduler?.Period?.TimeSpan ?? TimeSpan.Zero;
        var next = period > TimeSpan.Zero ? NextBoundary(DateTime.UtcNow, period) : DateTime.MaxValue;

        if (configuration.RunImmediatelyAfterStartup)
        {
            await TriggerAsync(key, task, configuration, contextFactory, UtcNowInSeconds(), true, cancellationToken);
        }

        if (period <= TimeSpan.Zero)
        {
            return;
        }

        while (!cancellationToken.IsCancellationRequested)
        {
            var delay = next - DateTime.UtcNow;
            if (delay > TimeSpan.Zero)
            {
                try
                {
                    await Task.Delay(delay, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
            }

            await TriggerAsync(key, task, configuration, contextFactory, next, false, cancellationToken);
            next += period;
            if (configuration.SkipNonExecutedPeriodicActions)
            {
                while (next <= DateTime.UtcNow)
                {
                    next += period;
                }
            }
        }
    }

    // Waits for the run unless concurrent runs are allowed.
    private static Task TriggerAsync(string key, ITaskWithRunConfiguration task, TaskConfiguration configuration,
        Func<string, DateTime, bool, IInfluxTaskExecutionContext> contextFactory, DateTime time, bool isStartupTask,
        CancellationToken cancellationToken)
    {
        if (cancellationToken.IsCancellationRequested)
        {
            return Task.CompletedTask;
        }

        var run = Task.Run(() => Execute(key, task, contextFactory, time, isStartupTask));
        return configuration.AllowConcurrentExecution ? Task.CompletedTask : run;
    }

    private static void Execute(string key, ITaskWithRunConfiguration task,
        Func<string, DateTime, bool, IInfluxTaskExecutionContext> contextFactory, DateTime time, bool isStartupTask)
    {
        var started = DateTime.UtcNow;
        Console.WriteLine($"Task '{key}': run for {time:o}{(isStartupTask ? " (startup)" : string.Empty)} started");
        try
        {
            task.Execute(contextFactory(key, time, isStartupTask));
            Console.WriteLine($"Task '{key}': run for {time:o} succeeded in {(DateTime.UtcNow - started).TotalSeconds:0.#} s");
        }
        catch (OperationCanceledException)
        {
            Console.WriteLine($"Task '{key}': run for {time:o} cancelled");
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine($"Task '{key}': run for {time:o} failed: {ex}");
        }
    }

    private static DateTime NextBoundary(DateTime now, TimeSpan period) =>
        new DateTime((now.Ticks / period.Ticks + 1) * period.Ticks, DateTimeKind.Utc);

    private static DateTime UtcNowInSeconds()
    {
        var now = DateTime.UtcNow;
        return new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
    }
}
