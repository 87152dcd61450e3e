// Stand-in for the platform's rain area entity: an area with an attached raw rain series.
namespace FendaVia.Influx;

using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;

public class RainArea : InfluxEntity
{
    /// <summary>Tag of the attached raw rain time series.</summary>
    public const string RawRainTag = "Raw Rain";

    public ScalarTimeSeries GetRawRainTimeSeries() => GetAttachedScalarTimeSeries(RawRainTag);

    /// <summary>True when the parent area is a catchment collection whose rain is stored as one table series.</summary>
    public bool IsParentSavedAsTableTimeseries(IExecutionEntityStore entityStore)
    {
        var parent = Parent ?? (ParentId.HasValue ? entityStore.GetEntityIfExists(ParentId.Value) : null);
        return parent is ModellingCatchmentCollection collection && collection.IsSavedAsTableTimeseries();
    }
}
