// Stand-in for the platform's module setup step: a module registers its entity-store services into the host's DI container.
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Em2s.Execution;

/// <summary>Handed to <c>InfluxModule.Setup</c>; registrations go into the host's service collection.</summary>
public class ExecutionApplicationModuleSetup
{
    private readonly IServiceCollection services;

    public ExecutionApplicationModuleSetup(IServiceCollection services)
    {
        this.services = services;
    }

    /// <summary>
    /// Registers <typeparamref name="TImplementation"/> as the singleton <typeparamref name="TService"/>;
    /// its constructor receives the entity store and any other registered service from the container.
    /// </summary>
    public void RegisterEntityStoreService<TService, TImplementation>()
        where TService : class
        where TImplementation : class, TService
    {
        services.AddSingleton<TService, TImplementation>();
    }
}
