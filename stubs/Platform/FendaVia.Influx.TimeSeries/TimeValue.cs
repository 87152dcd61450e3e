// Stand-in for the platform's Influx time values: plain (time, value) pairs bound for a series, and the helpers around them.
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries;

/// <summary>A value at a time, or a missing value.</summary>
public class TimeValue<T>
{
    private TimeValue(DateTime time, T value, bool isMissing)
    {
        Time = time;
        Value = value;
        IsMissing = isMissing;
    }

    public DateTime Time { get; }

    public T Value { get; }

    public bool IsMissing { get; }

    public static TimeValue<T> Create(DateTime time, T value) => new(time, value, false);

    public static TimeValue<TOther> CreateMissing<TOther>(DateTime time) => new TimeValue<TOther>(time, default, true);

    /// <summary>A valid sample, missing when this value is.</summary>
    public DataSample<T> ToDataSample() => new(Time, Value, isMissing: IsMissing);
}

/// <summary>Time values bound for one series.</summary>
public class TimeSeriesTimeValues<T>
{
    public TimeSeriesTimeValues(TimeSeriesBase<T> timeSeries, IList<TimeValue<T>> timeValues)
    {
        TimeSeries = timeSeries;
        TimeValues = timeValues;
    }

    public TimeSeriesBase<T> TimeSeries { get; }

    public IList<TimeValue<T>> TimeValues { get; }
}

public static class InfluxDataSampleHelper
{
    public static DataSample<double> CreateRaw(DateTime time, double value, bool isValid, DataSampleQuality quality) =>
        DataSampleHelper.CreateRaw(time, value, isValid, quality);
}

public enum TimeSeriesExtensionQueryFlags
{
    None = 0,
}

public static class TimeSeriesQueryExtensions
{
    /// <summary>The observed samples in [start, end] (see <see cref="TimeSeriesBase{T}.GetDataSamples(DateTime, DateTime, bool)"/>).</summary>
    public static DataSample<T>[] GetDataSamples<T>(this TimeSeriesBase<T> timeSeries, DateTime start, DateTime end,
        bool includePreviousSample, TimeSeriesExtensionQueryFlags flags) =>
        timeSeries.GetDataSamples(start, end, includePreviousSample);
}
