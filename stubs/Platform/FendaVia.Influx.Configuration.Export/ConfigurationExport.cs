// Stand-in for the platform's configuration export: export definitions turn configuration entities into tables, and the manager writes them as CSV files.
using System.Globalization;
using System.Text;
using FendaVia.Em2s;

namespace FendaVia.Influx.Configuration.Export;

/// <summary>One row of an export table.</summary>
public class ConfigurationExportLine
{
    public ConfigurationExportLine(List<string> values)
    {
        Values = values;
    }

    public List<string> Values { get; }
}

/// <summary>One exported table, written to the file <see cref="FileName"/>.</summary>
public class ConfigurationExport
{
    public ConfigurationExport(List<ConfigurationExportLine> lines, string fileName)
    {
        Lines = lines;
        FileName = fileName;
    }

    public List<ConfigurationExportLine> Lines { get; }

    public string FileName { get; }
}

/// <summary>Turns configuration entities into export tables.</summary>
public interface IConfigurationEntityExportDefinition
{
    List<ConfigurationExport> Export(IEnumerable<EntityBase> entities);
}

public interface IConfigurationExportManager
{
    IConfigurationExportManager Register(string fileName, IConfigurationEntityExportDefinition definition);
}

/// <summary>Shared column headers and value formatting of export definitions.</summary>
public static class ConfigurationExportHelper
{
    public static string HeaderName => "Name";

    public static string HeaderGuid => "Guid";

    public static string HeaderParentName => "Parent name";

    public static string GetId(EntityBase entity) => entity.Id.ToString();

    public static string Format(double value) => value.ToString(CultureInfo.InvariantCulture);
}

/// <summary>Keeps the export definitions by file name, in registration order, and writes their exports.</summary>
public class ConfigurationExportManager : IConfigurationExportManager
{
    private readonly List<KeyValuePair<string, IConfigurationEntityExportDefinition>> definitions = new();

    /// <summary>Adds a definition; registering a file name again replaces its definition.</summary>
    public IConfigurationExportManager Register(string fileName, IConfigurationEntityExportDefinition definition)
    {
        var index = definitions.FindIndex(d => d.Key == fileName);
        var entry = new KeyValuePair<string, IConfigurationEntityExportDefinition>(fileName, definition);
        if (index >= 0)
        {
            definitions[index] = entry;
        }
        else
        {
            definitions.Add(entry);
        }

        return this;
    }

    /// <summary>
    /// Runs every definition on <paramref name="entities"/> and writes each export as a comma-separated file
    /// in <paramref name="folder"/>, named by its FileName (".csv" added when it has no extension).
    /// Returns the written paths.
    /// </summary>
    public IReadOnlyList<string> WriteAll(IEnumerable<EntityBase> entities, string folder)
    {
        Directory.CreateDirectory(folder);
        var entityList = entities.ToList();
        var paths = new List<string>();
        foreach (var definition in definitions)
        {
            foreach (var export in definition.Value.Export(entityList))
            {
                var fileName = Path.HasExtension(export.FileName) ? export.FileName : export.FileName + ".csv";
                var path = Path.Combine(folder, fileName);
                var text = new StringBuilder();
                foreach (var line in export.Lines)
                {
                    text.Append(string.Join(",", line.Values.Select(Quote))).Append("\r\n");
                }

                File.WriteAllText(path, text.ToString());
                paths.Add(path);
            }
        }

        return paths;
    }

    private static string Quote(string value)
    {
        value ??= string.Empty;
        return value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0
            ? "\"" + value.Replace("\"", "\"\"") + "\""
            : value;
    }
}
