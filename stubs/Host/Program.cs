// Stand-in of the platform server: loads the hydraulic module and the engine stand-in, publishes a
// configuration, then serves the module's API and runs its tasks, or does one verb and exits.
namespace HydraulicHost;

using System.Globalization;
using FendaVia.ComputeManager.Client;
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Influx;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Entities.Models;
using FendaVia.Influx.Configuration.Export;
using FendaVia.Influx.EquipmentConstraint;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Model.Hydraulic;
using FendaVia.Influx.Module;
using FendaVia.Influx.OfflineSimulation;
using HydraulicEngine;
using Lordetro.Em2s.Application.Configurator;
using Lordetro.Em2s.Application.TimeSeries;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Newtonsoft.Json.Linq;

public static class Program
{
    public static async Task<int> Main(string[] args)
    {
        try
        {
            using var host = HostRuntime.Create(args, Console.Out);
            return host == null ? 2 : await host.RunAsync(CancellationToken.None);
        }
        catch (Exception ex) when (ex is HostException or InvalidDataException or FileNotFoundException)
        {
            Console.Error.WriteLine(ex.Message);
            return 1;
        }
    }
}

/// <summary>A refusal of the command line, told to the user as it is.</summary>
public sealed class HostException(string message) : Exception(message);

/// <summary>The started host: the modules set up, the configuration published, the web app built.</summary>
public sealed class HostRuntime : IDisposable
{
    private readonly string[] verb;
    private readonly TextWriter output;
    private readonly InfluxModule[] modules = { new HydraulicModule(), new EngineModule() };

    private HostRuntime(string[] verb, TextWriter output)
    {
        this.verb = verb;
        this.output = output;
    }

    public WebApplication App { get; private set; }

    public EntityStore Store { get; private set; }

    public string RunsFolder { get; private set; }

    public ConfiguratorOptions Configurator { get; private set; }

    /// <summary>
    /// Command line: <c>&lt;configuration file&gt; [verb arguments] [--urls URL] [--runs FOLDER]</c>.
    /// Returns null when the configuration does not validate (the errors are printed).
    /// </summary>
    public static HostRuntime Create(string[] args, TextWriter output)
    {
        var words = args.ToList();
        var urls = TakeOption(words, "--urls");
        var runs = TakeOption(words, "--runs");
        if (words.Count == 0)
        {
            throw new HostException("Usage: <configuration file> [run|offline|export|configurator ...] [--urls URL] [--runs FOLDER]");
        }

        var host = new HostRuntime(words.Skip(1).ToArray(), output);
        return host.Start(words[0], urls, runs) ? host : null;
    }

