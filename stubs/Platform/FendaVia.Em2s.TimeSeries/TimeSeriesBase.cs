// Stand-in for the platform's time-series store: each series entity keeps its own observed samples and forecasts in memory.
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries.ForecastData;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FendaVia.Em2s.TimeSeries;

/// <summary>Marker of a time series, whatever its value type.</summary>
public interface ITimeSeriesBase
{
    string Name { get; }
}

/// <summary>A time series entity; its source says where its samples come from.</summary>
public abstract class TimeSeriesBase : EntityBase, ITimeSeriesBase
{
    private TimeSeriesSource source;

    /// <summary>Assigning a source makes this series the source's series.</summary>
    [DataMember]
    [ConfigurationPersistable]
    public TimeSeriesSource Source
    {
        get => source;
        set
        {
            source = value;
            value?.Attach(this);
        }
    }

    protected override void OnValidate(IObjectValidationContext context)
    {
        base.OnValidate(context);
        Source?.Validate(context);
    }

    protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
    {
        base.OnValidate(context);
        Source?.Validate(context);
    }

    internal abstract JToken SamplesToJson(JsonSerializer serializer);

    internal abstract void AddSamplesFromJson(JToken json, JsonSerializer serializer);
}

/// <summary>
/// A time series of <typeparamref name="T"/>: observed samples sorted by time (a later save replaces a sample at the
/// same time) and forecasts, each a forecast time with its own samples.
/// </summary>
public abstract class TimeSeriesBase<T> : TimeSeriesBase
{
    private readonly object gate = new();
    private readonly SortedList<DateTime, DataSample<T>> observed = new();
    private readonly SortedList<DateTime, SortedList<DateTime, ForecastDataSample<T>>> forecasts = new();

    public Quantity Quantity
    {
        get => QuantityReference.Instance;
        set => QuantityReference.Instance = value;
    }

    public Guid? QuantityId => QuantityReference.Id;

    [DataMember(Name = nameof(Quantity))]
    [ConfigurationPersistable]
    private EntityReference<Quantity> QuantityReference { get; set; } = new();

    public void AddObservedSample(DateTime time, T value) => AddDataSamples(new[] { new DataSample<T>(time, value) });

    /// <summary>Adds observed samples; each replaces a sample already at its time.</summary>
    public void AddDataSamples(IEnumerable<DataSample<T>> samples)
    {
        lock (gate)
        {
            foreach (var sample in samples)
            {
                observed[sample.Time] = sample;
            }
        }
    }

    /// <summary>Adds samples to the forecast made at <paramref name="forecast"/>'s time.</summary>
    public void AddForecastDataSamples(Forecast forecast, IEnumerable<DataSample<T>> samples)
    {
        lock (gate)
        {
            if (!forecasts.TryGetValue(forecast.Time, out var forecastSamples))
            {
                forecasts[forecast.Time] = forecastSamples = new SortedList<DateTime, ForecastDataSample<T>>();
            }

            foreach (var sample in samples)
            {
                forecastSamples[sample.Time] = new ForecastDataSample<T>(sample, forecast);
            }
        }
    }

    /// <summary>Observed samples in [start, end], and the last one before start when asked.</summary>
    public DataSample<T>[] GetDataSamples(DateTime start, DateTime end, bool includePreviousSample)
    {
        lock (gate)
        {
            return Select(observed.Values, start, end, includePreviousSample, false);
        }
    }

    public DataSample<T>[] GetDataSamples(IntervalTimeSeriesQuery query) => GetDataSamples(query.Start, query.End, false);

    /// <summary>
    /// Observed samples, then, after the last observed one, the samples of the latest forecast; those in
    /// [start, end], and the neighbour just before start / just after end when asked.
    /// </summary>
    public DataSample<T>[] GetBestDataSamples(DateTime start, DateTime end, bool includePreviousSample = false, bool includeNextSample = false)
    {
        lock (gate)
        {
            var best = new List<DataSample<T>>(observed.Values);
            if (forecasts.Count > 0)
            {
                var lastObserved = observed.Count > 0 ? observed.Keys[^1] : DateTime.MinValue;
                best.AddRange(forecasts.Values[^1].Values.Where(s => s.Time > lastObserved));
            }

            return Select(best, start, end, includePreviousSample, includeNextSample);
        }
    }

