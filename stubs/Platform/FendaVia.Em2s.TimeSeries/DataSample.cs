// Stand-in for the platform's data sample types: one timed value of a time series with its validity, missing flag and quality.
namespace FendaVia.Em2s.TimeSeries;

/// <summary>Quality reported with a sample.</summary>
public enum DataSampleQuality
{
    Unknown = 0,
}

/// <summary>What every sample exposes, whatever its value type.</summary>
public interface IDataSample
{
    DateTime Time { get; }

    DateTime UpdatedTime { get; }

    bool IsValid { get; }

    bool IsMissing { get; }
}

/// <summary>One value of a time series at a time.</summary>
public class DataSample<T> : IDataSample
{
    public DataSample(DateTime time, T value, bool isValid = true, bool isMissing = false,
        DataSampleQuality quality = DataSampleQuality.Unknown, DateTime? updatedTime = null)
    {
        Time = time;
        Value = value;
        IsValid = isValid;
        IsMissing = isMissing;
        Quality = quality;
        UpdatedTime = updatedTime ?? DateTime.UtcNow;
    }

    public DateTime Time { get; }

    public T Value { get; }

    /// <summary>When the sample was written.</summary>
    public DateTime UpdatedTime { get; }

    public bool IsValid { get; }

    public bool IsMissing { get; }

    public DataSampleQuality Quality { get; }

    public bool IsNotMissing() => !IsMissing;

    public bool IsValidAndNotMissing() => IsValid && !IsMissing;

    /// <summary>The same sample stamped with another time.</summary>
    public DataSample<T> DuplicateWithTime(DateTime time) => new(time, Value, IsValid, IsMissing, Quality, UpdatedTime);
}

public static class DataSampleHelper
{
    /// <summary>A not missing sample with the given validity and quality.</summary>
    public static DataSample<double> CreateRaw(DateTime time, double value, bool isValid, DataSampleQuality quality) =>
        new(time, value, isValid, false, quality);
}

/// <summary>A closed interval [Start, End] of a time series.</summary>
public class IntervalTimeSeriesQuery
{
    public IntervalTimeSeriesQuery(DateTime start, DateTime end)
    {
        Start = start;
        End = end;
    }

    public DateTime Start { get; }

    public DateTime End { get; }
}

/// <summary>Samples to save into one series as observed samples.</summary>
public class TimeSeriesDataSamples<T>
{
    public TimeSeriesDataSamples(TimeSeriesBase<T> timeSeries, IList<DataSample<T>> dataSamples)
    {
        TimeSeries = timeSeries;
        DataSamples = dataSamples;
    }

    public TimeSeriesBase<T> TimeSeries { get; }

    public IList<DataSample<T>> DataSamples { get; }
}
