// Stand-in for the platform's configuration entity base: identity, naming, parent link and validation hooks.
namespace FendaVia.Em2s;

using FendaVia.Em2s.Configuration;

/// <summary>Marker of a configuration entity.</summary>
public interface IEntityBase
{
}

public abstract class EntityBase : IEntityBase
{
    private EntityBase parent;

    protected EntityBase()
    {
        Id = Guid.NewGuid();
    }

    public Guid Id { get; set; }

    public string Name { get; set; }

    [ConfigurationPersistable]
    public string Mnemonic { get; set; }

    [ConfigurationPersistable]
    public string Description { get; set; }

    /// <summary>Id of the parent entity; kept in step with <see cref="Parent"/> when that is set.</summary>
    public Guid? ParentId { get; set; }

    public EntityBase Parent
    {
        get => parent;
        set
        {
            parent = value;
            ParentId = value?.Id;
        }
    }

    /// <summary>Runs the entity's object validation (first pass).</summary>
    public void RunValidation(IObjectValidationContext context) => OnValidate(context);

    /// <summary>Runs the entity's validation against the whole configuration (second pass).</summary>
    public void RunValidation(IConfigurationVersionObjectValidationContext context) => OnValidate(context);

    protected virtual void OnValidate(IObjectValidationContext context)
    {
    }

    protected virtual void OnValidate(IConfigurationVersionObjectValidationContext context)
    {
    }

    public override string ToString() => $"{GetType().Name} '{Name}' ({Id})";
}
