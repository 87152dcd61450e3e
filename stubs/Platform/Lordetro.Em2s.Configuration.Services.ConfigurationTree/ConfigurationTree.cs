// Stand-in for the platform's configurator tree API: builders declare which entity types appear under a type's node, and which are grouped in folders.
using FendaVia.Em2s;

namespace Lordetro.Em2s.Configuration.Services.ConfigurationTree;

/// <summary>Implemented by a module to declare its configurator tree.</summary>
public interface IConfigurationTreeServiceBuilder
{
    void Configure(IConfigurationTreeService treeService);
}

public interface IConfigurationTreeService
{
    IConfigurationTreeHierarchy HierarchyForType<T>();
}

/// <summary>The node of one type. Both methods return this same hierarchy, so calls chain on the parent.</summary>
public interface IConfigurationTreeHierarchy
{
    IConfigurationTreeHierarchy AddChildInHierarchy(Type childType);

    IConfigurationTreeHierarchy AddChildInHierarchyAsFolder<T>(LocalizableString folderName);
}

/// <summary>A child type shown under a named folder.</summary>
public sealed record ConfigurationTreeFolder(LocalizableString Name, Type ChildType);

/// <summary>Records the children (each type once, in order) and folders of one type.</summary>
public sealed class ConfigurationTreeHierarchy : IConfigurationTreeHierarchy
{
    private readonly List<Type> children = new();
    private readonly List<ConfigurationTreeFolder> folders = new();

    public ConfigurationTreeHierarchy(Type type)
    {
        Type = type;
    }

    public Type Type { get; }

    public IReadOnlyList<Type> Children => children;

    public IReadOnlyList<ConfigurationTreeFolder> Folders => folders;

    public IConfigurationTreeHierarchy AddChildInHierarchy(Type childType)
    {
        if (!children.Contains(childType))
        {
            children.Add(childType);
        }

        return this;
    }

    public IConfigurationTreeHierarchy AddChildInHierarchyAsFolder<T>(LocalizableString folderName)
    {
        folders.Add(new ConfigurationTreeFolder(folderName, typeof(T)));
        return this;
    }
}

/// <summary>Records the hierarchies the tree builders declare, in order of first use.</summary>
public class ConfigurationTreeService : IConfigurationTreeService
{
    private readonly List<ConfigurationTreeHierarchy> hierarchies = new();

    public IReadOnlyList<ConfigurationTreeHierarchy> Hierarchies => hierarchies;

    public IConfigurationTreeHierarchy HierarchyForType<T>()
    {
        var hierarchy = hierarchies.Find(h => h.Type == typeof(T));
        if (hierarchy == null)
        {
            hierarchy = new ConfigurationTreeHierarchy(typeof(T));
            hierarchies.Add(hierarchy);
        }

        return hierarchy;
    }
}
