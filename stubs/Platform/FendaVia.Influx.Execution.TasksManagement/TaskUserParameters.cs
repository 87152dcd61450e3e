// Stand-in for the platform's task user parameters: base class of the options a user gives a manual run.
namespace FendaVia.Influx.Execution.TasksManagement;

/// <summary>Base class of the options of a manually started task (derived by each task's own parameters).</summary>
public class TaskUserParameters
{
}
