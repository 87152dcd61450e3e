// Stand-in for the platform's LINQ helpers.
namespace FendaVia.Em2s;

using System.Collections.ObjectModel;

/// <summary>
/// Sequence helpers that drop nulls, add items to a collection, copy into collections and pick
/// entities by type.
/// </summary>
public static class EnumerableExtensions
{
    public static IEnumerable<T> SelectNonNull<T>(this IEnumerable<T> source) => source.Where(item => item is not null);

    public static IEnumerable<TResult> SelectNonNull<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, TResult> selector) =>
        source.Select(selector).Where(item => item is not null);

    public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
    {
        foreach (T item in items)
        {
            collection.Add(item);
        }
    }

    public static ReadOnlyCollection<T> ToReadOnlyCollection<T>(this IEnumerable<T> source) => new ReadOnlyCollection<T>(source.ToList());

    public static Collection<T> ToCollection<T>(this IEnumerable<T> source) => new Collection<T>(source.ToList());

    public static IEnumerable<T> GetAll<T>(this IEnumerable<EntityBase> entities) => entities.OfType<T>();
}
