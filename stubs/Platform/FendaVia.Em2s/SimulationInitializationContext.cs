// Stand-in for the platform's context handed to entities when a simulation is initialized.
namespace FendaVia.Em2s;

using FendaVia.Influx.Execution;

public class SimulationInitializationContext
{
    public SimulationInitializationContext(IExecutionEntityStore entityStore)
    {
        EntityStore = entityStore;
    }

    public IExecutionEntityStore EntityStore { get; }
}
