// Stand-in for the platform's module dependency marker: names a module that must be set up before the decorated one.
namespace Lordetro.Em2s.Application.BuildingBlocks.Modularity;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class ModuleDependencyAttribute : Attribute
{
    public ModuleDependencyAttribute(Type moduleType)
    {
        ModuleType = moduleType;
    }

    /// <summary>The module type the decorated module depends on (read by the host).</summary>
    public Type ModuleType { get; }
}
