// Stand-in for the platform's model run record: what one model run was, kept by the run record repository.
using System.Xml.Linq;

namespace FendaVia.Influx.Execution;

/// <summary>Record of one model run. Derived records add their own fields through Serialize/DeserializeExtraInformation.</summary>
public class ModelExecution
{
    /// <param name="runDirectory">Folder of the run's files.</param>
    public ModelExecution(string runDirectory)
    {
        RunDirectory = runDirectory;
        StartTime = DateTime.UtcNow;
    }

    /// <summary>Run number, given by the repository at the first save (0 before).</summary>
    public int Id { get; set; }

    public string Name { get; set; }

    /// <summary>Id of the run this one started from (hotstart), if any.</summary>
    public int? PreviousRunId { get; set; }

    public string RunDirectory { get; set; }

    public DateTime ForecastTime { get; set; }

    public TimeSpan Hindcast { get; set; }

    public TimeSpan Forecast { get; set; }

    public string Errors { get; set; }

    public DateTime StartTime { get; set; }

    public DateTime? EndTime { get; set; }

    public bool Success { get; set; }

    public virtual bool UseFileStorage => false;

    public virtual bool PublicAccess => false;

    /// <summary>Writes the derived record's own fields into the stored element.</summary>
    public virtual void SerializeExtraInformation(XElement element)
    {
    }

    /// <summary>Reads back what SerializeExtraInformation wrote.</summary>
    public virtual void DeserializeExtraInformation(XElement element)
    {
    }

    public void ExecutionEnd(bool success)
    {
        Success = success;
        EndTime = DateTime.UtcNow;
    }
}

/// <summary>Record of a run of a model of type <typeparamref name="TModel"/>.</summary>
public class ModelExecution<TModel> : ModelExecution
{
    public ModelExecution(string directoryName) : base(directoryName)
    {
    }
}
