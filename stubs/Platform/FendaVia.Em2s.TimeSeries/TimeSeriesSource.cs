// Stand-in for the platform's time-series sources: what feeds a series (model results, performance figures, ...).
namespace FendaVia.Em2s.TimeSeries;

/// <summary>The source of a series; set on <see cref="TimeSeriesBase.Source"/>.</summary>
public abstract class TimeSeriesSource
{
    public virtual void Validate(IObjectValidationContext context)
    {
    }

    public virtual void Validate(IConfigurationVersionObjectValidationContext context)
    {
    }

    internal abstract void Attach(TimeSeriesBase timeSeries);
}

/// <summary>A source of a series of <typeparamref name="T"/>.</summary>
public abstract class TimeSeriesSource<T> : TimeSeriesSource
{
    /// <summary>The series this source was assigned to.</summary>
    public TimeSeriesBase<T> TimeSeries { get; private set; }

    internal override void Attach(TimeSeriesBase timeSeries) => TimeSeries = timeSeries as TimeSeriesBase<T>;
}
