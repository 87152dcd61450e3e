// Stand-in for the platform's colour legend: spreads a colour scale's colours over a value range.
using System.Globalization;

namespace FendaVia.Influx.Spatial;

/// <summary>A colour legend over [Minimum, Maximum].</summary>
public class RasterImageScale
{
    public double Minimum { get; set; }

    public double Maximum { get; set; }

    /// <summary>Entries by increasing value.</summary>
    public List<RasterImageScaleEntry> Entries { get; set; } = new();
}

/// <summary>A legend entry: the colour ("#RRGGBB") shown for a value.</summary>
public class RasterImageScaleEntry
{
    public double Value { get; set; }

    public string Color { get; set; }
}

/// <summary>Gives colours to values of a range from a <see cref="ColorScale"/>.</summary>
public class ColorizerInterpoler
{
    /// <summary>Legend steps when colours are interpolated (one per tenth of the range).</summary>
    private const int InterpolatedSteps = 10;

    private readonly bool interpolate;
    private readonly bool logarithmic;
    private readonly List<string> colors;
    private double minimum;
    private double maximum = 1;

    private ColorizerInterpoler(bool interpolate, bool logarithmic, List<string> colors)
    {
        this.interpolate = interpolate;
        this.logarithmic = logarithmic;
        this.colors = colors;
    }

    /// <param name="interpolate">Legend entries every tenth of the range, colours blended between the scale's colours; else one entry per colour.</param>
    /// <param name="reverse">Use the scale's colours from last to first.</param>
    /// <param name="logarithmic">Space the legend values geometrically (when the range is positive).</param>
    public static ColorizerInterpoler Create(bool interpolate, bool reverse, bool logarithmic, ColorScale colorScale)
    {
        var colors = new List<string>(colorScale?.Colors ?? new List<string>());
        if (reverse)
        {
            colors.Reverse();
        }

        return new ColorizerInterpoler(interpolate, logarithmic, colors);
    }

    public void SetRangeValue(double minimum, double maximum)
    {
        this.minimum = minimum;
        this.maximum = maximum;
    }

    public RasterImageScale GetLegendScale()
    {
        var scale = new RasterImageScale { Minimum = minimum, Maximum = maximum };
        if (colors.Count == 0)
        {
            return scale;
        }

        var steps = interpolate ? InterpolatedSteps : colors.Count - 1;
        for (var i = 0; i <= steps; i++)
        {
            var fraction = steps == 0 ? 0 : (double)i / steps;
            scale.Entries.Add(new RasterImageScaleEntry { Value = ValueAt(fraction), Color = ColorAt(fraction) });
        }

        return scale;
    }

    private double ValueAt(double fraction) =>
        logarithmic && minimum > 0 && maximum > 0
            ? minimum * Math.Pow(maximum / minimum, fraction)
            : minimum + (maximum - minimum) * fraction;

    private string ColorAt(double fraction)
    {
        var position = fraction * (colors.Count - 1);
        var low = (int)Math.Floor(position);
        var high = Math.Min(low + 1, colors.Count - 1);
        var (r1, g1, b1) = Parse(colors[low]);
        var (r2, g2, b2) = Parse(colors[high]);
        var t = position - low;
        return $"#{Blend(r1, r2, t):X2}{Blend(g1, g2, t):X2}{Blend(b1, b2, t):X2}";
    }

    private static int Blend(int a, int b, double t) => (int)Math.Round(a + (b - a) * t);

    private static (int R, int G, int B) Parse(string color)
    {
        var rgb = int.Parse(color.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        return ((rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF, rgb & 0xFF);
    }
}
