/*
 * Runs the host end to end through ServedHost: one test serves the unchanged test configuration
 * and reads a module route over HTTP, the other seeds several faults, runs the host to its end and
 * looks for each expected message in what it printed.
 */
using Newtonsoft.Json.Linq;

namespace Hydraulic.Tests;

/// <summary>The host loads the module, validates and publishes a configuration.</summary>
public class StartTests
{
    [Fact]
    public async Task HostPublishesTheConfigurationAndServesTheModuleRoutes()
    {
        // Arguments writes the configuration to a new temporary folder and asks for port 0, so the
        // host binds a free port and the client's base address comes from the bound URL.
        await using var host = await ServedHost.StartAsync(ServedHost.Arguments(ServedHost.Configuration()));

        var response = await host.Client.GetAsync("api/hydraulic/thematicmaps/features/FLOWMAP");

        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        Assert.Contains("Configuration published", host.Output.ToString());
    }

    [Fact]
    public async Task AConfigurationWithAnErrorIsRefusedWithTheModuleMessage()
    {
        var configuration = ServedHost.Configuration();
        // The next three edits each seed one error named by a later assertion: an empty links
        // list, a run history of one hour and a negative storage volume.
        ServedHost.Entity(configuration, "Test branch")["LinksConfiguration"] = new JArray();
        ServedHost.Entity(configuration, "Test run")["RunHistoryToKeep"] = "01:00:00";
        ServedHost.Entity(configuration, "Test branch")["MaximumStorageVolume"] = -1;
        ((JObject)ServedHost.Entity(configuration, "Flow map")["TimeSeries"][0]).Remove("ColorScale");
        // Nothing below may fail the validation itself: a model without structure, attached equipment not yet
        // chosen, a branch without links, constraint sets with a missing collection, a boundary on a node.
        ServedHost.Entity(configuration, "Test model")["SerializedModelStructure"] = "";
        // Equipment giving only a node has no type, so the expected NotSupported message is
        // formatted with an empty type.
        ServedHost.Entity(configuration, "Test branch")["Equipments"] = JArray.Parse("[{\"Node\": \"N1\"}, {\"Node\": \"N2\"}]");
        // A deep copy, so nulling its links and dropping its equipment leaves Test branch as
        // edited above.
        var spare = (JObject)ServedHost.Entity(configuration, "Test branch").DeepClone();
        spare["Id"] = "00000000-0000-0000-0000-000000000070";
        spare["Name"] = "Spare branch";
        spare["LinksConfiguration"] = null;
        spare.Remove("Equipments");
        var entities = (JArray)configuration["Entities"];
        entities.Add(spare);
        entities.Add(JObject.Parse("{\"$type\": \"LevelBoundaryConfiguration\", \"Id\": \"00000000-0000-0000-0000-000000000073\", \"Name\": \"Outfall\", \"ParentId\": \"00000000-0000-0000-0000-000000000010\", " +
            "\"LevelBoundaryConditionalTimeSeries\": {\"TimeSeriesCollection\": [{\"NodeId\": \"N3\"}]}}"));
        foreach (var (id, link) in new[] { ("71", "X1"), ("72", "X2") })
        {
            entities.Add(JObject.Parse($"{{\"$type\": \"EquipmentConstraints\", \"Id\": \"00000000-0000-0000-0000-0000000000{id}\", \"Name\": \"Set {link}\", \"ParentId\": \"00000000-0000-0000-0000-000000000010\", " +
                $"\"EquipmentConstraintHydraulicSingleElementRulesMapping\": [{{\"PlantEntityMnemonic\": \"P{link}\", \"ModelEntityIdentifier\": \"{link}\"}}], \"EquipmentConstraintPumpGroupControlRulesMapping\": null}}"));
        }

        // No verb is appended; a host that cannot be created comes back as exit code 2.
        var (code, output) = await ServedHost.RunVerbAsync(ServedHost.Arguments(configuration));

        Assert.NotEqual(0, code);
        Assert.Contains($"Error: Test branch: {FendaVia.Influx.Model.Hydraulic.HydraulicResourcesUI.BranchLinksListIsEmpty}", output);
        Assert.Contains($"Error: Test run: {FendaVia.Influx.Model.Hydraulic.HydraulicResourcesUI.RunHistoryLesserThanInitialization}", output);
        Assert.Contains($"Error: Test branch: {FendaVia.Influx.Model.Hydraulic.HydraulicResourcesUI.MaximumStorageVolume}: the value must not be negative.", output);
        Assert.Contains($"Error: Flow map: HydraulicModelMapViewTimeSeriesConfiguration: {FendaVia.Influx.Model.Hydraulic.HydraulicResourcesUI.ColorScale}: the reference", output);
        Assert.Contains($"Error: Test model: {FendaVia.Influx.Model.Hydraulic.HydraulicResourcesUI.MissingOrInvalidModelStructure}", output);
        // The resource text before X2 and the newline after it make the match fail if the second
        // set's message named X1 as well.
        Assert.Contains($"Error: Test model: {string.Format(FendaVia.Influx.Model.Hydraulic.HydraulicResourcesUI.InvalidModelStructureLink, "X2")}{Environment.NewLine}", output); // each set its own ids
        Assert.Contains($"Error: Outfall: {string.Format(FendaVia.Influx.Model.Hydraulic.HydraulicResourcesUI.InvalidNode, "N3")}", output);
        Assert.Contains($"NotSupported: Test branch: {string.Format(FendaVia.Influx.Model.Hydraulic.HydraulicResourcesUI.WrongBranchAttachedEquipmentType, "", "SensorWithLevel,RectangularGate")}", output);
        // Its absence shows the malformed entities became messages rather than stopping the
        // validation.
        Assert.DoesNotContain("validation failed", output);
        Assert.DoesNotContain("Configuration published", output);
    }
}
