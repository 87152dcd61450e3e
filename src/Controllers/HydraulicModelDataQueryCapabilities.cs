/*
 * Describes what a hydraulic map data query supports: the queryable time series, the allowed
 * aggregations and the longest allowed query interval.
 */
using System;


namespace FendaVia.Influx.Model.Hydraulic.Controllers
{
  public class HydraulicModelDataQueryCapabilities
  {
    #region Public properties

    public HydraulicModelDataQueryCapabilitiesTimeSeries[] TimeSeries { get; set; }

    public HydraulicModelDataAggregationDescription[] SupportedAggregations { get; set; }

    public TimeSpan MaximumQueryInterval { get; set; }

    #endregion
  }
}
