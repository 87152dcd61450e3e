// Stand-in hydraulic engine: the run service the module's HydraulicModelTask drives (start info, run folder, inputs, solver run, results).
using System.Globalization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Model.Hydraulic;
using FendaVia.Influx.Model.Hydraulic.Execution;
using FendaVia.Influx.TimeSeries;

namespace HydraulicEngine;

/// <summary>
/// Runs <see cref="EngineHydraulicModel"/> models: each run gets a folder under <see cref="RunsFolder"/>, its inputs
/// are written there, the solver (this project's program) runs on it through the compute manager, and its results
/// file is read back.
/// </summary>
public class EngineRunService : HydraulicModelRunService
{
    /// <summary>Host setting: folder of the runs (each run's folder is &lt;RunsFolder&gt;/hydraulic/&lt;run configuration&gt;/&lt;run number&gt;).</summary>
    public static string RunsFolder { get; set; }

    /// <summary>Host setting: executable profile of the solver; RemoteProcess.Profiles must map it to a command.</summary>
    public static string ExecutableProfileName { get; set; } = "HydraulicSolver";

    /// <summary>Step of the boundary inputs and of the solver.</summary>
    public static TimeSpan DefaultTimeStep { get; set; } = TimeSpan.FromMinutes(5);

    /// <summary>Where the remote execution writes its start and end lines.</summary>
    public static ILogger Logger { get; set; } = NullLogger.Instance;

    private const string RunInformationResource = "Hydraulic solver started on {0} (process {1})";

    public override HydraulicModelRunUserParameters GetUserRunDefaultOptions(RunConfiguration runConfiguration)
    {
        ValidationHelper.IsNotNull(runConfiguration);

        var timeOfForecast = RoundToPeriod(DateTime.UtcNow, runConfiguration);
        return new HydraulicModelRunUserParameters
        {
            TimeOfForecast = timeOfForecast,
            HindcastMinutes = (int)runConfiguration.Hindcast.TotalMinutes,
            ForecastMinutes = (int)runConfiguration.Forecast.GetForecast(timeOfForecast).TotalMinutes,
            ForceColdStart = false
        };
    }

    /// <summary>
    /// Scheduled run: the context's time rounded down to the scheduler period, the configuration's hindcast and
    /// forecast. Manual run: the user's options (the configuration's defaults when the user gave none).
    /// </summary>
    public override HydraulicModelRunStartInfo CreateRunStartInfo(IInfluxTaskExecutionContext context, RunConfiguration runConfiguration)
    {
        ValidationHelper.IsNotNull(context);
        ValidationHelper.IsNotNull(runConfiguration);

        if (context is InfluxTaskExecutionContext { IsManualExecution: true } manualContext)
        {
            var options = manualContext.UserParameters as HydraulicModelRunUserParameters ?? GetUserRunDefaultOptions(runConfiguration);
            return new HydraulicModelRunStartInfo
            {
                IsManualExecution = true,
                ForceColdStart = options.ForceColdStart,
                TimeOfForecast = ToUtc(options.TimeOfForecast),
                Hindcast = TimeSpan.FromMinutes(options.HindcastMinutes),
                Forecast = TimeSpan.FromMinutes(options.ForecastMinutes),
                InputTimeStep = DefaultTimeStep
            };
        }

        var timeOfForecast = RoundToPeriod(ToUtc(context.CurrentTime), runConfiguration);
        return CreateOfflineRunStartInfo(timeOfForecast, runConfiguration.Hindcast,
            runConfiguration.Forecast.GetForecast(timeOfForecast), runConfiguration);
    }

    public override HydraulicModelRunStartInfo CreateOfflineRunStartInfo(DateTime timeOfForecast, TimeSpan hindcast, TimeSpan forecast, RunConfiguration runConfiguration)
    {
        return new HydraulicModelRunStartInfo
        {
            TimeOfForecast = ToUtc(timeOfForecast),
            Hindcast = hindcast,
            Forecast = forecast,
            InputTimeStep = DefaultTimeStep
        };
    }

