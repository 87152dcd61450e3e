/*
 * Carries what persisting a hydraulic run needs: the current time, the forecast time, the model
 * name, and optional lists of scalar and table-field time-series values.
 */
#nullable enable

using System;
using System.Collections.Generic;

using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Model.Hydraulic.Execution;

public class HydraulicRunPersistenceQuery
{
    public DateTime CurrentTime { get; set; }

    public DateTime TimeOfForecast { get; set; }

    public string? ModelName { get; set; }

    public IList<TimeSeriesTimeValues<double>>? ScalarTimeSeriesTimeValues { get; set; }

    public IList<TimeSeriesTimeValues<TableField>>? KeyValueTimeSeriesTimeValues { get; set; }
}
