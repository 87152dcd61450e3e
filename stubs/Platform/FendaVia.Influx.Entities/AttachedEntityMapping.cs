// Stand-in for the platform's attached-entity mapping: wraps an entity attached to another one by tag.
namespace FendaVia.Influx.Entities;

public class AttachedEntityMapping<T>
{
    public AttachedEntityMapping(T entity)
    {
        Entity = entity;
    }

    public T Entity { get; }
}
