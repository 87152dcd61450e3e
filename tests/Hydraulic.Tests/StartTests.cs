using Newtonsoft.Json.Linq;

namespace Hydraulic.Tests;

/// <summary>J1 and J2: the host loads the module, validates and publishes a configuration.</summary>
public class StartTests
{
    [Fact]
    public async Task HostPublishesTheConfigurationAndServesTheModuleRoutes()
    {
        await using var host = await ServedHost.StartAsync(ServedHost.Arguments(ServedHost.Configuration()));

        var response = await host.Client.GetAsync("api/hydraulic/thematicmaps/features/FLOWMAP");

        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        Assert.Contains("Configuration published", host.Output.ToString());
    }

    [Fact]
    public async Task AConfigurationWithAnErrorIsRefusedWithTheModuleMessage()
    {
        var configuration = ServedHost.Configuration();
        ServedHost.Entity(configuration, "Test branch")["LinksConfiguration"] = new JArray();
        ServedHost.Entity(configuration, "Test run")["RunHistoryToKeep"] = "01:00:00";
        ServedHost.Entity(configuration, "Test branch")["MaximumStorageVolume"] = -1;
        ((JObject)ServedHost.Entity(configuration, "Flow map")["TimeSeries"][0]).Remove("ColorScale");

        var (code, output) = await ServedHost.RunVerbAsync(ServedHost.Arguments(configuration));

        Assert.NotEqual(0, code);
        Assert.Contains($"Error: Test branch: {FendaVia.Influx.Model.Hydraulic.HydraulicResourcesUI.BranchLinksListIsEmpty}", output);
        Assert.Contains($"Error: Test run: {FendaVia.Influx.Model.Hydraulic.HydraulicResourcesUI.RunHistoryLesserThanInitialization}", output);
        Assert.Contains($"Error: Test branch: {FendaVia.Influx.Model.Hydraulic.HydraulicResourcesUI.MaximumStorageVolume}: the value must not be negative.", output);
        Assert.Contains($"Error: Flow map: HydraulicModelMapViewTimeSeriesConfiguration: {FendaVia.Influx.Model.Hydraulic.HydraulicResourcesUI.ColorScale}: the reference", output);
        Assert.DoesNotContain("Configuration published", output);
    }
}
