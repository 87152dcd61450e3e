// Stand-in for the platform's lookup of the time series below an entity in the hierarchy.
namespace FendaVia.Influx.Execution;

using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

public static class EntityTimeSeriesExtensions
{
    /// <summary>The time series among the entity's descendants (children, their children, ...) in the store.</summary>
    public static IEnumerable<ITimeSeriesBase> GetDescendantTimeSeries(this EntityBase entity, IExecutionEntityStore entityStore)
    {
        var result = new List<ITimeSeriesBase>();
        var pending = new Queue<EntityBase>();
        var seen = new HashSet<EntityBase> { entity };
        pending.Enqueue(entity);
        while (pending.Count > 0)
        {
            foreach (EntityBase child in entityStore.GetChildren<EntityBase>(pending.Dequeue()))
            {
                if (seen.Add(child))
                {
                    pending.Enqueue(child);
                    if (child is ITimeSeriesBase timeSeries)
                    {
                        result.Add(timeSeries);
                    }
                }
            }
        }

        return result;
    }
}
