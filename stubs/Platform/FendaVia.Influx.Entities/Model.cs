// Stand-in for the platform's model entity: a simulation model with a version and output time series.
namespace FendaVia.Influx.Entities;

using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;

public abstract class Model : InfluxEntity
{
    protected Model()
    {
    }

    /// <summary>Stamp of the model's last save.</summary>
    public string ModelVersion { get; set; }

    /// <summary>The time series a run of this model writes; none by default.</summary>
    public virtual IReadOnlyList<ITimeSeriesBase> GetOutputTimeSeries(IExecutionEntityStore entityStore) => Array.Empty<ITimeSeriesBase>();
}
