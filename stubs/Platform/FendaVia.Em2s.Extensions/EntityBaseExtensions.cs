// Stand-in for the platform's entity hierarchy helpers.
namespace FendaVia.Em2s.Extensions;

public static class EntityBaseExtensions
{
    /// <summary>The nearest ancestor (parent, grand-parent, ...) of type <typeparamref name="T"/>, or default.</summary>
    public static T FirstParentOfType<T>(this EntityBase entity)
    {
        for (EntityBase parent = entity.Parent; parent != null; parent = parent.Parent)
        {
            if (parent is T found)
            {
                return found;
            }
        }

        return default;
    }
}
