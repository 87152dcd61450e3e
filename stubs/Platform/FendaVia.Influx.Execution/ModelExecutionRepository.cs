// Stand-in for the platform's run record repository: run records kept as XML files under the host's runs folder.
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;

namespace FendaVia.Influx.Execution;

public interface IModelExecutionRepository
{
    /// <summary>Stores the record; a record without Id (0) gets the next free run number.</summary>
    void Save(ModelExecution execution);

    /// <summary>Every stored record, by Id.</summary>
    IReadOnlyList<ModelExecution> GetAll();

    /// <summary>The stored records of that run name, by Id.</summary>
    IReadOnlyList<ModelExecution> GetExecutions(string name);
}

/// <summary>
/// Keeps one XML file per run in &lt;runs folder&gt;/executions/&lt;Id&gt;.xml: the base fields and the record's
/// CLR type as attributes, plus what the record adds with SerializeExtraInformation. Records are rebuilt by type.
/// </summary>
public class ModelExecutionRepository : IModelExecutionRepository
{
    private const string ElementName = "ModelExecution";
    private static readonly object SyncRoot = new();
    private readonly string folder;

    public ModelExecutionRepository(string runsFolder)
    {
        folder = Path.Combine(runsFolder, "executions");
    }

    public void Save(ModelExecution execution)
    {
        lock (SyncRoot)
        {
            Directory.CreateDirectory(folder);
            if (execution.Id == 0)
            {
                execution.Id = GetIds().DefaultIfEmpty(0).Max() + 1;
            }

            var element = new XElement(ElementName);
            element.AddAttribute("Type", execution.GetType().AssemblyQualifiedName);
            element.AddAttribute(nameof(ModelExecution.Id), execution.Id);
            element.AddAttribute(nameof(ModelExecution.Name), execution.Name);
            element.AddAttribute(nameof(ModelExecution.PreviousRunId), execution.PreviousRunId);
            element.AddAttribute(nameof(ModelExecution.RunDirectory), execution.RunDirectory);
            element.AddAttribute(nameof(ModelExecution.ForecastTime), execution.ForecastTime);
            element.AddAttribute(nameof(ModelExecution.Hindcast), execution.Hindcast);
            element.AddAttribute(nameof(ModelExecution.Forecast), execution.Forecast);
            element.AddAttribute(nameof(ModelExecution.StartTime), execution.StartTime);
            element.AddAttribute(nameof(ModelExecution.EndTime), execution.EndTime);
            element.AddAttribute(nameof(ModelExecution.Success), execution.Success);
            element.AddAttribute(nameof(ModelExecution.Errors), execution.Errors);
            execution.SerializeExtraInformation(element);
            element.Save(GetPath(execution.Id));
        }
    }

    public IReadOnlyList<ModelExecution> GetAll()
    {
        lock (SyncRoot)
        {
            return GetIds().OrderBy(id => id).Select(id => Read(XElement.Load(GetPath(id)))).ToList();
        }
    }

    public IReadOnlyList<ModelExecution> GetExecutions(string name) =>
        GetAll().Where(execution => execution.Name == name).ToList();

    private IEnumerable<int> GetIds() =>
        Directory.Exists(folder)
            ? Directory.GetFiles(folder, "*.xml")
                .Select(file => int.TryParse(Path.GetFileNameWithoutExtension(file), out var id) ? id : 0)
                .Where(id => id > 0)
            : Enumerable.Empty<int>();

    private string GetPath(int id) => Path.Combine(folder, $"{id:00000000}.xml");

    private static ModelExecution Read(XElement element)
    {
        var type = Type.GetType((string)element.Attribute("Type"), ResolveAssembly, null, throwOnError: true);
        var execution = (ModelExecution)Activator.CreateInstance(type, (string)element.Attribute(nameof(ModelExecution.RunDirectory)));
        execution.Id = (int)element.Attribute(nameof(ModelExecution.Id));
        execution.Name = (string)element.Attribute(nameof(ModelExecution.Name));
        execution.PreviousRunId = (int?)element.Attribute(nameof(ModelExecution.PreviousRunId));
        execution.ForecastTime = (DateTime)element.Attribute(nameof(ModelExecution.ForecastTime));
        execution.Hindcast = ReadTimeSpan(element, nameof(ModelExecution.Hindcast));
        execution.Forecast = ReadTimeSpan(element, nameof(ModelExecution.Forecast));
        execution.StartTime = (DateTime)element.Attribute(nameof(ModelExecution.StartTime));
        execution.EndTime = (DateTime?)element.Attribute(nameof(ModelExecution.EndTime));
        execution.Success = (bool)element.Attribute(nameof(ModelExecution.Success));
        execution.Errors = (string)element.Attribute(nameof(ModelExecution.Errors));
        execution.DeserializeExtraInformation(element);
        return execution;
    }

    private static TimeSpan ReadTimeSpan(XElement element, string name) =>
        TimeSpan.Parse((string)element.Attribute(name), CultureInfo.InvariantCulture);

    // Record types may come from plug-in assemblies: look among the loaded ones first.
    private static Assembly ResolveAssembly(AssemblyName name) =>
        AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name.Name)
        ?? Assembly.Load(name);
}
