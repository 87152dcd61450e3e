/*
 * Holds the inputs for building result-read queries for one hydraulic run: the model, the time
 * window, the forecast time and the run directory. It also holds a list of scalar data sources
 * that callers fill in.
 */
namespace FendaVia.Influx.Model.Hydraulic;

using System;
using System.Collections.Generic;

using FendaVia.Em2s;


public class ReadResultQueryBuilderContext
{
  public ReadResultQueryBuilderContext(HydraulicModel model, DateTime start, DateTime end, DateTime forecastTime, string runDirectory)
  {
    ValidationHelper.IsNotNull(model);
    ValidationHelper.IsNotNullOrWhiteSpace(runDirectory);
    ValidationHelper.IsUtcDateTime(start);
    ValidationHelper.IsUtcDateTime(end);
    ValidationHelper.IsUtcDateTime(forecastTime);
    // The times must be UTC and ordered start ≤ forecastTime ≤ end. For example, start 00:00,
    // forecast 06:00 and end 12:00 pass, while a forecast at 13:00 is rejected.
    ValidationHelper.IsGreaterOrEqualThan(forecastTime, start);
    ValidationHelper.IsGreaterOrEqualThan(end, forecastTime);

    this.Model = model;
    this.Start = start;
    this.End = end;
    this.ForecastTime = forecastTime;
    this.RunDirectory = runDirectory;

    // Starts empty; the property has no setter, but callers add sources to this same list.
    this.ModelScalarSources = new List<HydraulicModelScalarDataSource>();
  }

  public HydraulicModel Model { get; }

  public DateTime Start { get; }

  public DateTime End { get; }

  public DateTime ForecastTime { get; }

  public string RunDirectory { get; }

  public IList<HydraulicModelScalarDataSource> ModelScalarSources { get; }
}
