/*
 * Serves one test network through a class fixture and checks the module's map routes against it.
 * ThematicMapHost edits the test configuration once, adding a node, two links, flow and level
 * samples, a color scale and a second map view, then starts the single host every test queries.
 * Get and Data call the routes and check the status; Link, Values and Entry pick out what is
 * compared, in display units.
 */
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Hydraulic.Tests;

/// <summary>The test network with samples, two map views and links to spread node values over, served once.</summary>
public sealed class ThematicMapHost : IAsyncLifetime
{
    /// <summary>
    /// Model is the parent of the added level view; Flow and Level are expected back as the time
    /// series ids of the two views.
    /// </summary>
    public const string Model = "00000000-0000-0000-0000-000000000010";
    public const string Flow = "00000000-0000-0000-0000-000000000012";
    public const string Level = "00000000-0000-0000-0000-000000000011";
    public const string LevelView = "00000000-0000-0000-0000-000000000031";

    public ServedHost Host { get; private set; }

    /// <summary>
    /// xUnit runs this once before the class's first test, so all tests share this host and data.
    /// </summary>
    public async Task InitializeAsync()
    {
        var configuration = ServedHost.Configuration();
        var entities = (JArray)configuration["Entities"];
        ServedHost.Entity(configuration, "Test run")["InfluxScheduler"]["Enable"] = false;
        // Returned values are scaled by these factors: flow by 1000 into l/s, so 1.2 becomes 1200,
        // and level by 100 into cm, so 99.5 becomes 9950.
        ServedHost.Entity(configuration, "VolumeFlowRate")["DisplayConfiguration"]["DisplayUnit"] = JObject.Parse("{'Symbol':'l/s','Factor':1000,'Decimals':1}");
        ServedHost.Entity(configuration, "WaterLevel")["DisplayConfiguration"]["DisplayUnit"] = JObject.Parse("{'Symbol':'cm','Factor':100,'Decimals':0}");

        // N1 starts L1 and L4; N2 ends L1 and starts L2; L3 has no downstream node.
        var structure = ServedHost.Entity(configuration, "Test model")["SerializedModelStructure"];
        ((JArray)structure["Nodes"]).Add(JObject.Parse("{'Id':'N4','Location':{'Longitude':2.34,'Latitude':48.84}}"));
        ((JArray)structure["Links"]).Add(JObject.Parse("{'Id':'L3','UpstreamNode':'N3','DownstreamNode':'NX'}"));
        ((JArray)structure["Links"]).Add(JObject.Parse("{'Id':'L4','UpstreamNode':'N1','DownstreamNode':'N4'}"));

        // Three observed hours, with L2 missing at T1, and forecasts issued at T1 and T2 that both
        // cover T3, so the chosen forecast shows in the T3 value.
        var flow = ServedHost.Entity(configuration, "Model flow");
        flow["Quantity"] = "00000000-0000-0000-0000-000000000902";
        flow["Samples"] = JObject.Parse(@"{
          'Observed': [ { 'Time': '2024-05-01T00:00:00Z', 'Value': { 'L1': 1.2, 'L2': 3.4 } },
                        { 'Time': '2024-05-01T01:00:00Z', 'Value': { 'L1': 2.0 } },
                        { 'Time': '2024-05-01T02:00:00Z', 'Value': { 'L1': 0.5, 'L2': 1.5 } } ],
          'Forecasts': [ { 'Time': '2024-05-01T01:00:00Z', 'Samples': [ { 'Time': '2024-05-01T03:00:00Z', 'Value': { 'L1': 60 } } ] },
                         { 'Time': '2024-05-01T02:00:00Z', 'Samples': [ { 'Time': '2024-05-01T02:00:00Z', 'Value': { 'L1': 50 } },
                                                                        { 'Time': '2024-05-01T03:00:00Z', 'Value': { 'L1': 7.0, 'L2': 8.0 } } ] } ] }");

        // Rows are keyed by node, plus XX that matches nothing and L2 that names a link, to
        // exercise how node values are spread to links.
        var level = ServedHost.Entity(configuration, "Model level");
        level["Quantity"] = "00000000-0000-0000-0000-000000000901";
        level["Samples"] = JObject.Parse(@"{ 'Observed': [
            { 'Time': '2024-05-01T00:00:00Z', 'Value': { 'N1': 100.0, 'N2': 99.0 } },
            { 'Time': '2024-05-01T01:00:00Z', 'Value': { 'N3': 98.0, 'XX': 5.0, 'L2': 96.0 } } ] }");

