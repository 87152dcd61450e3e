// Stand-in for the platform's service provider, handed to tasks and entities; backed by the host's DI container.
namespace FendaVia.Em2s;

using Microsoft.Extensions.DependencyInjection;

public interface IServiceProvider
{
    T GetService<T>();
}

/// <summary>Platform service provider over a Microsoft DI provider; an unregistered service throws.</summary>
public class ServiceProviderAdapter : IServiceProvider
{
    private readonly System.IServiceProvider services;

    public ServiceProviderAdapter(System.IServiceProvider services)
    {
        this.services = services;
    }

    public T GetService<T>() => services.GetRequiredService<T>();
}
