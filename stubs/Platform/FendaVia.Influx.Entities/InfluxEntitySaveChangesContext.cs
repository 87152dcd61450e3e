// Stand-in for the platform's context handed to entities when the configuration is saved.
namespace FendaVia.Influx.Entities;

using FendaVia.Influx.Execution;

public interface IInfluxEntitySaveChangesContext
{
    /// <summary>The entity with that id and type, or null.</summary>
    T GetEntity<T>(Guid id);

    IEnumerable<T> GetEntities<T>();
}

public class InfluxEntitySaveChangesContext : IInfluxEntitySaveChangesContext
{
    private readonly IExecutionEntityStore entityStore;

    public InfluxEntitySaveChangesContext(IExecutionEntityStore entityStore)
    {
        this.entityStore = entityStore;
    }

    public T GetEntity<T>(Guid id) => entityStore.GetEntityIfExists(id) is T entity ? entity : default;

    public IEnumerable<T> GetEntities<T>() => entityStore.GetEntities<T>();
}
