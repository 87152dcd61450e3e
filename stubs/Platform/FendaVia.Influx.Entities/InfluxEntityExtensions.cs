// Stand-in for the platform's entity naming helpers.
namespace FendaVia.Influx.Entities;

using FendaVia.Em2s;

public static class InfluxEntityExtensions
{
    /// <summary>The names of the ancestors, root first, then the entity's name, joined with '/'.</summary>
    public static string GetInfluxFullName(this EntityBase entity)
    {
        var names = new List<string>();
        for (EntityBase current = entity; current != null; current = current.Parent)
        {
            names.Insert(0, current.Name);
        }

        return string.Join("/", names);
    }
}
