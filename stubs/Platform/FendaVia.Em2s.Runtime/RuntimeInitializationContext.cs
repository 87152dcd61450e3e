// Stand-in for the platform's runtime initialization step: the service collection and the runtime features (configurator) a module configures.
using Microsoft.Extensions.DependencyInjection;
using Lordetro.Em2s.Application.Configurator;

namespace FendaVia.Em2s.Runtime;

/// <summary>Runtime features a module can configure; here only the configurator.</summary>
public class RuntimeFeatures
{
    /// <summary>What <c>Features.Configurator(...)</c> configures: registered object types and configurator builders.</summary>
    public ConfiguratorOptions ConfiguratorOptions { get; } = new();
}

/// <summary>Handed to <c>InfluxModule.OnInitialize</c>.</summary>
public class RuntimeInitializationContext
{
    public RuntimeInitializationContext(IServiceCollection services)
    {
        Services = services;
    }

    public IServiceCollection Services { get; }

    public RuntimeFeatures Features { get; } = new();
}
