/*
 * Builds the control rules for a run from the task context, the run start info and the
 * configuration.
 */
using System.Collections.Generic;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Model.Hydraulic.Execution
{
    public interface IHydraulicModelControlRuleBuilder
    {
        IEnumerable<ControlRuleBase> BuildControlRules(IInfluxTaskExecutionContext context, HydraulicModelRunStartInfo startInfo, RunConfiguration runConfiguration);
    }
}