    /// <summary>Samples in [start, end] of the latest forecast made at or before <paramref name="atTime"/>.</summary>
    public DataSample<T>[] GetLastForecastDataSamples(DateTime start, DateTime end, DateTime atTime)
    {
        lock (gate)
        {
            var forecast = forecasts.LastOrDefault(f => f.Key <= atTime).Value;
            return forecast is null ? Array.Empty<DataSample<T>>() : Select(forecast.Values, start, end, false, false);
        }
    }

    /// <summary>The latest valid, not missing observed sample at or before <paramref name="time"/>, or null.</summary>
    public DataSample<T> GetValidDataSample(DateTime time)
    {
        lock (gate)
        {
            return observed.Values.LastOrDefault(s => s.Time <= time && s.IsValidAndNotMissing());
        }
    }

    private static DataSample<T>[] Select(IEnumerable<DataSample<T>> sorted, DateTime start, DateTime end, bool previous, bool next)
    {
        var result = new List<DataSample<T>>();
        DataSample<T> before = null;
        foreach (var sample in sorted)
        {
            if (sample.Time < start)
            {
                before = sample;
            }
            else if (sample.Time <= end)
            {
                result.Add(sample);
            }
            else
            {
                if (next)
                {
                    result.Add(sample);
                }

                break;
            }
        }

        if (previous && before != null)
        {
            result.Insert(0, before);
        }

        return result.ToArray();
    }

    internal override JToken SamplesToJson(JsonSerializer serializer)
    {
        lock (gate)
        {
            var content = new SamplesContent
            {
                Observed = observed.Values.Select(SampleContent.From).ToList(),
                Forecasts = forecasts.Select(f => new ForecastContent { Time = f.Key, Samples = f.Value.Values.Select(SampleContent.From).ToList() }).ToList(),
            };
            return JToken.FromObject(content, serializer);
        }
    }

    internal override void AddSamplesFromJson(JToken json, JsonSerializer serializer)
    {
        var content = json.ToObject<SamplesContent>(serializer);
        AddDataSamples(content.Observed.Select(s => s.ToSample()));
        foreach (var forecast in content.Forecasts)
        {
            AddForecastDataSamples(new Forecast(ToUtc(forecast.Time)), forecast.Samples.Select(s => s.ToSample()));
        }
    }

    private sealed class SamplesContent
    {
        public List<SampleContent> Observed { get; set; } = new();

        public List<ForecastContent> Forecasts { get; set; } = new();
    }

    private sealed class ForecastContent
    {
        public DateTime Time { get; set; }

        public List<SampleContent> Samples { get; set; } = new();
    }

    private sealed class SampleContent
    {
        public DateTime Time { get; set; }

        public T Value { get; set; }

        public bool IsValid { get; set; } = true;

        public bool IsMissing { get; set; }

        public DataSampleQuality Quality { get; set; }

        public DateTime? UpdatedTime { get; set; }

        public static SampleContent From(DataSample<T> sample) => new()
        {
            Time = sample.Time, Value = sample.Value, IsValid = sample.IsValid, IsMissing = sample.IsMissing,
            Quality = sample.Quality, UpdatedTime = sample.UpdatedTime,
        };

        public DataSample<T> ToSample() => new(ToUtc(Time), Value, IsValid, IsMissing, Quality, UpdatedTime);
    }

    private static DateTime ToUtc(DateTime time) =>
        time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc);
}

/// <summary>A series of double values.</summary>
public class ScalarTimeSeries : TimeSeriesBase<double>
{
}

/// <summary>A series whose values are key/value tables.</summary>
public class KeyValueTableTimeSeries : TimeSeriesBase<TableField>
{
    public TableField CreateTableField() => new();
}

/// <summary>A reference to a scalar series, resolved like any entity reference.</summary>
public class ScalarTimeSeriesReference : EntityReference<ScalarTimeSeries>
{
    public ScalarTimeSeriesReference()
    {
    }

    public ScalarTimeSeriesReference(bool isOwned)
        : base(isOwned)
    {
    }
}
