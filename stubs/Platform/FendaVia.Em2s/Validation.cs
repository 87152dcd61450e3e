// Stand-in for the platform's entity validation contracts: contexts that collect errors and warnings per entity.
namespace FendaVia.Em2s;

using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq.Expressions;

public enum ObjectValidationErrorType
{
    Error = 0,
    Warning = 1,
    NotSupported = 2,
    ErrorValidationObject = 3,
}

public class ObjectValidationError
{
    public ObjectValidationError(ObjectValidationErrorType type, string message)
    {
        Type = type;
        Message = message;
    }

    public ObjectValidationErrorType Type { get; }

    public string Message { get; }

    /// <summary>The entity being validated when the message was added (set by the context).</summary>
    public EntityBase Entity { get; set; }

    public override string ToString() =>
        Entity == null ? $"{Type}: {Message}" : $"{Type}: {Entity.GetType().Name} '{Entity.Name}': {Message}";
}

/// <summary>Context of an entity's own validation.</summary>
public interface IObjectValidationContext
{
    void AddError(ObjectValidationError error);

    void AddError(string message, params object[] args);

    void AddPropertyError<T>(Expression<Func<T>> property, string message);

    /// <summary>Adds an error for each reference that is missing or points to no entity.</summary>
    void CheckEntityReferenceIsNotNull(object owner, params object[] entityReferences);
}

/// <summary>Context of an entity's validation against the whole configuration.</summary>
public interface IConfigurationVersionObjectValidationContext
{
    void AddError(ObjectValidationError error);

    void AddError(string message, params object[] args);

    void AddWarning(string message, params object[] args);

    void AddValidationExceptionError(object source, Exception exception);

    /// <summary>All entities of the configuration.</summary>
    ReadOnlyCollection<EntityBase> EntityStore { get; }
}

/// <summary>Collects the validation messages of one entity (both passes).</summary>
public class ObjectValidationContext : IObjectValidationContext, IConfigurationVersionObjectValidationContext
{
    private readonly List<ObjectValidationError> messages = new List<ObjectValidationError>();

    public ObjectValidationContext(ReadOnlyCollection<EntityBase> entityStore, EntityBase entity)
    {
        EntityStore = entityStore;
        Entity = entity;
    }

    public ReadOnlyCollection<EntityBase> EntityStore { get; }

    public EntityBase Entity { get; }

    public IReadOnlyList<ObjectValidationError> Messages => messages;

    public void AddError(ObjectValidationError error)
    {
        error.Entity ??= Entity;
        messages.Add(error);
    }

    public void AddError(string message, params object[] args) =>
        AddError(new ObjectValidationError(ObjectValidationErrorType.Error, Format(message, args)));

    public void AddWarning(string message, params object[] args) =>
        AddError(new ObjectValidationError(ObjectValidationErrorType.Warning, Format(message, args)));

    public void AddPropertyError<T>(Expression<Func<T>> property, string message)
    {
        Expression body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
        string name = body is MemberExpression member ? member.Member.Name : body.ToString();
        AddError(new ObjectValidationError(ObjectValidationErrorType.Error, $"{name}: {message}"));
    }

    public void CheckEntityReferenceIsNotNull(object owner, params object[] entityReferences)
    {
        for (int i = 0; i < entityReferences.Length; i++)
        {
            object reference = entityReferences[i];
            if (reference is IEntityReference { Entity: not null })
            {
                continue;
            }

            string member = reference == null ? $"#{i + 1}" : MemberHolding(owner, reference);
            AddError(new ObjectValidationError(ObjectValidationErrorType.Error,
                $"{Prefix(owner)}the reference '{member}' is not set or points to no entity."));
        }
    }

    /// <summary>An error of a persisted member of the entity or of one of its nested objects, named by its display name.</summary>
    public void AddMemberError(object owner, string member, string message) =>
        AddError(new ObjectValidationError(ObjectValidationErrorType.Error, $"{Prefix(owner)}{member}: {message}"));

    public void AddValidationExceptionError(object source, Exception exception) =>
        AddError(new ObjectValidationError(ObjectValidationErrorType.Error,
            $"{Prefix(source)}validation failed: {exception.Message}"));

    private static string Format(string message, object[] args) =>
        args == null || args.Length == 0 ? message : string.Format(CultureInfo.CurrentCulture, message, args);

    /// <summary>Names the source of a message when it is not the validated entity itself (e.g. a nested object).</summary>
    private string Prefix(object source) =>
        source == null || ReferenceEquals(source, Entity) ? string.Empty
        : source is EntityBase entity ? $"{entity.GetType().Name} '{entity.Name}': " : $"{source.GetType().Name}: ";

    /// <summary>Name of the owner's field or auto-property that holds the reference.</summary>
    private static string MemberHolding(object owner, object reference)
    {
        const System.Reflection.BindingFlags Flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                                                     | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;
        for (Type t = owner?.GetType(); t != null; t = t.BaseType)
        {
            var field = t.GetFields(Flags).FirstOrDefault(f => ReferenceEquals(f.GetValue(owner), reference));
            if (field != null)
            {
                // Auto-property backing fields are named "<Property>k__BackingField".
                return field.Name.StartsWith('<') ? field.Name[1..field.Name.IndexOf('>')] : field.Name;
            }
        }

        return reference.GetType().Name;
    }
}
