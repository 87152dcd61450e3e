/*
 * Reads a run's results, using the given run service and reading context.
 */
using System.Threading;

namespace FendaVia.Influx.Model.Hydraulic.Execution
{
    public interface IHydraulicModelResultReader
    {
        HydraulicModelRunResult Read(IHydraulicModelRunService runService, HydraulicModelResultReadingContext context, CancellationToken cancellationToken = default(CancellationToken));
    }
}
