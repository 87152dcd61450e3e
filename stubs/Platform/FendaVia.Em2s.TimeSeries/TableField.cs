// Stand-in for the platform's key/value table values: one row per key, column 0 the key and column 1 the value.
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FendaVia.Em2s.TimeSeries;

/// <summary>A table of rows keyed by string; serialised as a JSON object {key: value}.</summary>
[JsonConverter(typeof(TableFieldJsonConverter))]
public class TableField
{
    private readonly OrderedDictionary<string, TableFieldRow> rows = new();

    public IEnumerable<TableFieldRow> Rows => rows.Values;

    /// <summary>Adds the row of <paramref name="key"/>, replacing the one it had.</summary>
    public void AddRow(string key, double value) => rows[key] = new TableFieldRow(key, value);

    /// <summary>The row of <paramref name="key"/>, or null.</summary>
    public TableFieldRow GetRowFromKey(string key) => rows.GetValueOrDefault(key);
}

/// <summary>One row: column 0 holds the key, column 1 the value.</summary>
public class TableFieldRow
{
    internal TableFieldRow(string key, double value)
    {
        Key = key;
        ColumnRawData = new object[] { key, value };
    }

    public string Key { get; }

    public object[] ColumnRawData { get; }

    public object this[int index] => ColumnRawData[index];

    public double? GetDouble(int index) =>
        ColumnRawData[index] is null ? null : Convert.ToDouble(ColumnRawData[index], CultureInfo.InvariantCulture);
}

internal sealed class TableFieldJsonConverter : JsonConverter<TableField>
{
    public override void WriteJson(JsonWriter writer, TableField value, JsonSerializer serializer)
    {
        writer.WriteStartObject();
        foreach (var row in value.Rows)
        {
            writer.WritePropertyName(row.Key);
            writer.WriteValue(row.GetDouble(1));
        }

        writer.WriteEndObject();
    }

    public override TableField ReadJson(JsonReader reader, Type objectType, TableField existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            return null;
        }

        var table = new TableField();
        foreach (var property in JObject.Load(reader).Properties())
        {
            table.AddRow(property.Name, property.Value.Value<double>());
        }

        return table;
    }
}
