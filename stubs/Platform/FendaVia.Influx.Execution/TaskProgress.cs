// Stand-in for the platform's task progress: a tree of (sub)tasks whose operations are written out as text.
namespace FendaVia.Influx.Execution;

/// <summary>Progress of a task; each operation is written to the writer, indented by the depth of the sub-task.</summary>
public class TaskProgress
{
    private readonly TextWriter writer;
    private readonly int depth;

    /// <param name="name">Name of the task.</param>
    /// <param name="writer">Where operations are written (Console.Out when null).</param>
    public TaskProgress(string name, TextWriter writer = null)
        : this(name, writer ?? Console.Out, 0)
    {
    }

    private TaskProgress(string name, TextWriter writer, int depth)
    {
        Name = name;
        this.writer = writer;
        this.depth = depth;
    }

    public string Name { get; }

    public ICollection<TaskProgress> SubTasks { get; } = new List<TaskProgress>();

    public TaskProgress CreateSubTask(string name, int weight)
    {
        var subTask = new TaskProgress(name, writer, depth + 1);
        SubTasks.Add(subTask);
        return subTask;
    }

    public void ReportOperation(string operation) => Write($"{Name}: {operation}");

    public void ReportEnd() => Write($"{Name}: done");

    private void Write(string text) => writer.WriteLine(new string(' ', depth * 2) + text);
}
