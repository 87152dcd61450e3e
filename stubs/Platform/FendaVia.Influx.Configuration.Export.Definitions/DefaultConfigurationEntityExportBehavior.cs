// Stand-in for the platform's column-based export helper: a header row, then one row per entity from the registered value providers.
namespace FendaVia.Influx.Configuration.Export.Definitions;

public class DefaultConfigurationEntityExportBehavior<T>
{
    private readonly List<(string Header, Func<T, string> ValueProvider)> columns = new();

    /// <summary>Adds a column; columns keep registration order.</summary>
    public DefaultConfigurationEntityExportBehavior<T> RegisterExportDefinition(string header, Func<T, string> valueProvider)
    {
        columns.Add((header, valueProvider));
        return this;
    }

    public List<ConfigurationExportLine> Export(IEnumerable<T> entities)
    {
        var lines = new List<ConfigurationExportLine> { new(columns.Select(c => c.Header).ToList()) };
        foreach (var entity in entities)
        {
            lines.Add(new ConfigurationExportLine(columns.Select(c => c.ValueProvider(entity)).ToList()));
        }

        return lines;
    }
}
