using FendaVia.Influx.Execution;
using Newtonsoft.Json.Linq;

namespace Hydraulic.Tests;

/// <summary>The host's <c>run</c> and <c>offline</c> verbs, and the rules they rest on.</summary>
public class ManualAndOfflineRunTests
{
    private static readonly DateTime Day = new(2024, 3, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// The test network with an inflow at N1 (0.2 m3/s, 0.5 from 12:00) from a flow boundary's conditional series and
    /// a level at the outfall N3 (100.5 m, 101 from 12:00) from a level boundary; the run configuration gets its own
    /// name, since the engine's run folders are named after it.
    /// </summary>
    private static JObject Configuration(string runName)
    {
        var configuration = ServedHost.Configuration();
        var entities = (JArray)configuration["Entities"];
        const string model = "00000000-0000-0000-0000-000000000010";
        JObject Series(string id, string name, double before, double after) => new()
        {
            ["$type"] = "ScalarTimeSeries", ["Id"] = id, ["Name"] = name, ["ParentId"] = model,
            ["Samples"] = new JObject { ["Observed"] = new JArray(Sample(Day, before), Sample(Day.AddHours(12), after)) }
        };
        JObject Boundary(string type, string id, string member, string node, string series) => new()
        {
            ["$type"] = type, ["Id"] = id, ["Name"] = type, ["ParentId"] = model,
            [member] = new JObject { ["TimeSeriesCollection"] = new JArray(new JObject { ["NodeId"] = node, ["Inputs"] = new JArray(new JObject { ["TimeSeries"] = series }) }) }
        };
        entities.Add(Series("00000000-0000-0000-0000-000000000701", "Inflow N1", 0.2, 0.5));
        entities.Add(Series("00000000-0000-0000-0000-000000000702", "Level N3", 100.5, 101.0));
        entities.Add(Boundary("FlowBoundaryConfiguration", "00000000-0000-0000-0000-000000000703", "FlowBoundaryConditionalTimeSeries", "N1", "00000000-0000-0000-0000-000000000701"));
        entities.Add(Boundary("LevelBoundaryConfiguration", "00000000-0000-0000-0000-000000000704", "LevelBoundaryConditionalTimeSeries", "N3", "00000000-0000-0000-0000-000000000702"));
        var run = ServedHost.Entity(configuration, "Test run");
        run["Name"] = runName;
        run["FlowBoundaryConfigurations"] = new JArray("00000000-0000-0000-0000-000000000703");
        run["LevelBoundaryConfigurations"] = new JArray("00000000-0000-0000-0000-000000000704");
        run["InfluxScheduler"]["Enable"] = false;
        return configuration;
    }

    private static JObject Sample(DateTime time, double value) => new() { ["Time"] = time, ["Value"] = value };

    private static string[] WithVerb(string[] arguments, params string[] verb) => arguments.Concat(verb).ToArray();

    private static IReadOnlyList<ModelExecution> Records(string[] arguments) =>
        new ModelExecutionRepository(arguments[Array.IndexOf(arguments, "--runs") + 1]).GetAll();

    private static async Task<string> Run(string[] arguments, params string[] verb)
    {
        var (code, output) = await ServedHost.RunVerbAsync(WithVerb(arguments, verb));
        Assert.True(code == 0, output);
        return output;
    }

    [Fact]
    public async Task RunVerbSavesResultsThatAHostStartedAfterwardsServes()
    {
        var arguments = ServedHost.Arguments(Configuration("Manual run"));

        var output = await Run(arguments, "run", "Manual run", "--time-of-forecast", "2024-03-01T10:00:00Z");

        Assert.Contains("Run succeeded.", output);
        await using var host = await ServedHost.StartAsync(arguments);
        var response = await host.Client.PostAsync("api/hydraulic/thematicmaps/data/FLOWMAP", new StringContent(
            new JObject { ["StartTime"] = "2024-03-01T10:00:00Z", ["EndTime"] = "2024-03-01T12:00:00Z", ["TimeSeriesId"] = "00000000-0000-0000-0000-000000000012", ["DataSamplesType"] = "BestAvailable" }.ToString(),
            System.Text.Encoding.UTF8, "application/json"));
        var data = JObject.Parse(await response.Content.ReadAsStringAsync());
        var l2 = data["links"].Single(l => (string)l["id"] == "L2")["data"];
        // Observed at the time of forecast (inflow 0.2), forecast at its end, when the inflow is 0.5.
        Assert.Equal(0.2, (double)l2.First()["value"], 6);
        Assert.Equal(0.5, (double)l2[data["timeSteps"].ToList().FindIndex(t => (DateTime)t["time"] == Day.AddHours(12))]["value"], 6);
        // Branch volume at 10:00: L1 1.333 m wide x 0.25 m x 150 m, L2 1.333 m x (0.25 + 1.0) / 2 x 200 m (level 100.5 at N3).
        var volume = host.Runtime.Store.GetEntity<ScalarTimeSeries>(Guid.Parse("00000000-0000-0000-0000-000000000021"));
        Assert.Equal(50 + 166.6667, volume.GetDataSamples(Day.AddHours(10), Day.AddHours(10), false).Single().Value, 3);
        // Run now, for a past time of forecast: what comes after that time is saved as forecast only.
        var flow = host.Runtime.Store.GetEntity<KeyValueTableTimeSeries>(Guid.Parse("00000000-0000-0000-0000-000000000012"));
        Assert.Equal(Day.AddHours(10), flow.GetDataSamples(Day, Day.AddDays(1), false).Max(s => s.Time));
    }

    [Fact]
    public async Task AManualRunHotstartsOnlyFromARunAtItsStartUnlessColdStartIsForced()
    {
        var arguments = ServedHost.Arguments(Configuration("Hotstart run"));

        await Run(arguments, "run", "Hotstart run", "--time-of-forecast", "2024-03-01T04:00:00Z");
        await Run(arguments, "run", "Hotstart run", "--time-of-forecast", "2024-03-01T10:00:00Z");
        await Run(arguments, "run", "Hotstart run", "--time-of-forecast", "2024-03-01T10:00:00Z", "--cold-start");
        await Run(arguments, "run", "Hotstart run", "--time-of-forecast", "2024-03-01T10:05:00Z");

        var records = Records(arguments);
        // Hindcast 6 h: the 10:00 run starts at 04:00, the time of forecast of the first run; 10:05 has none at 04:05.
        Assert.Equal(new int?[] { null, 1, null, null }, records.Select(r => r.PreviousRunId));
        Assert.All(records, r => Assert.True(r.Success, r.Errors));
        // Hotstarted: hindcast = (10:00 - 04:00) + hindcast 6 h - hotstart save offset 0.
        Assert.Equal(new[] { 6d, 12, 6, 6 }, records.Select(r => r.Hindcast.TotalHours));
    }

    [Fact]
    public async Task OfflineVerbReplaysThePeriodAndSavesEachStepsResults()
    {
        var arguments = ServedHost.Arguments(Configuration("Offline run"));

        var output = await Run(arguments, "offline", "Offline run", "2024-03-01T11:30:00Z", "2024-03-01T12:00:00Z");

        Assert.Equal(2, output.Split("Run succeeded.").Length - 1);
        await using var host = await ServedHost.StartAsync(arguments);
        var volume = host.Runtime.Store.GetEntity<ScalarTimeSeries>(Guid.Parse("00000000-0000-0000-0000-000000000021"));
        var samples = volume.GetDataSamples(Day.AddHours(11.5), Day.AddHours(12), false);
        // Observed every 5 min over the period; from 12:00 the inflow 0.5 and level 101 give 100 + 266.667 m3.
        Assert.Equal(7, samples.Length);
        Assert.Equal(216.6667, samples[0].Value, 3);
        Assert.Equal(366.6667, samples[^1].Value, 3);
        Assert.NotEmpty(volume.GetLastForecastDataSamples(Day.AddHours(12), Day.AddHours(14), Day.AddHours(12)));
    }

    [Fact]
    public async Task OfflineStepsRoundTheirTimeOfForecastAndTheFirstStepColdStartsFromTheStart()
    {
        var configuration = Configuration("Steps run");
        // Hotstart save offset = hindcast: a hotstarted step starts at the previous step's time of forecast.
        ServedHost.Entity(configuration, "Steps run")["Hindcast"] = "00:15:00";
        ServedHost.Entity(configuration, "Steps run")["HotstartSaveOffset"] = "00:15:00";
        var arguments = ServedHost.Arguments(configuration);

        await Run(arguments, "offline", "Steps run", "2024-03-01T10:07:00Z", "2024-03-01T10:50:00Z");
        await Run(arguments, "offline", "Steps run", "2024-03-01T10:00:00Z", "2024-03-01T10:50:00Z", "--single-step");

        var records = Records(arguments).Select(r => (r.ForecastTime, r.Hindcast.TotalMinutes, r.Forecast.TotalMinutes, r.PreviousRunId)).ToList();
        // Steps at 10:22 and 10:37 round down to the 15 min period; the startup step covers 10:07 to 10:15, cold.
        Assert.Equal((Day.AddMinutes(615), 8d, 120d, (int?)null), records[0]);
        Assert.Equal((Day.AddMinutes(630), 15d, 120d, (int?)1), records[1]);
        // Single step: one run from the start to the end of the period, without forecast.
        Assert.Equal((Day.AddMinutes(650), 50d, 0d, (int?)null), records[2]);
        Assert.Equal(3, records.Count);
    }
}
