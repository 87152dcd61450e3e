/*
 * Turns a map-view time-series configuration into a read-only description of one queryable series:
 * its id and name, sample type, colour model, scale flags and display bounds.
 */
using System;

using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;


namespace FendaVia.Influx.Model.Hydraulic.Controllers
{
  public class HydraulicModelDataQueryCapabilitiesTimeSeries
  {
    public HydraulicModelDataQueryCapabilitiesTimeSeries(HydraulicModelMapViewTimeSeriesConfiguration configuration)
    {
      // The configuration, its time series and its colour scale must all be present, because the
      // fields below read from each.
      ValidationHelper.IsNotNull(configuration, nameof(configuration));
      ValidationHelper.IsNotNull(configuration.TimeSeries, nameof(configuration.TimeSeries));
      ValidationHelper.IsNotNull(configuration.ColorScale, nameof(configuration.ColorScale));

      this.TimeSeriesId = configuration.TimeSeries.Id;
      this.TimeSeriesName = configuration.TimeSeries.Name;
      this.DataSamplesType = configuration.DataSamplesType;
      // The null-forgiving operator only silences the compiler's nullable warning; the colour
      // model itself may still be null.
      this.ColorModel = configuration.ColorScale.ColorIdentifier!;
      this.AutoRange = configuration.AutoRange;
      this.DiscreteScale = configuration.DiscreteScale;

      Quantity timeSeriesQuantity = configuration.TimeSeries.Quantity!;
      // Without a quantity the configured bounds are copied as stored. With one, each bound is
      // converted and formatted into the quantity's display unit, and its numeric value is kept.
      if (timeSeriesQuantity == null) {
        this.Minimum = configuration.Minimum;
        this.Maximum = configuration.Maximum;
      } else {
        this.Minimum = timeSeriesQuantity.ConvertAndFormatToDisplayUnit(configuration.Minimum)!.Value.Value;
        this.Maximum = timeSeriesQuantity.ConvertAndFormatToDisplayUnit(configuration.Maximum)!.Value.Value;
      }
    }

    #region Public properties

    public Guid TimeSeriesId { get; }

    public string TimeSeriesName { get; }

    public DataSamplesTypes DataSamplesType { get; }

    public string? ColorModel { get; }

    public bool DiscreteScale { get; }

    public double Minimum { get; }

    public double Maximum { get; }

    public bool AutoRange { get; }

    #endregion
  }
}
