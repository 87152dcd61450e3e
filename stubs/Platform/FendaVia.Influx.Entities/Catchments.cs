// Stand-in for the platform's catchment entities: single catchments, their collections, and rain-modelled collections.
namespace FendaVia.Influx.Entities;

using FendaVia.Em2s.Configuration;

public class Catchment : InfluxEntity
{
}

/// <summary>A group of catchments (its children).</summary>
public class CatchmentCollection : InfluxEntity
{
}

/// <summary>A rain area grouping modelled catchments (its children).</summary>
public class ModellingCatchmentCollection : RainArea
{
    /// <summary>True when the rain of all children is stored in one key/value table series (attached as "Raw Rain").</summary>
    [ConfigurationPersistable]
    public bool SavedAsTableTimeseries { get; set; }

    public bool IsSavedAsTableTimeseries() => SavedAsTableTimeseries;
}
