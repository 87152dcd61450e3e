// Stand-in hydraulic engine: the files the run service and the solver exchange in a run folder (inputs, results).
using System.Text.Json;
using System.Text.Json.Serialization;

namespace HydraulicEngine;

/// <summary>Names and JSON form of the run folder's files.</summary>
public static class EngineFiles
{
    public const string InputsFileName = "EngineInputs.json";
    public const string ResultsFileName = "EngineResults.json";

    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() }
    };

    public static string InputsPath(string runDirectory) => Path.Combine(runDirectory, InputsFileName);

    public static string ResultsPath(string runDirectory) => Path.Combine(runDirectory, ResultsFileName);

    public static void WriteInputs(string runDirectory, SolverInputs inputs) =>
        File.WriteAllText(InputsPath(runDirectory), JsonSerializer.Serialize(inputs, Options));

    public static SolverInputs ReadInputs(string runDirectory) =>
        Read<SolverInputs>(InputsPath(runDirectory), "inputs");

    /// <summary>Written to a temporary file first, so a results file is never half written.</summary>
    public static void WriteResults(string runDirectory, SolverResults results)
    {
        var path = ResultsPath(runDirectory);
        File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(results, Options));
        File.Move(path + ".tmp", path, overwrite: true);
    }

    public static SolverResults ReadResults(string runDirectory) =>
        Read<SolverResults>(ResultsPath(runDirectory), "results");

    private static T Read<T>(string path, string what)
    {
        if (!File.Exists(path))
        {
            throw new FileNotFoundException($"The {what} file {path} does not exist.", path);
        }

        return JsonSerializer.Deserialize<T>(File.ReadAllText(path), Options)
               ?? throw new InvalidDataException($"The {what} file {path} is empty.");
    }
}

/// <summary>What the solver needs for one run: the run window, the network, the boundary inputs and the control rules.</summary>
public class SolverInputs
{
    public string RunName { get; set; }
    public int RunId { get; set; }
    public int? PreviousRunId { get; set; }
    public string PreviousRunDirectory { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime TimeOfForecast { get; set; }
    public DateTime EndTime { get; set; }
    public double TimeStepSeconds { get; set; }
    public List<SolverNode> Nodes { get; set; } = new();
    public List<SolverLink> Links { get; set; } = new();
    public List<SolverCatchment> Catchments { get; set; } = new();
    /// <summary>Inflows (m3/s) entering at a node.</summary>
    public List<SolverBoundary> FlowBoundaries { get; set; } = new();
    /// <summary>Water levels (m) imposed at a node.</summary>
    public List<SolverBoundary> LevelBoundaries { get; set; } = new();
    /// <summary>Rain depth (mm) per time step falling on a catchment, stamped at the start of its step.</summary>
    public List<SolverBoundary> RainBoundaries { get; set; } = new();
    public List<SolverRule> ControlRules { get; set; } = new();
}

public class SolverNode
{
    public string Id { get; set; }
    public string Type { get; set; }
    public double GroundElevation { get; set; }
    /// <summary>Plan area (m2) of the node's storage, when the model gives one.</summary>
    public double? SurfaceArea { get; set; }
}

public class SolverLink
{
    public string Id { get; set; }
    public string Type { get; set; }
    public string UpstreamNode { get; set; }
    public string DownstreamNode { get; set; }
    public double Length { get; set; }
    public double UpstreamInvert { get; set; }
    public double DownstreamInvert { get; set; }
    public double UpstreamRoof { get; set; }
    public double DownstreamRoof { get; set; }
    /// <summary>Full volume (m3) of the link, 0 when unknown.</summary>
    public double Volume { get; set; }
}

public class SolverCatchment
{
    public string Id { get; set; }
    /// <summary>Node the catchment drains to (null: its runoff leaves the network).</summary>
    public string OutletNode { get; set; }
    /// <summary>Area (m2) receiving the rain.</summary>
    public double Area { get; set; }
}

/// <summary>Time values for one model element (node or catchment).</summary>
public class SolverBoundary
{
    public string ElementId { get; set; }
    public List<SolverValue> Values { get; set; } = new();
}

public class SolverValue
{
    public DateTime Time { get; set; }
    public double Value { get; set; }
}

/// <summary>A control rule: Kind is the module's ControlRuleType name (Flow, Level, State, Position, Unknown).</summary>
public class SolverRule
{
    public string Kind { get; set; }
    public string LinkId { get; set; }
    /// <summary>Node whose level a Level rule targets.</summary>
    public string NodeId { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public int Priority { get; set; }
    public double Value { get; set; }
    /// <summary>For Position rules: AbsolutePosition (m) or OpeningPercentage (0-100).</summary>
    public string PositionType { get; set; }
}

/// <summary>The solver's output: the computed time steps and one series per element and result type.</summary>
public class SolverResults
{
    public List<DateTime> Times { get; set; } = new();
    public List<SolverElementResult> Results { get; set; } = new();
}

public class SolverElementResult
{
    /// <summary>Link, Node or Catchment.</summary>
    public string Kind { get; set; }
    public string Id { get; set; }
    /// <summary>The module's HydraulicModelResultType name.</summary>
    public string Type { get; set; }
    /// <summary>One value per entry of <see cref="SolverResults.Times"/>.</summary>
    public List<double> Values { get; set; } = new();
}
