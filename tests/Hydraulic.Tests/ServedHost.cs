using HydraulicHost;
using Newtonsoft.Json.Linq;

namespace Hydraulic.Tests;

/// <summary>Starts the host stand-in as a user does, on a configuration of the test's own, in its own runs folder.</summary>
public sealed class ServedHost : IAsyncDisposable
{
    private ServedHost(HostRuntime runtime, StringWriter output)
    {
        Runtime = runtime;
        Output = output;
    }

    public HostRuntime Runtime { get; }

    public StringWriter Output { get; }

    public HttpClient Client { get; private set; }

    /// <summary>The test configuration (Data/network.json), to be changed by a test before it starts a host.</summary>
    public static JObject Configuration() => JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "network.json")));

    /// <summary>Entity of the configuration by name.</summary>
    public static JObject Entity(JObject configuration, string name) =>
        (JObject)configuration["Entities"].Single(e => (string)e["Name"] == name);

    /// <summary>Writes the configuration to a new folder (also the runs folder) and gives the command line of the host.</summary>
    public static string[] Arguments(JObject configuration, params string[] verb)
    {
        var folder = Directory.CreateTempSubdirectory("hydraulic-test-").FullName;
        var file = Path.Combine(folder, "configuration.json");
        File.WriteAllText(file, configuration.ToString());
        return new[] { file, "--runs", Path.Combine(folder, "runs"), "--urls", "http://127.0.0.1:0" }.Concat(verb).ToArray();
    }

    /// <summary>Runs one verb of the host to its end; returns the exit code and what it printed.</summary>
    public static async Task<(int Code, string Output)> RunVerbAsync(string[] arguments)
    {
        var output = new StringWriter();
        using var runtime = HostRuntime.Create(arguments, output);
        var code = runtime == null ? 2 : await runtime.RunAsync(CancellationToken.None);
        return (code, output.ToString());
    }

    /// <summary>Publishes the configuration and serves it on a free port of 127.0.0.1.</summary>
    public static async Task<ServedHost> StartAsync(string[] arguments)
    {
        var output = new StringWriter();
        var runtime = HostRuntime.Create(arguments, output) ?? throw new InvalidOperationException(output.ToString());
        var host = new ServedHost(runtime, output);
        await runtime.StartServingAsync(CancellationToken.None);
        host.Client = new HttpClient { BaseAddress = new Uri(runtime.App.Urls.First()) };
        return host;
    }

    public async ValueTask DisposeAsync()
    {
        Client?.Dispose();
        await Runtime.App.StopAsync();
        Runtime.Dispose();
    }
}
