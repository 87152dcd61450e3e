// Stand-in for the platform's GeoJSON geometries: serialised by Newtonsoft as GeoJSON, positions as [longitude, latitude].
using Newtonsoft.Json;

namespace FendaVia.Influx.Spatial.GeoJson;

/// <summary>A GeoJSON geometry.</summary>
public abstract class GeoJsonGeometry
{
    [JsonProperty("type")]
    public abstract string Type { get; }
}

/// <summary>{"type":"MultiLineString","coordinates":[[[lon,lat],...],...]}.</summary>
public class GeoJsonMultiLineString : GeoJsonGeometry
{
    public GeoJsonMultiLineString(List<LineGeometry> lines) => Lines = lines;

    public override string Type => "MultiLineString";

    [JsonIgnore]
    public List<LineGeometry> Lines { get; }

    [JsonProperty("coordinates")]
    public double[][][] Coordinates =>
        Lines.Select(l => l.Points.Select(p => new[] { p.Longitude, p.Latitude }).ToArray()).ToArray();
}

/// <summary>A line through points.</summary>
public class LineGeometry
{
    public LineGeometry(Location[] points) => Points = points;

    public Location[] Points { get; }
}
