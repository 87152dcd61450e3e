// Stand-in for the platform's run configuration entities: what a scheduled model run is configured with.
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using FendaVia.Influx.OfflineSimulation;

namespace FendaVia.Influx.Entities.Models;

/// <summary>Base of the run configurations: scheduling, run window and the tasks that execute the run.</summary>
public abstract class RunConfigurationBase : InfluxEntity
{
    protected RunConfigurationBase()
    {
        Forecast = new ForecastConfiguration();
    }

    /// <summary>Services of the running host; set by the host once its container is built.</summary>
    public static FendaVia.Em2s.IServiceProvider ServiceProvider { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    public InfluxSchedulerConfiguration InfluxScheduler { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    public TimeSpan Hindcast { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    public ForecastConfiguration Forecast { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    public TimeSpan Timeout { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    public TimeSpan RunHistoryToKeep { get; set; }

    public T GetService<T>() => ServiceProvider.GetService<T>();

    public abstract ITaskWithRunConfiguration CreateAssociatedTask();

    public abstract IOfflineSimulationTask CreateAssociatedOfflineTask();

    /// <summary>The series the runs of this configuration write.</summary>
    public virtual IReadOnlyList<ITimeSeriesBase> GetOutputTimeSeries(IExecutionEntityStore entityStore) =>
        Array.Empty<ITimeSeriesBase>();
}

/// <summary>When runs are scheduled.</summary>
public class InfluxSchedulerConfiguration
{
    /// <summary>Time between two runs; runs fall on multiples of it.</summary>
    public PeriodSpan Period { get; set; }

    public bool Enable { get; set; }
}

/// <summary>Forecast length of the runs.</summary>
public class ForecastConfiguration
{
    /// <summary>Forecast length used for every time of forecast.</summary>
    public TimeSpan Duration { get; set; }

    public TimeSpan GetForecast(DateTime time) => Duration;
}
