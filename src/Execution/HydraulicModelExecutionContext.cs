/*
 * Carries the task context, start info, run configuration and progress shared by the
 * initialization, run and save contexts that derive from it.
 */
using System;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Model.Hydraulic.Execution
{
    public class HydraulicModelExecutionContext
    {
        #region Properties

        public IInfluxTaskExecutionContext TaskExecutionContext { get; set; }
        public HydraulicModelRunStartInfo RunStartInfo { get; set; }
        public RunConfiguration RunConfiguration { get; set; }
        public TaskProgress Progress { get; set; }

        #endregion

    }
}
