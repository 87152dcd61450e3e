/*
 * Interval query for map data, adding an optional time-series id or name, the sample type and the
 * aggregation to apply.
 */
namespace FendaVia.Influx.Model.Hydraulic.Controllers;

using System;

using FendaVia.Influx.Client;


public class HydraulicModelMapQuery : WebIntervalQuery
{
  #region Constructors

  /// <summary>
  /// Leaves the interval to the base class's parameterless defaults, for callers that set the
  /// properties afterwards.
  /// </summary>
  public HydraulicModelMapQuery() {
  }

  public HydraulicModelMapQuery(DateTime startTime, DateTime endTime) : base(startTime, endTime)
  {
  }

  #endregion

  #region Public properties

  public Guid? TimeSeriesId { get; set; }

  public string? TimeSeriesName { get; set; }

  public DataSamplesTypes DataSamplesType { get; set; }

  public HydraulicModelDataAggregation Aggregation { get; set; }

  #endregion
  }
