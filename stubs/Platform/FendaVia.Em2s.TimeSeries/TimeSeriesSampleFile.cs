// Stand-in for the platform's sample persistence: writes each series' observed and forecast samples to a JSON file per series id.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Saves and loads series samples as JSON, one file "{series id}.json" per series:
/// {"Observed":[{"Time","Value","IsValid","IsMissing","Quality","UpdatedTime"}],"Forecasts":[{"Time","Samples":[...]}]}.
/// A table value is written as {key: value}.
/// </summary>
public static class TimeSeriesSampleFile
{
    private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
    {
        DateTimeZoneHandling = DateTimeZoneHandling.Utc,
        Formatting = Formatting.Indented,
    });

    /// <summary>Writes the samples of every series into <paramref name="folder"/>.</summary>
    public static void Save(string folder, IEnumerable<TimeSeriesBase> timeSeries)
    {
        Directory.CreateDirectory(folder);
        foreach (var series in timeSeries)
        {
            File.WriteAllText(PathOf(folder, series), ToJson(series).ToString(Formatting.Indented));
        }
    }

    /// <summary>Adds to each series the samples of its file in <paramref name="folder"/>, if it has one.</summary>
    public static void Load(string folder, IEnumerable<TimeSeriesBase> timeSeries)
    {
        foreach (var series in timeSeries)
        {
            var path = PathOf(folder, series);
            if (File.Exists(path))
            {
                using var reader = new JsonTextReader(File.OpenText(path)) { DateTimeZoneHandling = DateTimeZoneHandling.Utc };
                AddSamples(series, JToken.Load(reader));
            }
        }
    }

    /// <summary>The samples of a series in the file format.</summary>
    public static JToken ToJson(TimeSeriesBase series) => series.SamplesToJson(Serializer);

    /// <summary>Adds samples given in the file format (Observed and Forecasts may each be left out).</summary>
    public static void AddSamples(TimeSeriesBase series, JToken json) => series.AddSamplesFromJson(json, Serializer);

    private static string PathOf(string folder, TimeSeriesBase series) => Path.Combine(folder, series.Id + ".json");
}
