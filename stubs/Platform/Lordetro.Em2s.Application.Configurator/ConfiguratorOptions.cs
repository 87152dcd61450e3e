// Stand-in for the platform's configurator options: the object types a configuration may hold (resolved by `$type`) and the configurator builders.
using System.Reflection;
using FendaVia.Em2s;
using FendaVia.Em2s.Runtime;

namespace Lordetro.Em2s.Application.Configurator;

/// <summary>Registered configurator object types, keyed by short type name, and form / tree builder types.</summary>
public class ConfiguratorOptions
{
    private readonly Dictionary<string, Type> objectTypes = new();
    private readonly List<Type> formMetadataBuilderTypes = new();
    private readonly List<Type> treeBuilderTypes = new();

    /// <summary>Object types by <see cref="Type.Name"/>; a configuration file's <c>$type</c> is looked up here.</summary>
    public IReadOnlyDictionary<string, Type> ObjectTypes => objectTypes;

    /// <summary>Types implementing <c>IFormMetadataBuilder</c>, in registration order.</summary>
    public IReadOnlyList<Type> FormMetadataBuilderTypes => formMetadataBuilderTypes;

    /// <summary>Types implementing <c>IConfigurationTreeServiceBuilder</c>, in registration order.</summary>
    public IReadOnlyList<Type> TreeBuilderTypes => treeBuilderTypes;

    /// <summary>Registers every public non-abstract type of the assembly deriving from <see cref="EntityBase"/>.</summary>
    public void RegisterObjectEntitiesFromAssembly(Assembly assembly)
    {
        foreach (var type in assembly.GetExportedTypes())
        {
            if (type.IsClass && !type.IsAbstract && typeof(EntityBase).IsAssignableFrom(type))
            {
                RegisterObject(type);
            }
        }
    }

    public void RegisterObject<T>() => RegisterObject(typeof(T));

    /// <summary>Registers a type under its short name (a later type of the same name replaces the earlier one).</summary>
    public void RegisterObject(Type type) => objectTypes[type.Name] = type;

    public void RegisterConfiguratorFormMetadataBuilder<T>() => formMetadataBuilderTypes.Add(typeof(T));

    public void RegisterConfiguratorTreeBuilder<T>() => treeBuilderTypes.Add(typeof(T));
}

public static class ConfiguratorFeatureExtensions
{
    /// <summary>Applies <paramref name="configure"/> to the features' configurator options.</summary>
    public static void Configurator(this RuntimeFeatures features, Action<ConfiguratorOptions> configure)
    {
        configure(features.ConfiguratorOptions);
    }
}