        entities.Add(JObject.Parse("{'$type':'ColorScale','Id':'00000000-0000-0000-0000-000000000003','Name':'Green to red','ColorIdentifier':'GreenRed','Colors':['#00FF00','#FFFF00','#FF0000']}"));
        // Fixed range of 95 to 105 and a six hour query limit; reached by mnemonic LEVELMAP and by
        // id.
        entities.Add(JObject.Parse($@"{{ '$type': 'HydraulicModelMapViewConfiguration', 'Id': '{LevelView}', 'Name': 'Level map', 'Mnemonic': 'LEVELMAP',
            'ParentId': '{Model}', 'MaximumQueryInterval': '06:00:00',
            'TimeSeries': [ {{ 'TimeSeries': '{Level}', 'ColorScale': '00000000-0000-0000-0000-000000000003', 'DataSamplesType': 'Available',
                              'AutoRange': false, 'DiscreteScale': false, 'Minimum': 95.0, 'Maximum': 105.0 }} ] }}"));

        Host = await ServedHost.StartAsync(ServedHost.Arguments(configuration));
    }

    public async Task DisposeAsync() => await Host.DisposeAsync();
}

/// <summary>Model geometry and thematic map features, links and data through the served app.</summary>
public class ThematicMapTests(ThematicMapHost fixture) : IClassFixture<ThematicMapHost>
{
    private static readonly DateTime T0 = new(2024, 5, 1, 0, 0, 0, DateTimeKind.Utc);

    [Fact]
    public async Task GeometryIsOneLonLatLinePerLinkHavingBothEndNodes()
    {
        // Node locations N1 (2.35, 48.85), N2 (2.352, 48.851), N3 (2.354, 48.852) and the added N4
        // give lines for L1, L2 and L4; L3's end NX gives it no line.
        var geometry = JObject.Parse(await Get($"model/GeoJson?modelId={ThematicMapHost.Model}", HttpStatusCode.OK));

        Assert.Equal("MultiLineString", (string)geometry["type"]);
        var lines = geometry["coordinates"].Select(l => l.ToString(Newtonsoft.Json.Formatting.None)).OrderBy(l => l);
        Assert.Equal(new[] { "[[2.35,48.85],[2.34,48.84]]", "[[2.35,48.85],[2.352,48.851]]", "[[2.352,48.851],[2.354,48.852]]" }, lines);
    }

    [Fact]
    public async Task FeaturesAndModelDescribeAViewGivenByMnemonicOrId()
    {
        // The lower-case mnemonic still finds the FLOWMAP view.
        var flow = JObject.Parse(await Get("thematicmaps/features/flowmap", HttpStatusCode.OK));
        var flowSeries = (JObject)flow["timeSeries"].Single();
        Assert.Equal((ThematicMapHost.Flow, "BlueRed", 0d, 1000d, true), ((string)flowSeries["timeSeriesId"], (string)flowSeries["colorModel"], (double)flowSeries["minimum"], (double)flowSeries["maximum"], (bool)flowSeries["autoRange"]));
        Assert.Equal(new[] { 4, 1, 2, 0 }, flow["supportedAggregations"].Select(a => (int)a["aggregation"]));
        Assert.Equal("1.00:00:00", (string)flow["maximumQueryInterval"]);

        var level = JObject.Parse(await Get($"thematicmaps/features/{ThematicMapHost.LevelView}", HttpStatusCode.OK));
        var levelSeries = (JObject)level["timeSeries"].Single();
        // The configured 95 and 105 come back times the cm factor 100.
        Assert.Equal((ThematicMapHost.Level, "GreenRed", 9500d, 10500d, false), ((string)levelSeries["timeSeriesId"], (string)levelSeries["colorModel"], (double)levelSeries["minimum"], (double)levelSeries["maximum"], (bool)levelSeries["autoRange"]));
        Assert.Equal("06:00:00", (string)level["maximumQueryInterval"]);

        // Each pos is upstream then downstream longitude and latitude in one array; L3 is absent
        // here too.
        var links = JArray.Parse(await Get("thematicmaps/model/LEVELMAP", HttpStatusCode.OK));
        Assert.Equal(
            new[] { "L1:[2.35,48.85,2.352,48.851]", "L2:[2.352,48.851,2.354,48.852]", "L4:[2.35,48.85,2.34,48.84]" },
            links.Select(l => $"{l["id"]}:{l["pos"].ToString(Newtonsoft.Json.Formatting.None)}").OrderBy(l => l));

        await Get("thematicmaps/features/NOVIEW", HttpStatusCode.BadRequest);
        await Get($"thematicmaps/model/{Guid.Empty}", HttpStatusCode.BadRequest);
    }

