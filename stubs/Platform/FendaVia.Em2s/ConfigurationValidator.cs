// Stand-in for the platform's configuration validation run: both validation passes over every loaded entity.
namespace FendaVia.Em2s;

using System.ComponentModel.DataAnnotations;
using System.Reflection;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;

public static class ConfigurationValidator
{
    /// <summary>
    /// Validates every entity of the store (object pass, then configuration pass), the nested objects
    /// that validate themselves (a time series validates its source in its own OnValidate), and the declarative
    /// checks on the persisted members of the entity and its nested objects. An exception thrown by a validation
    /// becomes an error of that entity. Returns all messages, errors and warnings.
    /// </summary>
    public static IReadOnlyList<ObjectValidationError> Validate(EntityStore store)
    {
        var messages = new List<ObjectValidationError>();
        foreach (EntityBase entity in store.Entities)
        {
            var context = new ObjectValidationContext(store.Entities, entity);
            IObjectValidationContext objectContext = context;
            IConfigurationVersionObjectValidationContext configurationContext = context;
            List<object> nested = EntityGraph.NestedObjects(entity).ToList();

            foreach (object owner in nested.Prepend(entity))
            {
                Run(context, owner, () => CheckPersistedMembers(context, owner));
            }

            Run(context, entity, () => entity.RunValidation(objectContext));
            foreach (IContextualValidatableObject item in nested.OfType<IContextualValidatableObject>())
            {
                Run(context, item, () => item.Validate(objectContext));
            }

            Run(context, entity, () => entity.RunValidation(configurationContext));
            foreach (IConfigurationVersionValidatableObject item in nested.OfType<IConfigurationVersionValidatableObject>())
            {
                Run(context, item, () => item.Validate(configurationContext));
            }

            messages.AddRange(context.Messages);
        }

        return messages;
    }

    /// <summary>
    /// [Required] through the attribute's own check, [RequiredEntityReference] on a reference holding no entity,
    /// [PositiveValue] and [PositiveTimeSpan] on numbers and time spans (zero only where allowed).
    /// </summary>
    private static void CheckPersistedMembers(ObjectValidationContext context, object owner)
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (Type t = owner.GetType(); t != null && t != typeof(object); t = t.BaseType)
        {
            foreach (MemberInfo member in t.GetMembers(Flags).Where(m => m is PropertyInfo or FieldInfo && m.IsDefined(typeof(ConfigurationPersistableAttribute))))
            {
                object value = member is PropertyInfo property ? property.GetValue(owner) : ((FieldInfo)member).GetValue(owner);
                string name = member.GetCustomAttribute<LocalizableDisplayNameAttribute>()?.DisplayName.ToString() ?? member.Name;
                if (member.GetCustomAttribute<RequiredAttribute>() is { } required && !required.IsValid(value))
                {
                    context.AddMemberError(owner, name, "a value is required.");
                }

                if (member.IsDefined(typeof(RequiredEntityReferenceAttribute)) && value is null or IEntityReference { Entity: null })
                {
                    context.AddMemberError(owner, name, "the reference is not set or points to no entity.");
                }

                bool? allowZero = member.GetCustomAttribute<PositiveValueAttribute>()?.AllowZero ?? member.GetCustomAttribute<PositiveTimeSpanAttribute>()?.AllowZero;
                double? number = value switch
                {
                    TimeSpan span => span.Ticks,
                    double or float or decimal or long or int or short or sbyte => Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture),
                    _ => null,
                };
                if (allowZero != null && number != null && (number < 0 || (number == 0 && allowZero == false)))
                {
                    context.AddMemberError(owner, name, allowZero == true ? "the value must not be negative." : "the value must be greater than zero.");
                }
            }
        }
    }

    private static void Run(ObjectValidationContext context, object source, Action validate)
    {
        try
        {
            validate();
        }
        catch (Exception ex)
        {
            context.AddValidationExceptionError(source, ex);
        }
    }
}
