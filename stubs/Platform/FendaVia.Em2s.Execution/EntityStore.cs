// Stand-in for the platform's entity store: the loaded configuration entities, id resolution and services.
namespace FendaVia.Em2s.Execution;

using System.Collections.ObjectModel;
using FendaVia.Influx.Execution;
using Microsoft.Extensions.DependencyInjection;

public class EntityStore : IEntityStore, IExecutionEntityStore
{
    private readonly List<EntityBase> entities;

    public EntityStore(IEnumerable<EntityBase> entities)
    {
        this.entities = entities.ToList();
        Entities = this.entities.AsReadOnly();
    }

    public ReadOnlyCollection<EntityBase> Entities { get; }

    /// <summary>The host's DI container (set once it is built); source of <see cref="GetService{T}"/>.</summary>
    public System.IServiceProvider ServiceProvider { get; set; }

    public void Add(EntityBase entity) => entities.Add(entity);

    /// <summary>The entity with that id and type; null (default) for an unknown id or another type, left to the caller to check.</summary>
    public T GetEntity<T>(Guid id) =>
        GetEntityIfExists(id) is T entity
            ? entity
            : default;

    public EntityBase GetEntityIfExists(Guid id) => entities.FirstOrDefault(e => e.Id == id);

    public IEnumerable<T> GetEntities<T>() => entities.OfType<T>().ToList();

    public IEnumerable<T> GetChildren<T>(EntityBase parent) =>
        entities.Where(e => ReferenceEquals(e.Parent, parent) || (e.ParentId.HasValue && e.ParentId == parent.Id)).OfType<T>().ToList();

    public T GetService<T>() =>
        ServiceProvider == null
            ? throw new InvalidOperationException($"No service provider is set on the entity store (asked for {typeof(T).Name}).")
            : ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// Links the loaded entities: each entity's Parent from its ParentId, and, in every entity's
    /// fields (nested objects, lists and arrays included), each entity reference's Instance and
    /// each entity collection's Collection from their ids. Unknown ids, or ids of entities of
    /// another type, are left unresolved (a reference stays empty, a collection skips them).
    /// </summary>
    public void ResolveReferences()
    {
        foreach (EntityBase entity in entities)
        {
            if (entity.ParentId.HasValue && GetEntityIfExists(entity.ParentId.Value) is { } parent)
            {
                entity.Parent = parent;
            }

            foreach (object item in EntityGraph.NestedObjects(entity))
            {
                if (item is IEntityReference { Id: { } id } reference)
                {
                    EntityBase target = GetEntityIfExists(id);
                    if (target != null && reference.EntityType.IsInstanceOfType(target))
                    {
                        reference.Entity = target;
                    }
                }
                else if (item is IEntityCollection collection)
                {
                    collection.SetEntities(collection.Ids.Select(GetEntityIfExists)
                                                         .Where(e => e != null && collection.EntityType.IsInstanceOfType(e)));
                }
            }
        }
    }
}