    [Fact]
    public async Task DataGivesEachLinksValuesPerStepInDisplayUnitWithAutoRangeAndLegend()
    {
        // Observed values win where present and the newest forecast fills the rest: at T2 the
        // observed 0.5 beats the forecast 50, at T3 the T2 forecast's 7.0 beats the T1 forecast's
        // 60.
        var best = await Data("FLOWMAP", ThematicMapHost.Flow, "BestAvailable", "None", T0, T0.AddHours(3));

        Assert.Equal(new[] { T0, T0.AddHours(1), T0.AddHours(2), T0.AddHours(3) }, best["timeSteps"].Select(s => (DateTime)s["time"]));
        Assert.Equal(new double?[] { 1200, 2000, 500, 7000 }, Values(best, "L1"));
        // L2 has no sample at T1, so that step is null; L4 has no samples at all.
        Assert.Equal(new double?[] { 3400, null, 1500, 8000 }, Values(best, "L2"));
        Assert.Equal(new double?[] { null, null, null, null }, Values(best, "L4"));
        Assert.Equal("1200 l/s", (string)Link(best, "L1")["data"][0]["formattedValue"]);
        Assert.Equal((500d, 8000d), ((double)best["minimumValue"], (double)best["maximumValue"]));
        var legend = best["colorScale"]["entries"];
        // Auto range spans 500 to 8000, so the 11 entries step by 750 and entry 5 is 4250, halfway
        // from blue to red.
        Assert.Equal(11, legend.Count());
        Assert.Equal(("500:#0000FF", "4250:#800080", "8000:#FF0000"), (Entry(legend[0]), Entry(legend[5]), Entry(legend[10])));

        var observed = await Data("FLOWMAP", ThematicMapHost.Flow, "Available", "None", T0, T0.AddHours(3));
        Assert.Equal(new double?[] { 1200, 2000, 500 }, Values(observed, "L1"));

        // With no query time the last issued forecast gives its T2 and T3 samples; at 1.5 h only
        // the T1 forecast exists, with its single T3 sample.
        var lastForecast = await Data("FLOWMAP", ThematicMapHost.Flow, "Forecast", "None", T0, T0.AddHours(3));
        Assert.Equal(new double?[] { 50000, 7000 }, Values(lastForecast, "L1"));
        var forecastAtOne = await Data("FLOWMAP", ThematicMapHost.Flow, "Forecast", "None", T0, T0.AddHours(3), T0.AddHours(1.5));
        Assert.Equal(new double?[] { 60000 }, Values(forecastAtOne, "L1"));

        await Data("LEVELMAP", ThematicMapHost.Level, "Available", "None", T0, T0.AddHours(6));
        // Six hours is exactly the view's limit and passes; six and a half is refused.
        await Data("LEVELMAP", ThematicMapHost.Level, "Available", "None", T0, T0.AddHours(6.5), expected: HttpStatusCode.BadRequest);
        await Data("NOVIEW", ThematicMapHost.Level, "Available", "None", T0, T0.AddHours(1), expected: HttpStatusCode.BadRequest);
    }

