// Stand-in for the platform's colour scale entity: the colours a legend interpolates between.
namespace FendaVia.Influx;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

public class ColorScale : EntityBase
{
    [ConfigurationPersistable]
    public string ColorIdentifier { get; set; }

    /// <summary>Colours from the low end to the high end of the scale, as "#RRGGBB".</summary>
    [ConfigurationPersistable]
    public List<string> Colors { get; set; } = new List<string>();
}
