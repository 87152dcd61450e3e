// Stand-in for the platform's performance time series: series receiving the duration of each run phase.
using System.Diagnostics;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Execution;

/// <summary>Source of a series filled with execution durations (seconds).</summary>
public class PerformanceTimeSeriesDataSource : TimeSeriesSource<double>
{
}

public static class PerformanceTimeSeriesExtensions
{
    /// <summary>
    /// Makes sure the reference holds a performance series named <paramref name="name"/>: creates one when the
    /// reference is empty, otherwise names the existing series if it has no name and gives it a performance source if
    /// it has none.
    /// </summary>
    public static void CreatePerformanceTimeSeries(this ScalarTimeSeriesReference reference, string name)
    {
        var series = reference.Instance;
        if (series == null)
        {
            reference.Instance = new ScalarTimeSeries
            {
                Id = Guid.NewGuid(),
                Name = name,
                Source = new PerformanceTimeSeriesDataSource()
            };
            return;
        }

        if (string.IsNullOrEmpty(series.Name))
        {
            series.Name = name;
        }

        series.Source ??= new PerformanceTimeSeriesDataSource();
    }
}

/// <summary>Times a run phase; SaveExecutionTime writes the elapsed seconds into the series.</summary>
public sealed class PerformanceTimeSeriesScope : IDisposable
{
    private readonly ScalarTimeSeries timeSeries;
    private readonly string logId;
    private readonly Stopwatch stopwatch = Stopwatch.StartNew();

    public PerformanceTimeSeriesScope(ScalarTimeSeries timeSeries, string logId)
    {
        this.timeSeries = timeSeries;
        this.logId = logId;
    }

    /// <summary>Adds the elapsed seconds as an observed sample at the current UTC time (to the second).</summary>
    public void SaveExecutionTime()
    {
        var seconds = stopwatch.Elapsed.TotalSeconds;
        var now = DateTime.UtcNow;
        var time = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
        Trace.TraceInformation($"{logId}: {timeSeries?.Name} took {seconds:0.###} s");
        timeSeries?.AddObservedSample(time, seconds);
    }

    public void Dispose() => stopwatch.Stop();
}