    /// <summary>Creates and saves the run record (which gives the run number), then its folder and run information.</summary>
    public override ModelExecution Initialize(HydraulicModelInitializationContext context)
    {
        ValidationHelper.IsNotNull(context);
        ValidationHelper.IsNotNull(context.RunStartInfo);
        ValidationHelper.IsNotNull(context.RunConfiguration);
        if (string.IsNullOrWhiteSpace(RunsFolder))
        {
            throw new InvalidOperationException("The runs folder of the hydraulic engine (EngineRunService.RunsFolder) is not set.");
        }

        var startInfo = context.RunStartInfo;
        var runConfiguration = context.RunConfiguration;
        var repository = context.TaskExecutionContext.ModelExecutionRepository;
        var execution = new HydraulicModelExecution<HydraulicModel>(null)
        {
            Name = runConfiguration.Name,
            ForecastTime = startInfo.TimeOfForecast,
            Hindcast = startInfo.Hindcast,
            Forecast = startInfo.Forecast,
            PreviousRunId = context.PreviousRun?.Id,
            RunConfigurationId = runConfiguration.Id,
            ExecutionMachine = Environment.MachineName
        };
        repository.Save(execution);

        execution.RunDirectory = Path.Combine(Path.GetFullPath(RunsFolder), "hydraulic", SafeName(runConfiguration.Name), execution.RunNumber);
        Directory.CreateDirectory(execution.RunDirectory);
        repository.Save(execution);
        execution.SaveRunInformation();

        context.Progress?.ReportOperation($"Run {execution.RunNumber} in {execution.RunDirectory} " +
                                          (context.PreviousRun == null ? "(cold start)" : $"(hotstart from run {context.PreviousRun.Id})"));
        return execution;
    }

    /// <summary>Writes the solver's inputs file: run window and step, network, boundary inputs and control rules.</summary>
    public override void SetUpInputs(HydraulicModelSetUpContext context)
    {
        ValidationHelper.IsNotNull(context);
        ValidationHelper.IsNotNull(context.RunStartInfo);
        ValidationHelper.IsNotNull(context.ModelExecution);
        ValidationHelper.IsNotNull(context.RunConfiguration);

        var startInfo = context.RunStartInfo;
        var model = context.RunConfiguration.Model ?? throw new InvalidOperationException("The run configuration has no model.");
        var structure = model.ModelStructure ?? throw new InvalidOperationException($"The model '{model.Name}' has no structure.");
        var nodes = structure.GetAllNodes();
        var inputs = new SolverInputs
        {
            RunName = context.ModelExecution.Name,
            RunId = context.ModelExecution.Id,
            PreviousRunId = context.PreviousRun?.Id,
            PreviousRunDirectory = context.PreviousRun?.RunDirectory,
            StartTime = startInfo.StartTime,
            TimeOfForecast = startInfo.TimeOfForecast,
            EndTime = startInfo.EndTime,
            TimeStepSeconds = startInfo.InputTimeStep.TotalSeconds,
            Nodes = nodes.Select(n => new SolverNode
            {
                Id = n.Id,
                Type = n.Type.ToString(),
                GroundElevation = n.GroundElevation,
                SurfaceArea = GetDouble(n, "SurfaceArea")
            }).ToList(),
            Links = structure.GetAllLinks().Select(l => new SolverLink
            {
                Id = l.Id,
                Type = l.Type.ToString(),
                UpstreamNode = l.UpstreamNodeId,
                DownstreamNode = l.DownstreamNodeId,
                Length = l.Length,
                UpstreamInvert = l.UpstreamInvert,
                DownstreamInvert = l.DownstreamInvert,
                UpstreamRoof = l.UpstreamRoof,
                DownstreamRoof = l.DownstreamRoof,
                Volume = l.Volume
            }).ToList(),
            Catchments = structure.GetAllCatchments().Select(c => new SolverCatchment
            {
                Id = c.Id,
                OutletNode = GetString(c, "OutletNode") ?? nodes.FirstOrDefault(n => n.Id == c.Id)?.Id,
                Area = GetDouble(c, "Area") ?? PolygonArea(c.Polygon)
            }).ToList(),
            FlowBoundaries = (context.FlowBoundaries ?? Enumerable.Empty<HydraulicModelElementBoundariesInput>())
                .Select(b => ToBoundary(b.ModelElementId, b.Values)).ToList(),
            LevelBoundaries = (context.LevelBoundaries ?? Enumerable.Empty<HydraulicModelElementBoundariesInput>())
                .Select(b => ToBoundary(b.ModelElementId, b.Values)).ToList(),
            RainBoundaries = (context.RainBoundaries ?? Enumerable.Empty<HydraulicModelStandardRainBoundariesInput>())
                .Select(b => ToBoundary(b.ModelElementId, b.GetRainValues<double>(startInfo.StartTime, startInfo.EndTime, startInfo.InputTimeStep).ToList()))
                .ToList(),
            ControlRules = (context.ControlRules ?? Enumerable.Empty<ControlRuleBase>()).Select(ToRule).ToList()
        };

        EngineFiles.WriteInputs(context.ModelExecution.RunDirectory, inputs);
        context.Progress?.ReportOperation($"Inputs written: {inputs.FlowBoundaries.Count} flow, {inputs.LevelBoundaries.Count} level and " +
                                          $"{inputs.RainBoundaries.Count} rain boundaries, {inputs.ControlRules.Count} control rules");
    }

