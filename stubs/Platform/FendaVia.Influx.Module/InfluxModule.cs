// Stand-in for the platform's module base classes: the lifecycle hooks the host calls on each loaded module.
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime;

namespace FendaVia.Influx.Module;

/// <summary>
/// Base of every module. Host order: <see cref="Setup"/>, <see cref="Initialize"/>, (configuration load),
/// <see cref="Starting"/>, <see cref="ConfigureMvc"/>.
/// </summary>
public abstract class InfluxModule
{
    protected InfluxModule()
    {
    }

    public virtual void Setup(ExecutionApplicationModuleSetup setup)
    {
    }

    public virtual void Starting(IExecutionApplicationModuleStartingContext context)
    {
    }

    /// <summary>Host entry point for the runtime initialization; runs <see cref="OnInitialize"/>.</summary>
    public void Initialize(RuntimeInitializationContext context) => OnInitialize(context);

    /// <summary>Host entry point for the MVC hand-off; runs <see cref="OnConfigureMvc"/>.</summary>
    public void ConfigureMvc(IMvcBuilder builder) => OnConfigureMvc(builder);

    protected virtual void OnConfigureMvc(IMvcBuilder builder)
    {
    }

    protected virtual void OnInitialize(RuntimeInitializationContext context)
    {
    }
}

/// <summary>The platform's core module, which other modules declare as a dependency.</summary>
public class InfluxCoreModule : InfluxModule
{
}
