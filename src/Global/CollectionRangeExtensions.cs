using System.Collections.Generic;
using Rentetor;

/// <summary>
/// Range adding without nulls or duplicates. In the global namespace because the global-namespace scripts call it
/// too.
/// </summary>
public static class CollectionRangeExtensions
{
    public static void AddRangeNotNullNoDuplicate<T>(this ICollection<T> collection, IEnumerable<T> items)
    {
        if (items == null)
        {
            return;
        }
        foreach (var item in items)
        {
            collection.AddNotNullNoDuplicate(item);
        }
    }
}
