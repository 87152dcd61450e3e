/*
 * Builds a legend scale for a colour scale from optional bounds, falling back to 0 and 1 when a
 * bound is missing.
 */
using FendaVia.Influx.Spatial;


namespace FendaVia.Influx.Model.Hydraulic.Controllers;

public static class ColorScaleCalculator
  {
  public static RasterImageScale ComputeColorScale(ColorScale colorScale, double? minimum, double? maximum) {
    var colorizer = ColorizerInterpoler.Create(true, false, false, colorScale);
    colorizer.SetRangeValue(minimum ?? 0, maximum ?? 1);
    return colorizer.GetLegendScale();
  }
}
