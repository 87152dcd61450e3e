// Stand-in for the platform's time-series managers and compute dispatcher: saving writes samples into the series objects; computes are only logged.
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;

namespace Lordetro.Em2s.Application.TimeSeries;

public interface ITimeSeriesManager
{
    Task SaveDataSamplesAsync<T>(IReadOnlyCollection<TimeSeriesDataSamples<T>> dataSamples, CancellationToken cancellationToken = default);
}

public interface ITimeSeriesForecastDataManager
{
    Task SaveDataSamplesAsync<T>(IReadOnlyCollection<TimeSeriesForecastDataSamples<T>> dataSamples, CancellationToken cancellationToken = default);
}

/// <summary>Saves observed samples, and forecast samples under their forecast, into their series.</summary>
public class TimeSeriesManager : ITimeSeriesManager, ITimeSeriesForecastDataManager
{
    public Task SaveDataSamplesAsync<T>(IReadOnlyCollection<TimeSeriesDataSamples<T>> dataSamples, CancellationToken cancellationToken = default)
    {
        foreach (var series in dataSamples)
        {
            series.TimeSeries.AddDataSamples(series.DataSamples);
        }

        return Task.CompletedTask;
    }

    public Task SaveDataSamplesAsync<T>(IReadOnlyCollection<TimeSeriesForecastDataSamples<T>> dataSamples, CancellationToken cancellationToken = default)
    {
        foreach (var series in dataSamples)
        {
            series.TimeSeries.AddForecastDataSamples(series.Forecast.Forecast, series.Forecast.DataSamples);
        }

        return Task.CompletedTask;
    }
}

/// <summary>Takes the computes to run after samples were saved.</summary>
public interface IComputeDispatcher : IDisposable
{
    void AppendObservedCompute(DateTime from, DateTime to, IEnumerable<ITimeSeriesBase> timeSeries);

    void AppendForecastCompute(DateTime from, DateTime to, DateTime forecastTime, IEnumerable<ITimeSeriesBase> timeSeries);
}

public interface IComputeDispatcherFactory
{
    IComputeDispatcher Create(string name);
}

/// <summary>Creates dispatchers that write the computes they are handed to a writer (Console.Out by default).</summary>
public class ComputeDispatcherFactory : IComputeDispatcherFactory
{
    private readonly TextWriter writer;

    public ComputeDispatcherFactory(TextWriter writer = null) => this.writer = writer ?? Console.Out;

    public IComputeDispatcher Create(string name) => new ComputeDispatcher(name, writer);

    private sealed class ComputeDispatcher(string name, TextWriter writer) : IComputeDispatcher
    {
        public void AppendObservedCompute(DateTime from, DateTime to, IEnumerable<ITimeSeriesBase> timeSeries) =>
            writer.WriteLine($"[{name}] observed compute {from:O} .. {to:O}: {Names(timeSeries)}");

        public void AppendForecastCompute(DateTime from, DateTime to, DateTime forecastTime, IEnumerable<ITimeSeriesBase> timeSeries) =>
            writer.WriteLine($"[{name}] forecast compute (forecast {forecastTime:O}) {from:O} .. {to:O}: {Names(timeSeries)}");

        public void Dispose()
        {
        }

        private static string Names(IEnumerable<ITimeSeriesBase> timeSeries) => string.Join(", ", timeSeries.Select(ts => ts?.Name));
    }
}