    [Fact]
    public async Task AggregationGivesOneValuePerLinkAtTheQueryStartSkippingMissingValues()
    {
        // L1's best values 1200, 2000, 500 and 7000 give 500, 7000 and 10700 / 4 = 2675; L2 skips
        // its missing T1, so 3400, 1500 and 8000 give 1500, 8000 and 12900 / 3 = 4300.
        foreach (var (aggregation, l1, l2) in new[] { ("Min", 500d, 1500d), ("Max", 7000d, 8000d), ("Avg", 2675d, 4300d) })
        {
            var data = await Data("FLOWMAP", ThematicMapHost.Flow, "BestAvailable", aggregation, T0, T0.AddHours(3));

            // An aggregated query returns one step stamped with the query start.
            Assert.Equal(T0, (DateTime)data["timeSteps"].Single()["time"]);
            Assert.Equal(l1, Values(data, "L1").Single()!.Value, 6);
            Assert.Equal(l2, Values(data, "L2").Single()!.Value, 6);
            Assert.Null(Values(data, "L4").Single());
            Assert.Equal(Math.Min(l1, l2), (double)data["minimumValue"], 6);
        }
    }

    [Fact]
    public async Task NodeRowsGoToTheLinksEndingAtTheNodeElseToThoseStartingThere()
    {
        var data = await Data(ThematicMapHost.LevelView, ThematicMapHost.Level, "Available", "None", T0, T0.AddHours(1));

        // T0: N1 starts L1 and L4, N2 ends L1 (and starts L2): L1 gets both, averaged. T1: N3 ends L2, then the L2 row; XX is nobody's.
        Assert.Equal(new double?[] { 9950, null }, Values(data, "L1"));
        // L4 gets only N1's 100 at T0, since N4 has no row.
        Assert.Equal(new double?[] { 10000, null }, Values(data, "L4"));
        // At T1 N3 ends L2, so its 98 is averaged with the L2 row's 96 into 97, shown as 9700.
        Assert.Equal(new double?[] { null, 9700 }, Values(data, "L2"));
        // With auto range off, the range is the configured one, not the values' extremes.
        Assert.Equal((9500d, 10500d), ((double)data["minimumValue"], (double)data["maximumValue"]));
        // Entry 5 of 11 is the midpoint 10000 and takes the middle of the three scale colors.
        Assert.Equal("10000:#FFFF00", Entry(data["colorScale"]["entries"][5]));
    }

    private async Task<string> Get(string route, HttpStatusCode expected)
    {
        var response = await fixture.Host.Client.GetAsync($"api/hydraulic/{route}");
        var body = await response.Content.ReadAsStringAsync();
        // The body goes into the failure message so a wrong status shows the module's answer.
        Assert.True(response.StatusCode == expected, $"{response.StatusCode}: {body}");
        return body;
    }

    private async Task<JObject> Data(string view, string series, string type, string aggregation, DateTime start, DateTime end, DateTime? at = null, HttpStatusCode expected = HttpStatusCode.OK)
    {
        var query = new JObject { ["StartTime"] = start, ["EndTime"] = end, ["TimeSeriesId"] = series, ["DataSamplesType"] = type, ["Aggregation"] = aggregation };
        if (at != null)
        {
            query["TimeContext"] = new JObject { ["QueryTime"] = at };
        }

        var response = await fixture.Host.Client.PostAsync($"api/hydraulic/thematicmaps/data/{view}", new StringContent(query.ToString(), Encoding.UTF8, "application/json"));
        var body = await response.Content.ReadAsStringAsync();
        Assert.True(response.StatusCode == expected, $"{response.StatusCode}: {body}");
        // Only a 200 body is parsed; refused calls return null and are checked just by status.
        return expected == HttpStatusCode.OK ? JObject.Parse(body) : null;
    }

    private static JToken Link(JObject data, string id) => data["links"].Single(l => (string)l["id"] == id);

    /// <summary>
    /// A JSON null value casts to null, so steps without data compare as null.
    /// </summary>
    private static double?[] Values(JObject data, string id) => Link(data, id)["data"].Select(d => (double?)d["value"]).ToArray();

    private static string Entry(JToken entry) => $"{(double)entry["value"]}:{entry["color"]}";
}