    /// <summary>
    /// Runs the solver through the compute manager on the run folder and saves its output as the model log.
    /// The solver writes its results file only when it succeeds: without it the run fails with the solver's output.
    /// </summary>
    public override string Execute(HydraulicModelRunContext context, ModelExecution modelExecution)
    {
        ValidationHelper.IsNotNull(context);
        ValidationHelper.IsNotNull(modelExecution);
        var runDirectory = context.RunDirectory ?? modelExecution.RunDirectory;
        ValidationHelper.IsNotNullOrWhiteSpace(runDirectory);

        var resultsFile = EngineFiles.ResultsPath(runDirectory);
        File.Delete(resultsFile);

        var information = RemoteExecutionBehavior.PrepareRunInformation(new RemoteProcessInformationContext
        {
            ExecutableProfileName = ExecutableProfileName,
            RemoteNodeAddress = Environment.MachineName,
            RunDirectory = runDirectory,
            ExecutionTimeout = context.RunConfiguration?.Timeout ?? TimeSpan.Zero,
            ProcessStartLog = $"Starting the hydraulic solver ({ExecutableProfileName}) on {runDirectory}",
            Logger = Logger
        });

        var output = RemoteExecutionBehavior.Execute(information, new RemoteExecutionContext
        {
            JobUniqueName = $"{modelExecution.Name}-{modelExecution.Id:00000000}",
            JobDescription = $"Hydraulic run {modelExecution.Id} of '{modelExecution.Name}'",
            TaskProgress = context.Progress,
            TaskProgressResource = RunInformationResource,
            CancellationToken = context.TaskExecutionContext?.CancellationToken ?? CancellationToken.None,
            EndOfProcess = $"Hydraulic solver finished for run {modelExecution.Id}",
            Logger = Logger
        }) ?? string.Empty;

        if (modelExecution is HydraulicModelExecution<HydraulicModel> execution)
        {
            execution.SaveModelLog(output);
        }

        if (!File.Exists(resultsFile))
        {
            throw new InvalidOperationException($"The hydraulic solver failed for run {modelExecution.Id}: {output.Trim()}");
        }

        return output;
    }

    /// <summary>One result per queried element and result type, from the solver's results file, within the query's window.</summary>
    public override IEnumerable<HydraulicModelElementResults> ReadResults(RunConfiguration runConfiguration, HydraulicReadResultQuery query)
    {
        ValidationHelper.IsNotNull(query);

        var solverResults = EngineFiles.ReadResults(query.RunDirectory);
        var series = solverResults.Results.ToDictionary(r => (r.Kind, r.Id, r.Type));
        var steps = Enumerable.Range(0, solverResults.Times.Count)
            .Where(i => solverResults.Times[i] >= query.StartTime && solverResults.Times[i] <= query.EndTime)
            .ToList();

        var results = new List<HydraulicModelElementResults>();
        foreach (var element in query.Elements)
        {
            var elements = element.Links.Select(l => (Kind: "Link", l.Id))
                .Concat(element.Nodes.Select(n => (Kind: "Node", n.Id)))
                .Concat(element.Catchments.Select(c => (Kind: "Catchment", c.Id)));
            foreach (var (kind, id) in elements)
            {
                var result = new HydraulicModelElementResults(id, element.Type);
                if (element.Type == HydraulicModelResultType.Pollutant)
                {
                    // The solver carries no pollutant: nothing enters the network, so the concentration is nil.
                    result.PollutantName = element.PollutantName ?? string.Empty;
                    result.Values = steps.Select(i => TimeValue<double>.Create(solverResults.Times[i], 0d)).ToList();
                }
                else if (series.TryGetValue((kind, id, element.Type.ToString()), out var values))
                {
                    result.Values = steps.Select(i => TimeValue<double>.Create(solverResults.Times[i], values.Values[i])).ToList();
                }
                else
                {
                    throw new InvalidOperationException($"The hydraulic solver gave no {element.Type} result for the {kind.ToLowerInvariant()} '{id}'.");
                }

                results.Add(result);
            }
        }

        return results;
    }

