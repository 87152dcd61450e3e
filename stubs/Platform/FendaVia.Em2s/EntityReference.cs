// Stand-in for the platform's entity references: a link to another entity, stored as its id and resolved after load.
namespace FendaVia.Em2s;

using System.Collections;

/// <summary>Untyped view of an <see cref="EntityReference{T}"/>, used to resolve it by id.</summary>
public interface IEntityReference
{
    Guid? Id { get; set; }

    Type EntityType { get; }

    EntityBase Entity { get; set; }
}

/// <summary>Untyped view of an <see cref="EntityCollection{T}"/>, used to resolve it by ids.</summary>
public interface IEntityCollection
{
    IList<Guid> Ids { get; }

    Type EntityType { get; }

    void SetEntities(IEnumerable<EntityBase> entities);
}

public class EntityReference<T> : IEntityReference where T : EntityBase
{
    private T instance;

    public EntityReference()
    {
    }

    /// <param name="isOwned">True when the referenced entity belongs to (is managed by) the referencing one.</param>
    public EntityReference(bool isOwned)
    {
    }

    /// <summary>Id of the referenced entity; set by the configuration loader, or by setting <see cref="Instance"/>.</summary>
    public Guid? Id { get; set; }

    public T Instance
    {
        get => instance;
        set
        {
            instance = value;
            Id = value?.Id;
        }
    }

    Type IEntityReference.EntityType => typeof(T);

    EntityBase IEntityReference.Entity
    {
        get => Instance;
        set => Instance = (T)value;
    }
}

public class EntityCollection<T> : IEntityCollection where T : EntityBase
{
    public IList<T> Collection { get; } = new List<T>();

    /// <summary>Ids of the entities, set by the configuration loader.</summary>
    public IList<Guid> Ids { get; } = new List<Guid>();

    Type IEntityCollection.EntityType => typeof(T);

    void IEntityCollection.SetEntities(IEnumerable<EntityBase> entities)
    {
        Collection.Clear();
        foreach (T entity in entities.OfType<T>())
        {
            Collection.Add(entity);
        }
    }
}

/// <summary>Walks the objects an entity holds in its fields (any visibility, nested objects, lists, arrays).</summary>
internal static class EntityGraph
{
    /// <summary>
    /// Every object reachable from the entity's instance fields, the entity itself excluded. Other
    /// entities are not entered; framework objects are entered only when they are collections.
    /// </summary>
    public static IEnumerable<object> NestedObjects(EntityBase root)
    {
        var seen = new HashSet<object>(ReferenceEqualityComparer.Instance) { root };
        var pending = new Stack<object>();
        pending.Push(root);
        while (pending.Count > 0)
        {
            object current = pending.Pop();
            if (!ReferenceEquals(current, root))
            {
                yield return current;
            }

            foreach (object child in Children(current))
            {
                if (IsWalkable(child) && seen.Add(child))
                {
                    pending.Push(child);
                }
            }
        }
    }

    private static bool IsWalkable(object value) =>
        value is not null and not EntityBase and not string and not Delegate and not Type and not System.Reflection.MemberInfo
        && !value.GetType().IsValueType && !value.GetType().IsPointer;

    private static bool IsFrameworkType(Type type)
    {
        string ns = type.Namespace ?? string.Empty;
        return ns.StartsWith("System", StringComparison.Ordinal)
               || ns.StartsWith("Microsoft", StringComparison.Ordinal)
               || ns.StartsWith("Newtonsoft", StringComparison.Ordinal);
    }

    private static IEnumerable<object> Children(object value)
    {
        Type type = value.GetType();
        if (IsFrameworkType(type))
        {
            // Only stored collections are entered (never lazy queries, which would run again).
            bool isCollection = value is Array || (type.Namespace ?? string.Empty).StartsWith("System.Collections", StringComparison.Ordinal);
            return value switch
            {
                IDictionary dictionary => dictionary.Values.Cast<object>(),
                IEnumerable items when isCollection => items.Cast<object>(),
                _ => Enumerable.Empty<object>(),
            };
        }

        var children = new List<object>();
        for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
        {
            foreach (var field in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                                              | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
            {
                if (!field.FieldType.IsPointer)
                {
                    children.Add(field.GetValue(value));
                }
            }
        }

        return children;
    }
}
