// Stand-in for the platform's model inputs: series feeding a model, read and resampled to the model's time steps.
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Entities;

/// <summary>What a model input is asked for: a period, and optionally the time step to resample to.</summary>
public class ModelInputDataQuery
{
    public ModelInputDataQuery(DateTime startTime, DateTime endTime)
    {
        StartTime = startTime;
        EndTime = endTime;
    }

    public ModelInputDataQuery(DateTime startTime, DateTime endTime, TimeSpan timeStep, bool forceDataSampleAtStartTime)
        : this(startTime, endTime)
    {
        TimeStep = timeStep;
        ForceDataSampleAtStartTime = forceDataSampleAtStartTime;
    }

    public DateTime StartTime { get; }

    public DateTime EndTime { get; }

    /// <summary>Step to resample to; null gives the samples as stored.</summary>
    public TimeSpan? TimeStep { get; }

    /// <summary>With a time step: give a sample at StartTime even when no sample lies at or before it.</summary>
    public bool ForceDataSampleAtStartTime { get; }

    /// <summary>Values hold from one sample to the next (the only mode of this stand-in).</summary>
    public bool UseDiscreteMode { get; set; }
}

/// <summary>One series of a mixed input.</summary>
public class ModelMixedInputTimeSeries
{
    public TimeSeriesBase TimeSeries
    {
        get => TimeSeriesReference.Instance;
        set => TimeSeriesReference.Instance = value;
    }

    [DataMember(Name = nameof(TimeSeries))]
    [ConfigurationPersistable]
    private EntityReference<TimeSeriesBase> TimeSeriesReference { get; set; } = new();
}

/// <summary>A double input read from the first of its series that has data.</summary>
public abstract class ModelMixedInputDouble
{
    [DataMember]
    [ConfigurationPersistable]
    public List<ModelMixedInputTimeSeries> Inputs { get; set; } = new();

    public IEnumerable<ModelMixedInputTimeSeries> InputCollection => Inputs;

    /// <summary>
    /// The best available samples (observed, then latest forecast) of the first input having some in the period,
    /// the last one before StartTime included. With a time step, one sample per step from StartTime to EndTime:
    /// the latest not missing sample at or before the step (steps before any sample get none, except StartTime
    /// when forced, which takes the first sample's value).
    /// </summary>
    public IEnumerable<DataSample<double>> GetScalarDataSamples(ModelInputDataQuery query)
    {
        var samples = InputCollection.Select(i => i.TimeSeries).OfType<TimeSeriesBase<double>>()
            .Select(ts => ts.GetBestDataSamples(query.StartTime, query.EndTime, true))
            .FirstOrDefault(s => s.Length > 0) ?? Array.Empty<DataSample<double>>();
        if (query.TimeStep is not { } step || step <= TimeSpan.Zero)
        {
            return samples;
        }

        var known = samples.Where(s => s.IsNotMissing()).ToArray();
        var result = new List<DataSample<double>>();
        var index = -1;
        for (var time = query.StartTime; time <= query.EndTime; time += step)
        {
            while (index + 1 < known.Length && known[index + 1].Time <= time)
            {
                index++;
            }

            if (index >= 0)
            {
                result.Add(known[index].DuplicateWithTime(time));
            }
            else if (time == query.StartTime && query.ForceDataSampleAtStartTime && known.Length > 0)
            {
                result.Add(known[0].DuplicateWithTime(time));
            }
        }

        return result;
    }
}
