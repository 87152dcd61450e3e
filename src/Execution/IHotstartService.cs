/*
 * Finds an earlier model execution from which a run can hot-start.
 */
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Model.Hydraulic.Execution
{
    public interface IHotstartService
    {
        ModelExecution GetPreviousRun(IInfluxTaskExecutionContext context, HydraulicModelRunStartInfo startInfo, RunConfiguration runConfiguration);
    }
}
