/*
 * Pairs a network link's id and data values with the coordinates of its end nodes, read from the
 * link's upstream and downstream nodes.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Client;


namespace FendaVia.Influx.Model.Hydraulic.Controllers
{
  public class HydraulicModelMapLinkData
  {
    public HydraulicModelMapLinkData(Link link, ClientFormattedDoubleValue[] data)
    {
      ValidationHelper.IsNotNull(link, nameof(link));
      ValidationHelper.IsNotNull(data, nameof(data));

      this.Id = link.Id;
      this.Data = data;
      // Order is upstream longitude, upstream latitude, downstream longitude, downstream latitude.
      // Any consumer that draws the link relies on this order, and on the upstream end coming
      // first.
      this.Coords = new[]
                      {
                        link.UpstreamNode.Location.Longitude, link.UpstreamNode.Location.Latitude,
                        link.DownstreamNode.Location.Longitude, link.DownstreamNode.Location.Latitude
                      };
    }

    #region Public properties

    public string Id { get; }

    public double[] Coords { get; }

    public ClientFormattedDoubleValue[] Data { get; }

    #endregion
  }
}
