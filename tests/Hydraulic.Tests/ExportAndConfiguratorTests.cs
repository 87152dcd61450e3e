/*
 * Drives the served host's export and configurator verbs against the shared test configuration and
 * checks their text output. The export test adds pump and weir links, two equipment-constraints
 * entities and two model-result series to the configuration. It then runs the verb into a folder
 * and compares the two CSV files line by line. The configurator test runs the verb on the
 * unchanged configuration and checks fragments of its printed forms, tree and worksite fields. The
 * private builders shape the JSON entities that the export reads.
 */
using FendaVia.Influx.Model.Hydraulic;
using Newtonsoft.Json.Linq;

namespace Hydraulic.Tests;

/// <summary>The host's <c>export</c> and <c>configurator</c> verbs.</summary>
public class ExportAndConfiguratorTests
{
    /// <summary>
    /// Identifier of the test model: each constraints entity is parented to it, and each model
    /// series names it as its source model.
    /// </summary>
    private const string Model = "00000000-0000-0000-0000-000000000010";

    [Fact]
    public async Task ExportWritesTheEquipmentConstraintsAndTheModelResultSeries()
    {
        var configuration = ServedHost.Configuration();
        // Adds three pump links and one weir link to the test model's structure, all from N2 to
        // N3, so that the identifiers used by the constraints below are links of the model.
        var links = (JArray)ServedHost.Entity(configuration, "Test model")["SerializedModelStructure"]["Links"];
        foreach (var (id, type) in new[] { ("P1", "Pump"), ("P2", "Pump"), ("P3", "Pump"), ("W1", "Weir") })
        {
            links.Add(new JObject { ["Id"] = id, ["UpstreamNode"] = "N2", ["DownstreamNode"] = "N3", ["Type"] = type });
        }

        var entities = (JArray)configuration["Entities"];
        // Each constraints entity mixes single-element mappings and pump groups. Constraints sorts
        // them into two arrays, so in the second entity the group given first still lands after
        // the weir. The second entity's name holds a comma, which the CSV must quote.
        entities.Add(Constraints("Upstream constraints", Single("L1", "GATE_1"), Single("L2", "GATE_2"), Group("PS_1", ("P1", 0.25), ("P2", 1.5))));
        entities.Add(Constraints("Station, constraints", Group("PS_2", ("P3", 2)), Single("W1", "WEIR_1")));
        // The two series differ in parent: the first hangs on the model and the second on the
        // entity with id ending 020. That second parent comes out as Test branch in the Parent
        // name column, while Model name stays Test model from each source.
        entities.Add(ModelSeries("00000000-0000-0000-0000-000000000b01", "N2 level", Model, "N2", "Level"));
        entities.Add(ModelSeries("00000000-0000-0000-0000-000000000b02", "L1 flow", "00000000-0000-0000-0000-000000000020", "L1", "Flow"));
        var arguments = ServedHost.Arguments(configuration);
        // The output folder sits beside the file named by the first argument.
        var folder = Path.Combine(Path.GetDirectoryName(arguments[0]), "export");

        var (code, output) = await ServedHost.RunVerbAsync(arguments.Concat(new[] { "export", folder }).ToArray());

        // The verb's output is the failure message, so a nonzero exit shows why it failed.
        Assert.True(code == 0, output);
        // Per entity, the single mappings come first with an empty flow column. Then comes one row
        // per pump of each group, carrying the group's mnemonic and its maximum flow; the flow 2
        // is written without decimals.
        Assert.Equal(
            new[]
            {
                "Parent equipment constraints,Model entity identifier,Plant entity mnemonic,Maximum pump flow",
                "Upstream constraints,L1,GATE_1,",
                "Upstream constraints,L2,GATE_2,",
                "Upstream constraints,P1,PS_1,0.25",
                "Upstream constraints,P2,PS_1,1.5",
                "\"Station, constraints\",W1,WEIR_1,",
                "\"Station, constraints\",P3,PS_2,2",
            },
            File.ReadAllLines(Path.Combine(folder, "Equipment constraints.csv")));
        // Columns are the series name and id, the parent entity's name, the source model's name,
        // the result type, then the model element identifier.
        Assert.Equal(
            new[]
            {
                "Name,Guid,Parent name,Model name,Result type,Model id",
                "N2 level,00000000-0000-0000-0000-000000000b01,Test model,Test model,Level,N2",
                "L1 flow,00000000-0000-0000-0000-000000000b02,Test branch,Test model,Flow,L1",
            },
            File.ReadAllLines(Path.Combine(folder, "Hydraulic model results.csv")));
    }

