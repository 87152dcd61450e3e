/*
 * Holds a map link as an id plus the positions of its two end points.
 */
using FendaVia.Em2s;


namespace FendaVia.Influx.Model.Hydraulic.Controllers
{
    public class HydraulicModelLink
    {
        public HydraulicModelLink(string identifier, Location point1, Location point2) {
            ValidationHelper.IsNotNull(identifier, nameof(identifier));
            ValidationHelper.IsNotNull(point1, nameof(point1));
            ValidationHelper.IsNotNull(point2, nameof(point2));

            Id = identifier;
            // Flattened as [lon1, lat1, lon2, lat2], with longitude before latitude in each pair,
            // so point1 always comes first.
            Pos = new[] { point1.Longitude, point1.Latitude, point2.Longitude, point2.Latitude };
        }

        public string Id   { get; }
        public double[] Pos { get; }
    }
}
