// Stand-in for the platform's task execution helper: runs a model's task action.
namespace FendaVia.Influx.Execution;

public static class TaskExecutionHelper
{
    /// <summary>Runs the action; a failure is logged with the model's name and rethrown.</summary>
    public static void ExecuteModelAndSaveExecutionAndFaultTimeSeries(FendaVia.Influx.Entities.Model model,
        IInfluxTaskExecutionContext context, Action<IInfluxTaskExecutionContext> action)
    {
        try
        {
            action(context);
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine($"Execution of model '{model?.Name}' failed: {ex.Message}");
            throw;
        }
    }
}
