// Stand-in for the platform's configuration validation run: both validation passes over every loaded entity.
namespace FendaVia.Em2s;

using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;

public static class ConfigurationValidator
{
    /// <summary>
    /// Validates every entity of the store (object pass, then configuration pass), the nested objects
    /// that validate themselves (a time series validates its source in its own OnValidate). An exception thrown by a validation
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
