/*
 * Groups what SetUpInputs receives: the entity store, start info, configuration, current and
 * previous executions, plus the control rules and the rain, flow and level boundary inputs. Unlike
 * the other contexts, it does not derive from HydraulicModelExecutionContext.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Model.Hydraulic.Execution
{
    public class HydraulicModelSetUpContext
    {
        #region Properties

        public IExecutionEntityStore EntityStore { get; set; }
        public HydraulicModelRunStartInfo RunStartInfo { get; set; }
        public RunConfiguration RunConfiguration { get; set; }
        public ModelExecution ModelExecution { get; set; }
        public ModelExecution PreviousRun { get; set; }
        public TaskProgress Progress { get; set; }
        public CancellationToken CancellationToken { get; set; }

        public IEnumerable<ControlRuleBase> ControlRules { get; set; }
        /// <summary>
        /// Matches the output of HydraulicRainBoundariesBuilder, while the flow and level inputs
        /// come from HydraulicBoundariesConditionsBuilder.
        /// </summary>
        public IEnumerable<HydraulicModelStandardRainBoundariesInput> RainBoundaries { get; set; }
        public IEnumerable<HydraulicModelElementBoundariesInput> FlowBoundaries { get; set; }
        public IEnumerable<HydraulicModelElementBoundariesInput> LevelBoundaries { get; set; }

        #endregion
    }
}
