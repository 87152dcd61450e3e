using System.Text;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Model.Hydraulic;
using FendaVia.Influx.Model.Hydraulic.Execution;
using FendaVia.Influx.SpecializedRepositories;
using FendaVia.Influx.TimeSeries;
using HydraulicEngine;
using HydraulicHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using Catchment = FendaVia.Influx.Model.Hydraulic.Catchment;
using RunConfiguration = FendaVia.Influx.Model.Hydraulic.RunConfiguration;

namespace Hydraulic.Tests;

/// <summary>Scheduled runs through the host's scheduler and the engine stand-in, and the rules they rest on.</summary>
public class ScheduledRunTests
{
    private static readonly DateTime T0 = new(2026, 3, 1, 12, 0, 0, DateTimeKind.Utc);

    /// <summary>The test network with Data/run.json applied, rain on C1 (0.6 mm twice per 5 min) and Basin 1's drain flow (0.1 m3/s) around now.</summary>
    private static JObject NetworkWithInputs(bool drainFlowAttached = true)
    {
        var configuration = ServedHost.Configuration();
        // The file is read from Data/run.json under the test binaries' folder.
        var run = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "run.json")));
        var structure = (JObject)ServedHost.Entity(configuration, "Test model")["SerializedModelStructure"];
        ((JArray)structure["Links"]).Merge(run["Structure"]["Links"]);
        structure["Catchments"] = run["Structure"]["Catchments"];
        foreach (var (name, changes) in (JObject)run["Changes"])
        {
            // Changes are merged into the entity of the same name.
            ServedHost.Entity(configuration, name).Merge(changes);
        }

        ((JArray)configuration["Entities"]).Merge(run["Entities"]);
        configuration["EquipmentConstraints"] = run["EquipmentConstraints"];
        var now = DateTime.UtcNow;
        // Now is rounded down to the hour and moved back 4 h. The loop fills 9 h, so inputs run
        // from 4 h back to 5 h ahead whatever minute the test starts.
        var start = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerHour, DateTimeKind.Utc).AddHours(-4);
        JArray rain = new(), drain = new();
        for (var time = start; time < start.AddHours(9); time = time.AddMinutes(5))
        {
            rain.Add(new JObject { ["Time"] = time, ["Value"] = 0.6 });
            // Two 0.6 mm samples 150 s apart make 1.2 mm per 5-minute step.
            rain.Add(new JObject { ["Time"] = time.AddSeconds(150), ["Value"] = 0.6 });
            drain.Add(new JObject { ["Time"] = time, ["Value"] = 0.1 });
        }

        ServedHost.Entity(configuration, "Area A raw rain")["Samples"] = new JObject { ["Observed"] = rain };
        ServedHost.Entity(configuration, "Basin 1 drain flow")["Samples"] = new JObject { ["Observed"] = drain };
        if (!drainFlowAttached)
        {
            // Without Attached, Basin 1 has no drain flow series, and the run fails on that.
            ServedHost.Entity(configuration, "Basin 1").Remove("Attached");
        }

        return configuration;
    }

    private static IModelExecutionRepository Runs(ServedHost host) => host.Runtime.App.Services.GetRequiredService<IModelExecutionRepository>();

    /// <summary>Waits (60 s at most) for the first finished run record numbered above <paramref name="afterId"/>.</summary>
    private static async Task<ModelExecution> WaitForRunAsync(ServedHost host, int afterId)
    {
        // 600 tries, 100 ms apart, make 60 s.
        for (var wait = 0; wait < 600; wait++)
        {
            if (Runs(host).GetAll().FirstOrDefault(e => e.Id > afterId && e.EndTime.HasValue) is { } run)
            {
                return run;
            }

            await Task.Delay(100);
        }

        // The host output goes into the message to show why no run ended.
        throw new TimeoutException(host.Output.ToString());
    }

    private static DataSample<T> Sample<T>(ServedHost host, int id, DateTime time) =>
        ((TimeSeriesBase<T>)host.Runtime.Store.GetEntityIfExists(new Guid($"00000000-0000-0000-0000-{id:000000000000}"))).GetBestDataSamples(time, time).Single();

    /// <summary>
    /// This reads the value in column 1 of the row for the key.
    /// </summary>
    private static double Row(ServedHost host, int id, DateTime time, string key) => Sample<TableField>(host, id, time).Value.GetRowFromKey(key).GetDouble(1).Value;

    [Fact]
    public async Task TheSchedulerRunsTheModelOnItsInputsAndTheNextRunHotstarts()
    {
        var arguments = ServedHost.Arguments(NetworkWithInputs());
        int lastId;
        await using (var host = await ServedHost.StartAsync(arguments))
        {
            var first = await WaitForRunAsync(host, 0);
            Assert.True(first.Success, first.Errors);
            Assert.Equal((null, TimeSpan.FromHours(2)), (first.PreviousRunId, first.Hindcast)); // cold: the initialization
            // One time is 30 min before the forecast time and one 30 min after, covering both
            // sides of the id 4 constraint.
            DateTime before = first.ForecastTime.AddMinutes(-30), after = first.ForecastTime.AddMinutes(30);

            // N1: drain 0.1 + runoff 1.2 mm x 10000 m2 / 300 s = 0.04; N2 adds 0.05. V1: the rule group's 0.03, then
            // from the time of forecast the id 4 constraint's 0.02; L2 takes the rest.
            foreach (var (time, v1) in new[] { (before, 0.03), (after, 0.02) })
            {
                // Each item must match within 1e-9: 0.14 on L1, with 0.19 shared between L2 and
                // V1.
                Assert.Equal((0.14, 0.19 - v1, v1), (Row(host, 12, time, "L1"), Row(host, 12, time, "L2"), Row(host, 12, time, "V1")), Near);
                Assert.Equal((0.19 - v1, v1), (Row(host, 22, time, "L2"), Sample<double>(host, 622, time).Value), Near); // branch, valve
                // N2: the id 2 constraint on L2's upstream node; N3: the level boundary (the id 1 constraint's 101.5 skipped)
                Assert.Equal((101.4, 100.3, 101.4), (Row(host, 11, time, "N2"), Row(host, 11, time, "N3"), Sample<double>(host, 619, time).Value), Near);
            }

            var model = host.Runtime.Store.GetEntities<EngineHydraulicModel>().Single();
            Assert.All(new[] { model.PerformanceSetupInputsTimeSeries, model.PerformanceExecuteModelTimeSeries, model.PerformanceReadResultsTimeSeries, model.PerformanceSaveResultsTimeSeries },
                s => Assert.NotEmpty(s.GetDataSamples(DateTime.MinValue, DateTime.MaxValue, false)));

            var query = new JObject { ["StartTime"] = before, ["EndTime"] = after, ["TimeSeriesId"] = "00000000-0000-0000-0000-000000000012", ["DataSamplesType"] = "BestAvailable" };
            var map = await host.Client.PostAsync("api/hydraulic/thematicmaps/data/FLOWMAP", new StringContent(query.ToString(), Encoding.UTF8, "application/json"));
            var mapText = await map.Content.ReadAsStringAsync();
            Assert.True(map.IsSuccessStatusCode, mapText);
            // The map window spans the forecast time, so V1 shows both 0.03 and 0.02.
            Assert.Equal(new[] { 0.02, 0.03 }, JObject.Parse(mapText)["links"].Single(l => (string)l["id"] == "V1")["data"].Select(d => (double)d["value"]).Distinct().Order());
            var profile = await host.Client.GetAsync($"api/hydraulic/longitudinal-profile?branchId=00000000-0000-0000-0000-000000000020&startDate={before:o}&endDate={after:o}");
            var profileText = await profile.Content.ReadAsStringAsync();
            Assert.True(profile.IsSuccessStatusCode, profileText);
            // 13 points over the hour from before to after means a 5-minute step with both ends
            // included.
            Assert.Equal(13, JObject.Parse(profileText)["timeline"].Count());
            // The next host must record a run with an id above this one.
            lastId = Runs(host).GetAll().Max(e => e.Id);
        }

        // A new host on the same arguments finds the runs the first one recorded.
        await using (var host = await ServedHost.StartAsync(arguments))
        {
            var second = await WaitForRunAsync(host, lastId);
            // The expected previous run has the latest forecast time among successes, with ties
            // going to the highest id.
            var previous = Runs(host).GetAll().Where(e => e.Success && e.Id <= lastId).OrderBy(e => e.ForecastTime).ThenBy(e => e.Id).Last();
            Assert.True(second.Success, second.Errors);
            // The hindcast is the time since that run's forecast plus 1 h.
            Assert.Equal((previous.Id, second.ForecastTime - previous.ForecastTime + TimeSpan.FromHours(1)), (second.PreviousRunId, second.Hindcast));
        }
    }

    /// <summary>
    /// Every item of both tuples must be a boxed double; an int would fail the unboxing cast.
    /// </summary>
    private static bool Near<T>(T expected, T actual) where T : System.Runtime.CompilerServices.ITuple =>
        Enumerable.Range(0, expected.Length).All(i => Math.Abs((double)expected[i] - (double)actual[i]) < 1e-9);

    [Fact]
    public async Task ARunWithoutTheDrainFlowOfItsCatchmentIsRecordedAsFailed()
    {
        await using var host = await ServedHost.StartAsync(ServedHost.Arguments(NetworkWithInputs(drainFlowAttached: false)));

        var run = await WaitForRunAsync(host, 0);

        Assert.False(run.Success);
        Assert.Contains(HydraulicResourcesUI.DrainFlowTimeSeriesIsNull.FormatInvariantCulture("Basin 1"), run.Errors);
    }

    [Fact]
    public void HotstartTakesTheLatestSuccessfulRunOfTheWindowOrStartsCold()
    {
        // A fresh temporary folder ensures no record from another test is found.
        var folder = Directory.CreateTempSubdirectory("hydraulic-hotstart-").FullName;
        var repository = new ModelExecutionRepository(folder);
        var configuration = new RunConfiguration { Name = "Run", Hindcast = TimeSpan.FromHours(1), Initialization = TimeSpan.FromHours(3) };
        var context = new InfluxTaskExecutionContext { ModelExecutionRepository = repository };
        // Records get ids 1, 2 and so on in the order saved, so the -90 run is record 2.
        void Record(int minutes, bool success = true, bool folderKept = true)
        {
            var directory = Path.Combine(folder, $"run{minutes}");
            if (folderKept)
            {
                Directory.CreateDirectory(directory);
            }

            repository.Save(new HydraulicModelExecution<HydraulicModel>(directory) { Name = "Run", ForecastTime = T0.AddMinutes(minutes), RunConfigurationId = configuration.Id, Success = success });
        }

        (int? Id, TimeSpan Hindcast) Previous(bool manual = false, bool cold = false)
        {
            // GetPreviousRun may rewrite startInfo.Hindcast; the value read back is the one after
            // the call.
            var startInfo = new HydraulicModelRunStartInfo { TimeOfForecast = T0, Hindcast = configuration.Hindcast, IsManualExecution = manual, ForceColdStart = cold };
            return (new HotstartService(new EngineRunService()).GetPreviousRun(context, startInfo, configuration)?.Id, startInfo.Hindcast);
        }

        // The window is T0 - 1 h - 3 h = T0 - 240 min, so -255 lies outside. A cold start takes
        // the 3 h initialization as hindcast.
        Record(-255); // before the window [T0 - hindcast - initialization, T0]
        Assert.Equal((null, TimeSpan.FromHours(3)), Previous());
        Record(-90);
        // A failed run is never taken.
        Record(-60, success: false);
        Assert.Equal((2, TimeSpan.FromMinutes(150)), Previous()); // 90 min since that run + the 1 h hindcast
        // A forced cold start keeps the configured 1 h hindcast, not the 3 h initialization.
        Assert.Equal((null, TimeSpan.FromHours(1)), Previous(cold: true));
        Assert.Equal((null, TimeSpan.FromHours(1)), Previous(manual: true)); // a manual run looks at its start time only
        Record(-30, folderKept: false); // the latest run, but its folder is gone
        // The earlier -90 run is not taken in place of the folderless one; the run starts cold.
        Assert.Equal((null, TimeSpan.FromHours(3)), Previous());
        // The offset is taken off the hindcast.
        configuration.HotstartSaveOffset = TimeSpan.FromHours(1);
        Record(0);
        Assert.Throws<InvalidOperationException>(() => Previous()); // 0 + 1 h - 1 h: no hindcast left
    }

    [Fact]
    public void WorksitePriorityIdsDecideWhetherAndFromWhenAConstraintApplies()
    {
        var extender = new PriorityEquipmentConstraintExtender(NullLogger<PriorityEquipmentConstraintExtender>.Instance);
        EquipmentConstraint Constraint(string field, DateTime start, DateTime end)
        {
            var constraint = new EquipmentConstraint { Name = field, StartDate = start, EndDate = end };
            extender.Extend(field, constraint);
            return constraint;
        }

        // The run window is T0 - 2 h to T0 + 1 h, with the forecast at T0.
        DateTime start = T0.AddHours(-2), end = T0.AddHours(1);
        var constraints = new[]
        {
            Constraint("{\"id\":\"1\"}", start, end), // skip
            Constraint("{\"id\":2}", T0.AddDays(-1), T0.AddDays(1)), // override observed and forecast: the whole run
            Constraint("{\"id\":\"4\"}", T0.AddDays(-1), T0.AddDays(1)), // override forecast: from the time of forecast
            Constraint("{\"id\":\"4\"}", start, T0), // ends at the time of forecast: nothing to override
            Constraint("{\"id\":\"3\"}", T0.AddMinutes(-30), T0.AddMinutes(30)), // no such option: kept as it is
            Constraint("{\"id\":\"3\"}", start.AddHours(-2), start.AddHours(-1)), // ended before the run: dropped
        };

        // Kept constraints are clipped to the window: id 2 from start to end, id 4 from T0. The id
        // is read as a number or a string alike.
        Assert.Equal(new[]
        {
            ("{\"id\":2}", EquipmentConstraintPriority.OnRemainingFillDuration, start, end),
            ("{\"id\":\"4\"}", EquipmentConstraintPriority.OverrideForecast, T0, end),
            ("{\"id\":\"3\"}", EquipmentConstraintPriority.None, T0.AddMinutes(-30), T0.AddMinutes(30)),
        }, EquipmentConstraintFilteringHelper.TruncateAndFilterConstraints(constraints, start, end, T0).Select(c => (c.Name, c.Priority, c.StartDate, c.EndDate)));
    }

    [Fact]
    public void ConstraintsBecomeRulesOnTheMappedModelElement()
    {
        var structure = new HydraulicModelStructure();
        Node n1 = new() { Id = "N1" }, n2 = new() { Id = "N2" };
        structure.SetModel(new[] { n1, n2 }, new[] { new Link { Id = "L1", UpstreamNode = n1, UpstreamNodeId = "N1", DownstreamNode = n2, DownstreamNodeId = "N2" } }, Array.Empty<Catchment>());
        var model = new EngineHydraulicModel { SerializedModelStructure = structure.Serialize() }; // as loaded from storage
        // ZeroPercentOpenPosition becomes the value of the GateClosed rule: Position 100.2.
        var gate = new RectangularGate { Mnemonic = "GATE", ZeroPercentOpenPosition = 100.2 };
        var meter = new LevelMeter { Mnemonic = "LVL" };
        // The forecast is at T0, and the window runs from T0 - 1 h to T0 + 1 h.
        var context = new EquipmentConstraintControlRuleConversionContext(new FendaVia.Em2s.Execution.EntityStore(new FendaVia.Em2s.EntityBase[] { model, gate, meter }), model, T0, T0.AddHours(-1), T0.AddHours(1));
        foreach (var mnemonic in new[] { "GATE", "LVL" })
        {
            // Both mnemonics map to link L1.
            context.EquipmentConstraintHydraulicModelMapping.Add(new EquipmentConstraintHydraulicSingleElementRuleMapping { PlantEntityMnemonic = mnemonic, ModelEntityIdentifier = "L1" });
        }

        EquipmentConstraint Constraint(FendaVia.Influx.InfluxEntity entity, ConstraintType type, double? value) =>
            new() { Entity = entity, ConstraintType = type, Value = value, StartDate = T0.AddHours(-3), EndDate = T0.AddMinutes(30) };
        context.EquipmentConstraints.AddRange(new[]
        {
            Constraint(gate, ConstraintType.Flow, 0.5),
            Constraint(gate, ConstraintType.GateClosed, null),
            Constraint(meter, ConstraintType.UpstreamLevel, 101),
            Constraint(meter, ConstraintType.DownstreamLevel, 99),
            Constraint(new LevelMeter { Mnemonic = "OTHER" }, ConstraintType.Flow, 1), // no mapping: no rule
        });

        var rules = new EquipmentConstraintControlRuleConverterService().ConvertEquipmentConstraintToControlRule(context).ToList();

        Assert.Equal(new[] { (ControlRuleType.Flow, 0.5), (ControlRuleType.Position, 100.2), (ControlRuleType.Level, 101), (ControlRuleType.Level, 99) },
            rules.Select(r => (r.Type, r.Value)));
        // Every rule gets priority 1. Its start is clipped from T0 - 3 h to the window start T0 -
        // 1 h, and its end stays at T0 + 30 min.
        Assert.All(rules, r => Assert.Equal(("L1", 1, T0.AddHours(-1), T0.AddMinutes(30)), (r.LinkId, r.Priority, r.StartTime, r.EndTime)));
        // The upstream level goes on L1's upstream node and the downstream level on its downstream
        // node.
        Assert.Equal(new[] { "N1", "N2" }, rules.OfType<WaterLevelControlRule>().Select(r => r.NodeId));
    }

    [Fact]
    public void RainIsSummedPerStepAndStampedAtTheStepStart()
    {
        var input = new HydraulicModelStandardRainBoundariesInput("C1", Guid.Empty, new[]
        {
            new DataSample<double>(T0.AddMinutes(-1), 9), // before the period
            new DataSample<double>(T0, 1),
            new DataSample<double>(T0.AddMinutes(2), 2),
            new DataSample<double>(T0.AddMinutes(5), 4),
            new DataSample<double>(T0.AddMinutes(7), 16, isMissing: true),
            new DataSample<double>(T0.AddSeconds(899), 8),
            new DataSample<double>(T0.AddMinutes(20), 32), // after the period
        });

        // 5-minute steps from T0 to T0 + 15 min, both ends included, make four steps.
        var values = input.GetRainValues<double>(T0, T0.AddMinutes(15), TimeSpan.FromMinutes(5)).ToList();

        // [0, 5) gives 1 + 2 = 3. [5, 10) gives 4, leaving out the missing 16. [10, 15) gives the
        // 8 at 14:59. The step at 15 min has no sample, so it is 0 and missing.
        Assert.Equal(new[] { (T0, 3d, false), (T0.AddMinutes(5), 4, false), (T0.AddMinutes(10), 8, false), (T0.AddMinutes(15), 0, true) },
            values.Select(v => (v.Time, v.Value, v.IsMissing)));
    }

    [Fact]
    public void TableStoredRainGoesToTheAreasEachConfigurationMaps()
    {
        var zone = new ModellingCatchmentCollection { Id = Guid.NewGuid(), Name = "Zone", SavedAsTableTimeseries = true };
        FendaVia.Influx.RainArea a = new() { Id = Guid.NewGuid(), Name = "Area A", Parent = zone }, b = new() { Id = Guid.NewGuid(), Name = "Area B", Parent = zone };
        var rain = new KeyValueTableTimeSeries { Id = Guid.NewGuid(), Name = "Zone rain" };
        var table = new TableField();
        // Rows are keyed by the area id as a string.
        table.AddRow(a.Id.ToString(), 1);
        table.AddRow(b.Id.ToString(), 2);
        rain.AddObservedSample(T0, table);
        zone.AttachedEntities["Raw Rain"] = rain;
        var converter = new HydraulicModelRainBoundariesConditionsConverter(new FendaVia.Em2s.Execution.EntityStore(new EntityBase[] { zone, a, b, rain }));
        RainBoundaryConfiguration Configuration(string area, string catchment) => new()
        {
            Areas = { new RainBoundaryConfigurationArea { Area = zone } },
            Mapping = { new RainBoundaryConfigurationAreaMapping { EntityAreaName = area, CatchmentId = catchment } }
        };

        // One converter serves every rain configuration of a run, each with a mapping of its own.
        var inputs = new[] { Configuration("Area A", "C1"), Configuration("Area B", "C2") }
            .SelectMany(c => converter.Convert(new ConvertRainBoundaryContext(c, T0, T0.AddMinutes(5), TimeSpan.FromMinutes(5))))
            .Select(i => (i.ModelElementId, i.GetRainValues<double>(T0, T0, TimeSpan.FromMinutes(5)).First().Value));

        // Each mapping picks its own area's row: A gives 1 and B gives 2.
        Assert.Equal(new[] { ("C1", 1d), ("C2", 2d) }, inputs);
    }

    [Fact]
    public void AReadQueryKeepsEachPollutantApartAndSkipsMissingLinkEnds()
    {
        var query = new HydraulicReadResultQuery(T0, T0.AddHours(1), T0, Path.GetTempPath(), new EngineHydraulicModel());
        Node node = new() { Id = "N" };
        foreach (var pollutant in new[] { "P1", "P2" })
        {
            // Two pollutant elements on the same node stay two elements.
            var element = new HydraulicReadResultElement(HydraulicModelResultType.Pollutant, pollutant);
            element.AddNodes(new[] { node });
            query.AddReadResultsToElement(element);
        }

        var volume = new HydraulicReadResultQueryBuilder().BuildVolumeQueryElement(Array.Empty<Node>(), new[] { new Link { Id = "L", DownstreamNode = node } }, Array.Empty<Link>(), Array.Empty<Node>());

        Assert.Equal(new[] { "P1", "P2" }, query.Elements.Select(e => e.PollutantName));
        Assert.Same(node, volume.Nodes.Single()); // a branch link without upstream node
    }

    /// <summary>A run service whose results give 1 then 2 to every queried element, and keeps the query.</summary>
    private sealed class FixedResults : EngineRunService
    {
        public HydraulicReadResultQuery Query { get; private set; }

        public override IEnumerable<HydraulicModelElementResults> ReadResults(RunConfiguration runConfiguration, HydraulicReadResultQuery query)
        {
            Query = query;
            // This gives one result per link, node and catchment id of each element.
            return query.Elements.SelectMany(e => e.Links.Select(l => l.Id).Concat(e.Nodes.Select(n => n.Id)).Concat(e.Catchments.Select(c => c.Id))
                .Select(id => new HydraulicModelElementResults(id, e.Type) { Values = new List<TimeValue<double>> { TimeValue<double>.Create(query.StartTime, 1), TimeValue<double>.Create(query.EndTime, 2) } })).ToList();
        }
    }

    [Fact]
    public void TheSaveOptionsChooseTheModelAndBranchSeriesRead()
    {
        using var runtime = HostRuntime.Create(ServedHost.Arguments(ServedHost.Configuration()), TextWriter.Null);
        var runConfiguration = runtime.Store.GetEntities<RunConfiguration>().Single();
        // This turns off model flow, speed and volume, and branch level and speed.
        runConfiguration.Model.SaveOptions = new HydraulicRunResultSaveOptions
        {
            ModelResultOption = { SaveFlowResults = false, SaveSpeedResults = false, SaveVolumeResults = false },
            BranchResultOption = { SaveLevelResults = false, SaveSpeedResults = false }
        };
        runConfiguration.Model.LevelPercentageTimeSeries = null; // a missing model series is skipped
        var runService = new FixedResults();

        var result = runtime.App.Services.GetRequiredService<IHydraulicModelResultReader>().Read(runService, new HydraulicModelResultReadingContext
        {
            RunStartInfo = new HydraulicModelRunStartInfo { TimeOfForecast = T0, Hindcast = TimeSpan.FromHours(1), Forecast = TimeSpan.FromHours(1) },
            RunConfiguration = runConfiguration,
            RunDirectory = Path.GetTempPath(),
            Progress = new TaskProgress("Reading", TextWriter.Null)
        });

        // What is left is branch flow and model level; the null level percentage series is
        // skipped.
        Assert.Equal(new[] { "Branch flow", "Model level" }, result.KeyValueTimeSeriesTimeValues.Select(s => s.TimeSeries.Name).Order());
        Assert.Equal("Branch volume", result.ScalarTimeSeriesTimeValues.Single().TimeSeries.Name); // read whatever the options
        // Two links each give 1 at the start and 2 at the end, summed to 2 and 4.
        Assert.Equal(new[] { 2d, 4 }, result.ScalarTimeSeriesTimeValues.Single().TimeValues.Select(v => v.Value)); // both links' volumes
        Assert.DoesNotContain(runService.Query.Elements, e => e.Type == HydraulicModelResultType.Speed); // neither option asks for speeds
    }
}
