/*
 * Holds the result of a map query: time steps, per-link data, an optional colour scale and
 * optional value bounds.
 */
using System;

using FendaVia.Influx.Client;
using FendaVia.Influx.Spatial;


namespace FendaVia.Influx.Model.Hydraulic.Controllers
{
  public class HydraulicModelMapData
  {
    /// <summary>
    /// Both arrays start empty, so readers see empty arrays rather than null when they are never
    /// assigned.
    /// </summary>
    public HydraulicModelTimeStep[] TimeSteps { get; set; } =  Array.Empty<HydraulicModelTimeStep>();

    public HydraulicModelMapLinkData[] Links { get; set; } =  Array.Empty<HydraulicModelMapLinkData>();

    public RasterImageScale? ColorScale { get; set; }

    public double? MinimumValue { get; set; }
    public double? MaximumValue { get; set; }
  }
}
