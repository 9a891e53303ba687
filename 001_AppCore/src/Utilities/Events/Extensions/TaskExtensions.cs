/*
 * Wraps tasks with or without a result as Task<object?>, so callers get one shape for both; a task
 * with no result yields null.
 */
using System.Threading.Tasks;

namespace App.Core.Utilities.Events.Extensions;

public static class TaskExtensions
{
    public static async Task<object?> AsEvent<T>(this Task<T?> source)
    {
        return await source.ConfigureAwait(continueOnCapturedContext: false);
    }

    public static async Task<object?> AsEvent(this Task source)
    {
        await source.ConfigureAwait(continueOnCapturedContext: false);
        return null;
    }
}
