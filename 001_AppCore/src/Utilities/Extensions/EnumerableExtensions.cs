/*
 * Collects an async stream into a list in arrival order, resuming off the captured context; an
 * empty stream gives an empty list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace App.Core.Utilities.Extensions;

internal static class EnumerableExtensions
{
    public static async Task<List<T>> ToListAsync<T>(this IAsyncEnumerable<T> source)
    {
        var result = new List<T>();
        await foreach (var item in source.ConfigureAwait(false))
        {
            result.Add(item);
        }

        return result;
    }
}
