// Stand-in for the platform's spatial fields: a grid of values (e.g. rain over cells), summed cell by cell.
namespace FendaVia.Em2s.TimeSeries;

/// <summary>Values over the cells of a grid.</summary>
public class SpatialField
{
    public SpatialField(double[] values) => Values = values;

    public double[] Values { get; }
}

public static class SpatialFieldExtensions
{
    /// <summary>The cell by cell sum of the fields.</summary>
    public static SpatialField Sum(this IEnumerable<SpatialField> fields)
    {
        var sum = Array.Empty<double>();
        foreach (var field in fields)
        {
            var next = new double[Math.Max(sum.Length, field.Values.Length)];
            for (var i = 0; i < next.Length; i++)
            {
                next[i] = (i < sum.Length ? sum[i] : 0) + (i < field.Values.Length ? field.Values[i] : 0);
            }

            sum = next;
        }

        return new SpatialField(sum);
    }
}
