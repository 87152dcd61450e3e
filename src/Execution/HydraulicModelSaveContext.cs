/*
 * Extends the shared execution context with what SaveResults needs to persist a finished run: the
 * results, the model, the run directory, a service provider and a cancellation token passed on to
 * the asynchronous save.
 */
using System;
using System.Threading;
using FendaVia.Influx.TimeSeries;
using FendaVia.Em2s;

namespace FendaVia.Influx.Model.Hydraulic.Execution
{
    public class HydraulicModelSaveContext : HydraulicModelExecutionContext
    {
        #region Properties

        public string RunDirectory { get; set; }
        public HydraulicModelRunResult Results { get; set; }
        public HydraulicModel Model { get; set; }

        public FendaVia.Em2s.IServiceProvider ServiceProvider { get; set; }

        public CancellationToken CancellationToken { get; set; }
        #endregion
    }
}
