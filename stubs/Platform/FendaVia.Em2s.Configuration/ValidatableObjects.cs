// Stand-in for the platform's self-validating configuration objects (nested in entities, validated with them).
namespace FendaVia.Em2s.Configuration;

/// <summary>A nested object validated in the entity's object pass.</summary>
public interface IContextualValidatableObject
{
    void Validate(IObjectValidationContext context);
}

/// <summary>A nested object validated in the entity's configuration pass.</summary>
public interface IConfigurationVersionValidatableObject
{
    void Validate(IConfigurationVersionObjectValidationContext context);
}
