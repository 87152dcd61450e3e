// Stand-in for the platform's forecast data: a forecast (made at a time) and the samples it gives a series.
namespace FendaVia.Em2s.TimeSeries.ForecastData;

/// <summary>A forecast, identified by the time it was made.</summary>
public class Forecast
{
    public Forecast(DateTime time) => Time = time;

    public DateTime Time { get; }
}

/// <summary>A sample of a forecast; it arrived when it was written.</summary>
public class ForecastDataSample<T> : DataSample<T>
{
    public ForecastDataSample(DataSample<T> sample, Forecast forecast)
        : base(sample.Time, sample.Value, sample.IsValid, sample.IsMissing, sample.Quality, sample.UpdatedTime)
    {
        Forecast = forecast;
    }

    public Forecast Forecast { get; }

    public DateTime ArrivalTime => UpdatedTime;
}

/// <summary>The samples of one forecast.</summary>
public class ForecastDataSamples<T>
{
    public ForecastDataSamples(Forecast forecast, IList<DataSample<T>> dataSamples)
    {
        Forecast = forecast;
        DataSamples = dataSamples;
    }

    public Forecast Forecast { get; }

    public IList<DataSample<T>> DataSamples { get; }
}

/// <summary>Forecast samples to save into one series.</summary>
public class TimeSeriesForecastDataSamples<T>
{
    public TimeSeriesForecastDataSamples(TimeSeriesBase<T> timeSeries, ForecastDataSamples<T> forecast)
    {
        TimeSeries = timeSeries;
        Forecast = forecast;
    }

    public TimeSeriesBase<T> TimeSeries { get; }

    public ForecastDataSamples<T> Forecast { get; }
}
