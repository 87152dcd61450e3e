// Stand-in for the platform's module dependency marker: names a module that must be set up before the decorated one.
namespace Lordetro.Em2s.Application.BuildingBlocks.Modularity;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class ModuleDependencyAttribute : Attribute
{
    public ModuleDependencyAttribute(Type moduleType)
    {
    }
}
