// Stand-in for the platform's module starting context: services and the loaded entity store, read from the host's container.
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Influx.Execution;

namespace FendaVia.Em2s.Execution;

/// <summary>Handed to <c>InfluxModule.Starting</c> once the configuration is loaded.</summary>
public interface IExecutionApplicationModuleStartingContext
{
    IExecutionEntityStore EntityStore { get; }

    T GetService<T>();
}

/// <summary>Starting context over the host's built service provider (which holds the <see cref="IExecutionEntityStore"/>).</summary>
public class ExecutionApplicationModuleStartingContext : IExecutionApplicationModuleStartingContext
{
    private readonly System.IServiceProvider services;

    public ExecutionApplicationModuleStartingContext(System.IServiceProvider services)
    {
        this.services = services;
    }

    public IExecutionEntityStore EntityStore => services.GetRequiredService<IExecutionEntityStore>();

    public T GetService<T>() => services.GetRequiredService<T>();
}