    public override IEnumerable<TimeSeriesTimeValues<TableField>> GetExtraTimeSeriesTimeValues(IHydraulicResultConversionService resultConversionService, HydraulicModel model, ILookup<HydraulicModelResultType, HydraulicModelElementResults> values) =>
        Enumerable.Empty<TimeSeriesTimeValues<TableField>>();

    public override IEnumerable<HydraulicReadResultElement> GetExtraQueriedElement(HydraulicModel model) =>
        Enumerable.Empty<HydraulicReadResultElement>();

    /// <summary>The latest successful run of this configuration whose time of forecast is in [startTime, endTime].</summary>
    public override ModelExecution GetLastRunSuccessfulExecution(IModelExecutionRepository modelExecutionRepository, HydraulicModelRunStartInfo startInfo, RunConfiguration runConfiguration, DateTime startTime, DateTime endTime)
    {
        ValidationHelper.IsNotNull(modelExecutionRepository);
        ValidationHelper.IsNotNull(runConfiguration);

        return modelExecutionRepository.GetExecutions(runConfiguration.Name)
            .OfType<HydraulicModelExecution<HydraulicModel>>()
            .Where(e => e.Success && e.RunConfigurationId == runConfiguration.Id)
            .Where(e => e.ForecastTime >= startTime && e.ForecastTime <= endTime)
            .OrderByDescending(e => e.ForecastTime)
            .ThenByDescending(e => e.Id)
            .FirstOrDefault();
    }

    public override IEnumerable<HydraulicModelElementBoundariesInput> GetAdditonalLevelBoundariesConditionsInput(IInfluxTaskExecutionContext context, RunConfiguration runConfiguration, DateTime start, DateTime end, DateTime timeOfForecast, TimeSpan timeStep) =>
        Enumerable.Empty<HydraulicModelElementBoundariesInput>();

    private static DateTime RoundToPeriod(DateTime time, RunConfiguration runConfiguration)
    {
        var period = runConfiguration.InfluxScheduler?.Period?.TimeSpan ?? TimeSpan.Zero;
        return period > TimeSpan.Zero ? time.RoundDate(period) : time;
    }

    private static DateTime ToUtc(DateTime time) => time.Kind switch
    {
        DateTimeKind.Utc => time,
        DateTimeKind.Local => time.ToUniversalTime(),
        _ => DateTime.SpecifyKind(time, DateTimeKind.Utc)
    };

    private static SolverBoundary ToBoundary(string elementId, IEnumerable<TimeValue<double>> values) => new()
    {
        ElementId = elementId,
        Values = (values ?? Enumerable.Empty<TimeValue<double>>())
            .Where(v => !v.IsMissing && double.IsFinite(v.Value))
            .Select(v => new SolverValue { Time = ToUtc(v.Time), Value = v.Value })
            .ToList()
    };

    private static SolverRule ToRule(ControlRuleBase rule) => new()
    {
        Kind = rule.Type.ToString(),
        LinkId = rule.LinkId,
        NodeId = (rule as INodeControlRule)?.NodeId,
        StartTime = rule.StartTime,
        EndTime = rule.EndTime,
        Priority = rule.Priority,
        Value = rule.Value,
        PositionType = (rule as GatePositionControlRule)?.OriginType.ToString()
    };

    private static string GetString(NetworkElement element, string key) =>
        element.ExtendedProperties?.GetAsDictionary() is { } properties && properties.TryGetValue(key, out var value) ? value : null;

    private static double? GetDouble(NetworkElement element, string key) =>
        double.TryParse(GetString(element, key), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : null;

    /// <summary>Area (m2) of a longitude/latitude polygon, on a local flat projection.</summary>
    private static double PolygonArea(IReadOnlyList<Location> polygon)
    {
        if (polygon == null || polygon.Count < 3)
        {
            return 0;
        }

        const double metresPerDegree = 111_320;
        var cosLatitude = Math.Cos(polygon.Average(p => p.Latitude) * Math.PI / 180);
        var sum = 0d;
        for (var i = 0; i < polygon.Count; i++)
        {
            var a = polygon[i];
            var b = polygon[(i + 1) % polygon.Count];
            sum += a.Longitude * cosLatitude * b.Latitude - b.Longitude * cosLatitude * a.Latitude;
        }

        return Math.Abs(sum) / 2 * metresPerDegree * metresPerDegree;
    }

    private static string SafeName(string name)
    {
        var invalid = Path.GetInvalidFileNameChars();
        var safe = new string((name ?? "run").Select(c => invalid.Contains(c) || char.IsWhiteSpace(c) ? '_' : c).ToArray());
        return string.IsNullOrWhiteSpace(safe) ? "run" : safe;
    }
}
