/*
 * Persists time series samples for a hydraulic run asynchronously, with optional cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace FendaVia.Influx.Model.Hydraulic.Execution
{
    public interface IHydraulicModelPersistenceService
    {
        Task SaveTimeSeriesDataSamplesAsync(HydraulicRunPersistenceQuery query, CancellationToken cancellationToken = default(CancellationToken));
    }
}