    private bool Start(string configurationFile, string urls, string runs)
    {
        var settings = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "hostsettings.json")));
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseUrls(urls ?? (string)settings["Urls"]);
        RunsFolder = Path.GetFullPath(runs ?? (string)settings["RunsFolder"]);
        EngineRunService.RunsFolder = RunsFolder;
        foreach (var profile in (JObject)settings["ComputeProfiles"])
        {
            RemoteProcess.Profiles[profile.Key] = ((string)profile.Value).Replace("{EngineDll}", typeof(EngineModule).Assembly.Location);
        }

        // Setup and OnInitialize of every module, as the platform does before it reads a configuration.
        var services = builder.Services;
        var setup = new ExecutionApplicationModuleSetup(services);
        var initialization = new RuntimeInitializationContext(services);
        Configurator = initialization.Features.ConfiguratorOptions;
        Configurator.RegisterObjectEntitiesFromAssembly(typeof(EntityBase).Assembly);
        foreach (var module in modules)
        {
            module.Setup(setup);
            module.Initialize(initialization);
        }

        // Publish: load, validate, save hooks and simulation initialization.
        var loader = new ConfigurationLoader(Configurator.ObjectTypes);
        loader.Load(configurationFile);
        Store = new EntityStore(loader.Entities);
        Store.ResolveReferences();
        loader.ResolveLinks(Store.GetEntityIfExists);
        var messages = ConfigurationValidator.Validate(Store);
        foreach (var message in messages)
        {
            output.WriteLine($"{message.Type}: {message.Entity?.Name ?? "configuration"}: {message.Message}");
        }

        if (messages.Any(m => m.Type != ObjectValidationErrorType.Warning))
        {
            output.WriteLine("The configuration is refused.");
            return false;
        }

        var saveContext = new InfluxEntitySaveChangesContext(Store);
        foreach (var entity in Store.Entities.OfType<InfluxEntity>().ToList())
        {
            entity.SaveInfluxEntity(saveContext);
            AddOwnedEntities(entity);
        }

        foreach (var entity in Store.Entities.OfType<InfluxEntity>().ToList())
        {
            entity.InitializeSimulation(new SimulationInitializationContext(Store));
        }

        Directory.CreateDirectory(RunsFolder);
        TimeSeriesSampleFile.Load(SamplesFolder, Store.Entities.OfType<TimeSeriesBase>());
        RegisterPlatformServices(services, loader);
        var mvc = services.AddControllers().AddNewtonsoftJson();
        foreach (var module in modules)
        {
            module.ConfigureMvc(mvc);
        }

        App = builder.Build();
        Store.ServiceProvider = App.Services;
        RunConfigurationBase.ServiceProvider = new ServiceProviderAdapter(App.Services);
        foreach (var module in modules)
        {
            module.Starting(new ExecutionApplicationModuleStartingContext(App.Services));
        }

        App.Use(RefuseBadRequests);
        App.MapControllers();
        output.WriteLine($"Configuration published: {Store.Entities.Count} entities.");
        return true;
    }

    private string SamplesFolder => Path.Combine(RunsFolder, "samples");

    private void RegisterPlatformServices(IServiceCollection services, ConfigurationLoader loader)
    {
        services.AddSingleton(Store);
        services.AddSingleton<IEntityStore>(Store);
        services.AddSingleton<IExecutionEntityStore>(Store);
        services.AddSingleton(sp =>
        {
            var manager = new EquipmentConstraintManager(sp.GetServices<EquipmentConstraintExtender>());
            manager.Constraints.AddRange(loader.EquipmentConstraints.Select(c => c.Constraint));
            return manager;
        });
        services.AddSingleton<IEquipmentConstraintManager>(sp => sp.GetRequiredService<EquipmentConstraintManager>());
        services.AddSingleton<ConfigurationExportManager>();
        services.AddSingleton<IConfigurationExportManager>(sp => sp.GetRequiredService<ConfigurationExportManager>());
        services.AddSingleton(sp => new PersistingTimeSeriesManager(SamplesFolder));
        services.AddSingleton<ITimeSeriesManager>(sp => sp.GetRequiredService<PersistingTimeSeriesManager>());
        services.AddSingleton<ITimeSeriesForecastDataManager>(sp => sp.GetRequiredService<PersistingTimeSeriesManager>());
        services.AddSingleton<IComputeDispatcherFactory>(_ => new ComputeDispatcherFactory(output));
        services.TryAddSingleton<IQuantityService, QuantityService>();
        services.AddSingleton<InfluxTaskScheduler>();
        services.AddSingleton<ITaskRegistrationService>(sp => sp.GetRequiredService<InfluxTaskScheduler>());
        services.AddSingleton<IModelExecutionRepository>(new ModelExecutionRepository(RunsFolder));
    }

    /// <summary>Entities a save hook created under an owned reference join the store as children of their owner.</summary>
    private void AddOwnedEntities(EntityBase owner)
    {
        var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
        for (var type = owner.GetType(); type != typeof(object); type = type.BaseType)
        {
            foreach (var property in type.GetProperties(flags | System.Reflection.BindingFlags.DeclaredOnly))
            {
                if (property.GetIndexParameters().Length == 0 && property.GetValue(owner) is IEntityReference { Entity: EntityBase entity }
                    && Store.GetEntityIfExists(entity.Id) == null)
                {
                    entity.Parent = owner;
                    Store.Add(entity);
                }
            }
        }
    }

    /// <summary>Serves with the scheduler when no verb is given; else does the verb.</summary>
    public async Task<int> RunAsync(CancellationToken cancellationToken)
    {
        switch (verb.FirstOrDefault())
        {
            case null:
                await StartServingAsync(cancellationToken);
                await App.WaitForShutdownAsync(cancellationToken);
                return 0;
            case "run":
                return RunManual();
            case "offline":
                return RunOffline();
            case "export":
                foreach (var file in App.Services.GetRequiredService<ConfigurationExportManager>().WriteAll(Store.Entities, Argument(verb.ToList(), 1, "export <folder>")))
                {
                    output.WriteLine($"Written {file}");
                }

                return 0;
            case "configurator":
                ConfiguratorPrinter.Print(Configurator, App.Services.GetRequiredService<EquipmentConstraintManager>().Configurations, output);
                return 0;
            default:
                throw new HostException($"Unknown verb '{verb[0]}'.");
        }
    }

    /// <summary>Serves the module's routes and starts the scheduler, which runs the registered tasks until the app stops.</summary>
    public async Task StartServingAsync(CancellationToken cancellationToken)
    {
        await App.StartAsync(cancellationToken);
        output.WriteLine($"Serving on {string.Join(", ", App.Urls)}");
        _ = App.Services.GetRequiredService<InfluxTaskScheduler>().Start(
            (key, time, startup) => NewContext(new InfluxTaskExecutionContext(), time, startup, App.Lifetime.ApplicationStopping), App.Lifetime.ApplicationStopping);
    }

    /// <summary><c>run &lt;run configuration&gt; [--time-of-forecast UTC] [--cold-start]</c>: one manual run with the task's default options.</summary>
    private int RunManual()
    {
        var words = verb.ToList();
        var timeOfForecast = TakeOption(words, "--time-of-forecast");
        var coldStart = words.Remove("--cold-start");
        var task = FindRunConfiguration(Argument(words, 1, "run <run configuration>")).CreateAssociatedTask();
        var options = (HydraulicModelRunUserParameters)task.GetUserRunDefaultOptions();
        if (timeOfForecast != null)
        {
            options.TimeOfForecast = ParseUtc(timeOfForecast);
        }

        options.ForceColdStart |= coldStart;
        var context = NewContext(new InfluxTaskExecutionContext { IsManualExecution = true, UserParameters = options }, DateTime.UtcNow, false, CancellationToken.None);
        return Report(() => task.Execute(context));
    }

    /// <summary><c>offline &lt;run configuration&gt; &lt;start&gt; &lt;end&gt; [--single-step]</c>: replays the period step by step.</summary>
    private int RunOffline()
    {
        var words = verb.ToList();
        var singleStep = words.Remove("--single-step");
        const string usage = "offline <run configuration> <start UTC> <end UTC> [--single-step]";
        var runConfiguration = FindRunConfiguration(Argument(words, 1, usage));
        DateTime start = ParseUtc(Argument(words, 2, usage)), end = ParseUtc(Argument(words, 3, usage));
        if (end <= start)
        {
            throw new HostException("The end of the period must come after its start.");
        }

        var task = runConfiguration.CreateAssociatedOfflineTask();
        var period = runConfiguration.InfluxScheduler.Period.TimeSpan;
        var steps = singleStep ? new[] { end } : Enumerable.Range(1, (int)((end - start) / period)).Select(i => start + i * period).ToArray();
        if (steps.Length == 0)
        {
            throw new HostException($"The period holds no scheduler period ({period}) to run.");
        }

        var status = 0;
        foreach (var time in steps)
        {
            var context = NewContext(new OfflineSimulationExecutionContext
            {
                EndTime = end,
                InitializationStartTime = start,
                SingleStepMode = singleStep,
                TimeStep = period
            }, time, time == steps[0], CancellationToken.None);
            status |= Report(() => task.ExecuteOffline((OfflineSimulationExecutionContext)context));
        }

        return status;
    }

    private static string Argument(List<string> words, int index, string usage)
    {
        return index < words.Count ? words[index] : throw new HostException($"Usage: {usage}");
    }

    private RunConfiguration FindRunConfiguration(string name) =>
        Store.GetEntities<RunConfiguration>().FirstOrDefault(r => r.Name == name)
        ?? throw new HostException($"Unknown run configuration '{name}'.");

    private int Report(Action run)
    {
        try
        {
            run();
            output.WriteLine("Run succeeded.");
            return 0;
        }
        catch (Exception ex)
        {
            output.WriteLine($"Run failed: {ex.Message}");
            return 1;
        }
    }

    private InfluxTaskExecutionContext NewContext(InfluxTaskExecutionContext context, DateTime time, bool startup, CancellationToken cancellationToken)
    {
        context.ServiceProvider = new ServiceProviderAdapter(App.Services);
        context.EntityStore = Store;
        context.ModelExecutionRepository = App.Services.GetRequiredService<IModelExecutionRepository>();
        context.Progress = new TaskProgress("Hydraulic model run", output);
        context.CancellationToken = cancellationToken;
        context.CurrentTime = time;
        context.IsStartupTask = startup;
        return context;
    }

    /// <summary>Argument mistakes of the module's routes answer 400 with their message.</summary>
    private static async Task RefuseBadRequests(HttpContext context, Func<Task> next)
    {
        try
        {
            await next();
        }
        catch (Exception ex) when (ex is ArgumentException or WebServiceValidationException or FormatException)
        {
            context.Response.StatusCode = StatusCodes.Status400BadRequest;
            await context.Response.WriteAsync(ex.Message);
        }
    }

    private static DateTime ParseUtc(string text) =>
        DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var time)
            ? time
            : throw new HostException($"'{text}' is not a date and time (UTC, e.g. 2024-03-01T10:00:00Z).");

    private static string TakeOption(List<string> words, string name)
    {
        var index = words.IndexOf(name);
        if (index < 0)
        {
            return null;
        }

        var value = index + 1 < words.Count ? words[index + 1] : throw new HostException($"{name} needs a value.");
        words.RemoveRange(index, 2);
        return value;
    }

    public void Dispose() => (App as IDisposable)?.Dispose();
}

/// <summary>Saves into the series like the platform, and keeps what runs saved under the runs folder.</summary>
public sealed class PersistingTimeSeriesManager(string folder) : ITimeSeriesManager, ITimeSeriesForecastDataManager
{
    private readonly TimeSeriesManager inner = new();

    public async Task SaveDataSamplesAsync<T>(IReadOnlyCollection<TimeSeriesDataSamples<T>> dataSamples, CancellationToken cancellationToken = default)
    {
        await inner.SaveDataSamplesAsync(dataSamples, cancellationToken);
        TimeSeriesSampleFile.Save(folder, dataSamples.Select(d => d.TimeSeries));
    }

    public async Task SaveDataSamplesAsync<T>(IReadOnlyCollection<TimeSeriesForecastDataSamples<T>> dataSamples, CancellationToken cancellationToken = default)
    {
        await inner.SaveDataSamplesAsync(dataSamples, cancellationToken);
        TimeSeriesSampleFile.Save(folder, dataSamples.Select(d => d.TimeSeries));
    }
}
