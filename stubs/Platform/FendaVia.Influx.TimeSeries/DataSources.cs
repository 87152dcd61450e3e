// Stand-in for the platform's Influx model data sources: the sources of series that model runs fill.
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries;

/// <summary>Marks a source filled by a model.</summary>
public interface IModelDataSource
{
}

/// <summary>Source of a scalar series filled by a model run.</summary>
public class ModelScalarDataSource : TimeSeriesSource<double>
{
}

/// <summary>Source of a table series filled by a model run.</summary>
public class ModelTableDataSource : TimeSeriesSource<TableField>
{
}
