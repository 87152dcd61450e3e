// Stand-in for the platform's Influx entity: simulation and save hooks, and entities attached to it by tag.
namespace FendaVia.Influx;

using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;

public abstract class InfluxEntity : EntityBase
{
    protected InfluxEntity()
    {
    }

    /// <summary>Entities attached to this one by tag (e.g. "Raw Rain"); filled by the configuration loader.</summary>
    public Dictionary<string, EntityBase> AttachedEntities { get; } = new Dictionary<string, EntityBase>();

    /// <summary>Prepares the entity for a simulation (called by the host for every entity before runs).</summary>
    public void InitializeSimulation(SimulationInitializationContext context) => OnInitializeSimulation(context);

    /// <summary>Runs the entity's save hook (called by the host when the configuration is published).</summary>
    public void SaveInfluxEntity(IInfluxEntitySaveChangesContext context) => OnSaveInfluxEntity(context);

    /// <summary>The scalar time series attached under <paramref name="tag"/>, or null.</summary>
    public ScalarTimeSeries GetAttachedScalarTimeSeries(string tag) => GetAttachedEntity<ScalarTimeSeries>(tag);

    /// <summary>
    /// The entity attached under <paramref name="tag"/> when it is a <typeparamref name="T"/>; when
    /// <typeparamref name="T"/> is an <see cref="AttachedEntityMapping{T}"/>, a mapping of the attached
    /// entity if it has the mapping's type. Null otherwise.
    /// </summary>
    public T GetAttachedEntity<T>(string tag) where T : class
    {
        if (!AttachedEntities.TryGetValue(tag, out EntityBase entity))
        {
            return null;
        }

        if (entity is T attached)
        {
            return attached;
        }

        Type type = typeof(T);
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(AttachedEntityMapping<>)
                               && type.GetGenericArguments()[0].IsInstanceOfType(entity))
        {
            return (T)Activator.CreateInstance(type, entity);
        }

        return null;
    }

    protected virtual void OnInitializeSimulation(SimulationInitializationContext context)
    {
    }

    protected virtual void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
    {
    }
}
