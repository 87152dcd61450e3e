/*
 * Checks the longitudinal profile that the served host returns for the test branch between 10:00
 * and 11:00. Each test builds the shared configuration through Configuration, which sets display
 * units and branch level samples with one forecast. It then adds or overrides series and
 * equipment, starts a host through ProfileAsync and reads the JSON answer. Assertions flatten
 * point arrays with Points into "x:low-high" or "x:y" strings in display units, so a level of
 * 102.5 m reads 10250 cm. Equipment entities and their series are built with Equipment and hung on
 * branch nodes with Attach.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using static System.FormattableString;

namespace Hydraulic.Tests;

/// <summary>The longitudinal profile of a branch, served by the host.</summary>
public class LongitudinalProfileTests
{
    /// <summary>
    /// Id of the test branch, queried by every request here.
    /// </summary>
    private const string Branch = "00000000-0000-0000-0000-000000000020";
    /// <summary>
    /// Three steps 15 min apart: T0 and T1 are observed, while T2 exists only in the level forecast
    /// issued at T1.
    /// </summary>
    private const string T0 = "2024-05-01T10:00:00Z", T1 = "2024-05-01T10:15:00Z", T2 = "2024-05-01T10:30:00Z";
    private const string Range = "startDate=2024-05-01T10:00:00Z&endDate=2024-05-01T11:00:00Z";

    [Fact]
    public async Task ServedProfileGivesStructureWaterEquipmentsAndVolumesInDisplayUnits()
    {
        var configuration = Configuration();
        // Per-link values are objects keyed by link id: a flow of 0.5 m3/s reads 500 l/s, and a
        // speed of 1.0 m/s reads 3.6 km/h.
        Set(configuration, "Branch flow", Samples(T0, new JObject { ["L1"] = 0.5, ["L2"] = 0.7 }, T1, new JObject { ["L1"] = 0.6, ["L2"] = 0.9 }));
        Set(configuration, "Branch speed", Samples(T0, new JObject { ["L1"] = 1.0, ["L2"] = 1.2 }, T1, new JObject { ["L1"] = 1.1, ["L2"] = 1.3 }));
        // Volume gets no display unit, so it is formatted in m3. The values 210 and 350 read as 30
        // % and 50 %, a ratio to 700 m3 in both cases.
        Set(configuration, "Branch volume", Samples(T0, 210, T1, 350));
        var branch = ServedHost.Entity(configuration, "Test branch");
        branch["Annotations"] = JArray.Parse("""[{"Text":"Weir","X":100,"Y":80},{"Text":"End","X":350,"Y":50}]""");
        // Offsets place equipment along the branch: gate 50 at N2 + 5 = 155, level meter 60 at N1
        // + 50 = 50, and flow meter 70 at N3 - 20 = 330.
        branch["Equipments"] = new JArray(Attach("N2", 5, 50), Attach("N1", 50, 60), Attach("N3", -20, 70));
        Add(configuration, Equipment("RectangularGate", 50, "GatePercentPositionTimeSeries", """ "LowInvert":101.0,"OrificeHeight":1.5,"OpeningDirection":"Down" """, Samples(T0, 0.2, T1, 0.6)));
        // The first level sample is at 09:50, before the window, yet it gives the T0 point (102.4
        // reads 10240).
        Add(configuration, Equipment("LevelMeter", 60, "LevelTimeSeries", "", Samples("2024-05-01T09:50:00Z", 102.4, T1, 102.7)));
        // The flow meter reports a height above its zero elevation: 100 + 0.8 = 100.8 m reads
        // 10080. It appears in the levelMeter series next to the level meter.
        Add(configuration, Equipment("FlowMeter", 70, "HeightTimeSeries", """ "ZeroElevation":100.0 """, Samples(T0, 0.8, T1, 1.1)));

        var profile = await ProfileAsync(configuration);

        var structure = profile["longitudinalProfile"];
        Assert.Equal(new[] { T0, T1, T2 }.Select(t => DateTime.Parse(t).ToUniversalTime()), profile["timeline"].Select(t => (DateTime)t["time"]));
        // The forecast step carries the time of its forecast, which is the observed step T1.
        Assert.Equal((DateTime)profile["timeline"][1]["time"], (DateTime)profile["timeline"][2]["forecastTime"]);
        Assert.Equal("N1@0 N2@150 N3@350", string.Join(" ", structure["nodes"].Select(n => Invariant($"{n["name"]}@{(double)n["x"]}"))));
        // Ground and elevation are low-to-high bands per node; at N1 the ground band starts where
        // the elevation band ends (10350).
        Assert.Equal("0:10350-10500 150:10250-10300 350:10100-10100", Points(structure["ground"]));
        Assert.Equal("0:10200-10350 150:10100-10250 350:9950-10100", Points(structure["elevation"]));
        Assert.Equal(new[] { "Weir", "End" }, structure["annotations"].Select(a => (string)a["text"]));
        // Each step's water runs from the elevation band's low value up to the node level. At T1
        // the observed levels are shown, not the forecast's N1 0 sample at T1, and T2 takes the
        // forecast (102.6 reads 10260).
        Assert.Equal(new[] { "0:10200-10250 150:10100-10160 350:9950-10020", "0:10200-10280 150:10100-10190 350:9950-10040", "0:10200-10260 150:10100-10195 350:9950-10030" },
            structure["water"].Select(Points));
        // The highest water per node over all steps: N1 is max(10250, 10280, 10260) = 10280, N2 is
        // 10195 from the forecast, and N3 is 10040.
        Assert.Equal("0:10280 150:10195 350:10040", Points(structure["maxWater"]));
        // The gate's band runs from LowInvert 101 to 101 + 1.5 = 102.5. Its opening is 101 + 0.2 x
        // 1.5 = 101.3 at T0 and 101 + 0.6 x 1.5 = 101.9 at T1, held at T2 without a new sample.
        Assert.Equal(new[] { "155:10100-10250 open 10130 type 3", "155:10100-10250 open 10190 type 3", "155:10100-10250 open 10190 type 3" },
            structure["gates"].Select(step => string.Join(" ", step.Select(g => Invariant($"{Points(new JArray(g))} open {(double)g["open"]["value"]} type {g["type"]}")))));
        // Both meters keep their last value for T2: 102.7 reads 10270, and 100 + 1.1 reads 10110.
        Assert.Equal(new[] { "50:10240 330:10080", "50:10270 330:10110", "50:10270 330:10110" }, structure["levelMeter"].Select(Points));
        // Flow and speed have no T2 step, as their series stop at T1. The first link's value sits
        // at 0 and the last link's at the branch end, 350.
        Assert.Equal(new[] { "0:500 350:700", "0:600 350:900" }, profile["flow"].Select(Points));
        Assert.Equal(new[] { "0:3.6 350:4.32", "0:3.96 350:4.68" }, profile["speed"].Select(Points));
        Assert.Equal(new[] { "210 m3", "350 m3" }, profile["volume"].Select(v => (string)v["formattedValue"]));
        Assert.Equal(new[] { "30 %", "50 %" }, profile["volumePercentage"].Select(v => (string)v["formattedValue"]));
        Assert.Equal("cm l/s km/h", $"{profile["waterElevationQuantitySymbol"]} {profile["flowQuantitySymbol"]} {profile["speedQuantitySymbol"]}");
    }

    [Fact]
    public async Task BadDatesAndUnknownBranchAnswer400WithTheControllerMessage()
    {
        // One host answers all three queries.
        await using var host = await ServedHost.StartAsync(ServedHost.Arguments(Configuration()));
        // Each query is paired with a fragment of the 400 body: an unparsable start, an end equal
        // to the start, and a branch id absent from the configuration, whose message ends with an
        // argument exception's parameter suffix.
        var queries = new[]
        {
            ($"branchId={Branch}&startDate=noon&endDate=2024-05-01T11:00:00Z", "'startTime' is not a valid date"),
            ($"branchId={Branch}&startDate=2024-05-01T11:00:00Z&endDate=2024-05-01T11:00:00Z", "endTime"),
            ($"branchId=00000000-0000-0000-0000-000000000099&{Range}", "(Parameter 'branch')"),
        };
        foreach (var (query, message) in queries)
        {
            var response = await host.Client.GetAsync($"api/hydraulic/longitudinal-profile?{query}");
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Contains(message, await response.Content.ReadAsStringAsync());
        }
    }

    [Fact]
    public async Task StructureAddsLengthsAndStepsOnlyWhereTheGroundBreaksAndLinkValuesSitAtMidpoints()
    {
        var configuration = Configuration();
        // N4, N5 and the link L3 between them are not connected to N3, so the branch breaks after
        // L2.
        var model = (JObject)ServedHost.Entity(configuration, "Test model")["SerializedModelStructure"];
        ((JArray)model["Nodes"]).Add(JObject.Parse("""{"Id":"N4","GroundElevation":100.0,"Location":{"Longitude":2.356,"Latitude":48.853},"Type":"Node"}"""));
        ((JArray)model["Nodes"]).Add(JObject.Parse("""{"Id":"N5","GroundElevation":99.0,"Location":{"Longitude":2.358,"Latitude":48.854},"Type":"Outfall"}"""));
        ((JArray)model["Links"]).Add(JObject.Parse("""{"Id":"L3","UpstreamNode":"N4","DownstreamNode":"N5","Length":100.0,"UpstreamInvert":98.5,"DownstreamInvert":98.0,"UpstreamRoof":99.8,"DownstreamRoof":99.3,"Type":"Link","Volume":100.0}"""));
        // The branch now lists L3 after L2.
        ServedHost.Entity(configuration, "Test branch")["LinksConfiguration"] = new JArray("L1", "L2", "L3");
        Set(configuration, "Branch flow", Samples(T0, new JObject { ["L1"] = 1, ["L2"] = 2, ["L3"] = 3 }, T1, new JObject { ["L1"] = 1, ["L3"] = 3 }));

        var profile = await ProfileAsync(configuration);

        var structure = profile["longitudinalProfile"];
        // Where the branch breaks, N4 is placed 0.0001 after N3, which gives a vertical step. L3
        // itself still spans 350 to 450 from its length of 100.
        Assert.Equal("N1@0 N2@150 N3@350 N4@350.0001 N5@450", string.Join(" ", structure["nodes"].Select(n => Invariant($"{n["name"]}@{(double)n["x"]}"))));
        Assert.Equal("L1:0-150 L2:150-350 L3:350-450", string.Join(" ", structure["links"].Select(l => Invariant($"{l["name"]}:{(double)l["from"]}-{(double)l["to"]}"))));
        // Ground runs from the link roof to the node's ground elevation, and elevation runs from
        // invert to roof. At N4, roof 99.8, ground 100 and invert 98.5 give 9980-10000 and
        // 9850-9980. At N5 the ground (99) lies below the roof (99.3), so the band reads
        // 9930-9900.
        Assert.Equal("0:10350-10500 150:10250-10300 350:10100-10100 350.0001:9980-10000 450:9930-9900", Points(structure["ground"]));
        Assert.Equal("0:10200-10350 150:10100-10250 350:9950-10100 350.0001:9850-9980 450:9800-9930", Points(structure["elevation"]));
        // A link without a value still counts in the distance: the last value sits at the end of the branch.
        Assert.Equal(new[] { "0:1000 250:2000 450:3000", "0:1000 450:3000" }, profile["flow"].Select(Points));
    }

    [Fact]
    public async Task GatePositionIsItsLastValidFractionOfTheOrificeAboveTheInvert()
    {
        var configuration = Configuration();
        // Gate 50 sits 10 m before N3, at x = 340.
        ServedHost.Entity(configuration, "Test branch")["Equipments"] = new JArray(Attach("N3", -10, 50), Attach("N9", 20, 60));
        // Gate 50's first sample comes after T0, and its second, at T2, is marked invalid.
        var positions = Samples("2024-05-01T10:05:00Z", 0.5, T2, 0.9);
        positions["Observed"][1]["IsValid"] = false;
        // Opening is LowInvert plus fraction times height in both directions: 100 + 0.5 x 2 = 101
        // reads 10100 for gate 50, and 99 + 0.25 x 1 = 99.25 reads 9925 for gate 60. The expected
        // types are Overflow for gate 50 and Orifice for gate 60.
        Add(configuration, Equipment("RectangularGate", 50, "GatePercentPositionTimeSeries", """ "LowInvert":100.0,"OrificeHeight":2.0,"OpeningDirection":"Up" """, positions));
        // Gate 60 has a single sample at T0, held for every step.
        Add(configuration, Equipment("RectangularGate", 60, "GatePercentPositionTimeSeries", """ "LowInvert":99.0,"OrificeHeight":1.0,"OpeningDirection":"Down" """, Samples(T0, 0.25)));

        var profile = await ProfileAsync(configuration);

        // Before its first sample, and after an invalid one, a gate has no point; off the branch's nodes its offset is from the start.
        Assert.Equal(new[] { "20:9925 Orifice", "340:10100 Overflow 20:9925 Orifice", "20:9925 Orifice" },
            profile["longitudinalProfile"]["gates"].Select(step => string.Join(" ", step.Select(g =>
                Invariant($"{(double)g["x"]}:{(double)g["open"]["value"]} {(FendaVia.Influx.Model.Hydraulic.GateTypeEnum)(int)g["type"]}")))));
    }

    /// <summary>The test network with display units that differ from the stored ones, quantities on the branch series and level samples: two observed steps and a forecast one.</summary>
    private static JObject Configuration()
    {
        // Display units are set on the quantity entities; Volume keeps its own unit.
        var configuration = ServedHost.Configuration();
        // Sets a quantity's display unit with a factor and no offset; stored values are multiplied
        // by the factor for display, as in 102.5 m x 100 = 10250 cm.
        void Unit(string quantity, string symbol, double factor) => ServedHost.Entity(configuration, quantity)["DisplayConfiguration"]["DisplayUnit"] = JObject.FromObject(new { Symbol = symbol, Factor = factor, Offset = 0 });
        Unit("WaterLevel", "cm", 100);
        Unit("VolumeFlow", "l/s", 1000);
        Unit("Speed", "km/h", 3.6);
        Unit("Percentage", "%", 100);
        // Points each branch series at its quantity entity, so the profile values follow that
        // quantity's display unit.
        foreach (var (series, quantity) in new[] { ("Branch level", "WaterLevel"), ("Branch flow", "VolumeFlow"), ("Branch speed", "Speed"), ("Branch volume", "Volume") })
        {
            ServedHost.Entity(configuration, series)["Quantity"] = ServedHost.Entity(configuration, quantity)["Id"];
        }

        var level = ServedHost.Entity(configuration, "Branch level");
        level["Samples"] = Samples(T0, JObject.Parse("""{"N1":102.5,"N2":101.6,"N3":100.2}"""), T1, JObject.Parse("""{"N1":102.8,"N2":101.9,"N3":100.4}"""));
        // One forecast issued at T1: Samples builds its pairs, and only its Observed array is kept
        // as the forecast's samples.
        level["Samples"]["Forecasts"] = new JArray(new JObject { ["Time"] = T1, ["Samples"] = Samples(T1, JObject.Parse("""{"N1":0}"""), T2, JObject.Parse("""{"N1":102.6,"N2":101.95,"N3":100.3}"""))["Observed"] });
        return configuration;
    }

    /// <summary>Samples in the configuration's form: time, value, time, value...</summary>
    private static JObject Samples(params object[] timeValues) =>
        new() { ["Observed"] = new JArray(timeValues.Chunk(2).Select(p => new JObject { ["Time"] = (string)p[0], ["Value"] = JToken.FromObject(p[1]) })) };

    /// <summary>
    /// Replaces the whole samples object of the named series entity.
    /// </summary>
    private static void Set(JObject configuration, string series, JObject samples) => ServedHost.Entity(configuration, series)["Samples"] = samples;

    /// <summary>
    /// Appends entities to the configuration, such as the pair that Equipment returns.
    /// </summary>
    private static void Add(JObject configuration, IEnumerable<JObject> entities)
    {
        foreach (var entity in entities)
        {
            ((JArray)configuration["Entities"]).Add(entity);
        }
    }

    /// <summary>
    /// Pads the number to twelve digits as the last GUID group, so 50 gives an id ending in
    /// 000000000050.
    /// </summary>
    private static string Id(int number) => $"00000000-0000-0000-0000-{number:D12}";

    /// <summary>
    /// A branch equipment entry: the node, the offset in metres from it, and the id of the
    /// equipment entity.
    /// </summary>
    private static JObject Attach(string node, double offset, int equipment) =>
        new() { ["Node"] = node, ["OffsetInMeters"] = offset, ["EquipmentReference"] = Id(equipment) };

    /// <summary>An equipment entity (id <paramref name="number"/>) with its series (id number + 1) of the samples given.</summary>
    private static JObject[] Equipment(string type, int number, string seriesMember, string members, JObject samples) =>
    [
        JObject.Parse($$"""{"$type":"{{type}}","Id":"{{Id(number)}}","Name":"{{type}} {{number}}","{{seriesMember}}":"{{Id(number + 1)}}"{{(members.Trim().Length > 0 ? "," : "")}}{{members}}}"""),
        new JObject { ["$type"] = "ScalarTimeSeries", ["Id"] = Id(number + 1), ["Name"] = $"{type} {number} series", ["ParentId"] = Id(number), ["Samples"] = samples },
    ];

    /// <summary>Points as "x:low-high" (or "x:y"), in display unit.</summary>
    private static string Points(JToken points) => string.Join(" ", points.Select(p => p["y"] != null
        ? Invariant($"{(double)p["x"]}:{(double)p["y"]["value"]}")
        : Invariant($"{(double)p["x"]}:{(double)p["low"]["value"]}-{(double)p["high"]["value"]}")));

    /// <summary>
    /// Starts a host on the configuration, requests the branch profile over Range and returns the
    /// parsed body. A failing status fails the test with the body as the message, and the host is
    /// disposed on return.
    /// </summary>
    private static async Task<JObject> ProfileAsync(JObject configuration)
    {
        await using var host = await ServedHost.StartAsync(ServedHost.Arguments(configuration));
        var response = await host.Client.GetAsync($"api/hydraulic/longitudinal-profile?branchId={Branch}&{Range}");
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        return JObject.Parse(await response.Content.ReadAsStringAsync());
    }
}
