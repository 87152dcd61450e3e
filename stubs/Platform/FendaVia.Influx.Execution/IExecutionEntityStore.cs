// Stand-in for the platform's entity store seen by executions: loaded entities, children lookup and services.
namespace FendaVia.Influx.Execution;

using System.Collections.ObjectModel;
using FendaVia.Em2s;

public interface IExecutionEntityStore
{
    ReadOnlyCollection<EntityBase> Entities { get; }

    IEnumerable<T> GetEntities<T>();

    /// <summary>Entities whose parent is <paramref name="parent"/>.</summary>
    IEnumerable<T> GetChildren<T>(EntityBase parent);

    /// <summary>The entity with that id, or null.</summary>
    EntityBase GetEntityIfExists(Guid id);

    T GetService<T>();
}