    [Fact]
    public async Task ConfiguratorPrintsTheDeclaredFormsAndTreeWithEnglishNames()
    {
        // Runs on the unchanged shared configuration.
        var (code, output) = await ServedHost.RunVerbAsync(ServedHost.Arguments(ServedHost.Configuration(), "configurator"));

        Assert.True(code == 0, output);
        // Removes carriage returns so that the expected fragments, written with \n, match
        // whichever line ending the host prints.
        var lines = output.Replace("\r", string.Empty);
        // Each form prints as its type indented by two spaces, then groups and show or hide lines
        // indented further. Fragments are checked only as substrings, so other forms and their
        // order are free.
        Assert.Contains(
            "  ModelBranch\n    group \"Parameters\" (expanded)\n      show LinksConfiguration\n      show Equipments\n      show Annotations\n"
            + "      show MaximumStorageVolume\n    group \"Results\" (expanded)\n      show VolumeTimeSeries\n      show LevelTimeSeries\n      show FlowTimeSeries\n",
            lines);
        Assert.Contains("  HydraulicModel\n    hide SerializedModelStructure\n", lines);
        Assert.Contains("  RainBoundaryConfigurationTimeSeries (all fields: Show)\n    show CatchmentId\n    show Inputs\n", lines);
        Assert.Contains(
            "  DryWeatherInflowElementConfiguration (table mode in array: False, False)\n    show AreaName\n",
            lines);
        Assert.Contains("    show MaximumAgeOfTheDataDays\n    hide WasteWaterVolumeTimeSeries\n    hide InfiltrationWaterVolumeTimeSeries\n", lines);
        Assert.Contains("  FlowBoundaryConfiguration\n    group \"Time series\" (collapsed)\n", lines);
        // The output ends with the tree of child types and folders, then the worksite field with
        // its options. Its tab, label and option texts are taken from HydraulicResourcesUI, so the
        // check follows the resource values.
        Assert.EndsWith(
            "Tree\n  HydraulicModel\n    child ModelControlRuleBase\n    child RunConfiguration\n    child ModelBranch\n    child ModelPump\n"
            + "    child ModelValve\n    child ModelWeir\n    child ModelStorageTank\n    child RainBoundaryConfiguration\n"
            + "    child FlowBoundaryConfiguration\n    child LevelBoundaryConfiguration\n    child HydraulicModelMapViewConfiguration\n"
            + "    folder \"Boundary conditions\": RainBoundaryConfiguration\n    folder \"Map view\": HydraulicModelMapViewConfiguration\n"
            + "    folder \"Valve control rules\": ModelValveControlRule\n    folder \"Pump control rules\": ModelPumpControlRule\n"
            + $"Worksite fields\n  PrioriteSurMesureTerrain (tab \"{HydraulicResourcesUI.WorksiteTab}\", label \"{HydraulicResourcesUI.WorksiteTab}\")\n"
            + $"    option 1 \"{HydraulicResourcesUI.SkipPriority}\"\n    option 2 \"{HydraulicResourcesUI.OverrideObservedAndForecastPriority}\"\n"
            + $"    option 4 \"{HydraulicResourcesUI.OverrideForecastPriority}\"\n",
            lines);
    }

    /// <summary>
    /// Splits the mappings on ModelEntityIdentifier. A Single mapping carries one at top level and
    /// goes to the single-element rules; a Group carries them only inside its pump elements and
    /// goes to the pump-group rules.
    /// </summary>
    private static JObject Constraints(string name, params JObject[] mappings) => new()
    {
        ["$type"] = "EquipmentConstraints",
        ["Name"] = name,
        ["ParentId"] = Model,
        ["EquipmentConstraintHydraulicSingleElementRulesMapping"] = new JArray(mappings.Where(m => m["ModelEntityIdentifier"] != null)),
        ["EquipmentConstraintPumpGroupControlRulesMapping"] = new JArray(mappings.Where(m => m["ModelEntityIdentifier"] == null)),
    };

    private static JObject Single(string link, string mnemonic) => new() { ["ModelEntityIdentifier"] = link, ["PlantEntityMnemonic"] = mnemonic };

    /// <summary>
    /// One pump-group mapping: the mnemonic is shared, and each tuple becomes an element holding
    /// its link id and maximum flow.
    /// </summary>
    private static JObject Group(string mnemonic, params (string Link, double Flow)[] pumps) => new()
    {
        ["PlantEntityMnemonic"] = mnemonic,
        ["EquipmentConstraintPumpGroupElements"] = new JArray(pumps.Select(p => new JObject { ["ModelEntityIdentifier"] = p.Link, ["MaximumPumpFlow"] = p.Flow })),
    };

    /// <summary>
    /// A scalar series whose source is always the test model; the parent, model element and result
    /// type vary per call.
    /// </summary>
    private static JObject ModelSeries(string id, string name, string parent, string element, string resultType) => new()
    {
        ["$type"] = "ScalarTimeSeries",
        ["Id"] = id,
        ["Name"] = name,
        ["ParentId"] = parent,
        ["Source"] = new JObject { ["$type"] = "HydraulicModelScalarDataSource", ["Model"] = Model, ["ModelIdentifier"] = element, ["ResultType"] = resultType },
    };
}
