/*
 * Holds the series read back from a hydraulic model run: one list of double-valued series and one
 * of TableField-valued series, both created empty and never replaced.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;
using System.Collections.Generic;

namespace FendaVia.Influx.Model.Hydraulic.Execution;

public class HydraulicModelRunResult
{
    public HydraulicModelRunResult()
    {
        ScalarTimeSeriesTimeValues = new List<TimeSeriesTimeValues<double>>();
        KeyValueTimeSeriesTimeValues = new List<TimeSeriesTimeValues<TableField>>();
    }

    public IList<TimeSeriesTimeValues<double>> ScalarTimeSeriesTimeValues { get; }

    public IList<TimeSeriesTimeValues<TableField>> KeyValueTimeSeriesTimeValues { get; }
}
