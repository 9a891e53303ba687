/*
 * Runs a delegate and catches any exception it throws, logging it with the container's logger
 * rather than letting it reach the caller.
 */
using System;
using System.Threading.Tasks;

using App.Core.Features.Logging.Providers;
using App.Core.Utilities.Dependencies;
using App.Core.Utilities.Extensions;

namespace App.Core.Utilities;

public static class Native
{
    public static void TryInvoke(Action handler)
    {
        try
        {
            handler.Invoke();
        }
        catch (Exception e)
        {
            // The log task is not awaited; NoTracking leaves it running, so the catch returns at
            // once.
            Dependency.Resolve<LoggerProvider>().For(nameof(Native)).ErrorAsync(e).NoTracking();
        }
    }

    public static T? TryInvoke<T>(Func<T> handler)
    {
        try
        {
            return handler.Invoke();
        }
        catch (Exception e)
        {
            Dependency.Resolve<LoggerProvider>().For(nameof(Native)).ErrorAsync(e).NoTracking();
            // A failure looks the same to the caller as a handler that returned default, such as
            // null or 0.
            return default;
        }
    }

    /// <summary>
    /// A fault of the handler or of its task is logged; the task is awaited off the captured
    /// context.
    /// </summary>
    public static async Task TryInvokeAsync(Func<Task> handlerAsync)
    {
        try
        {
            await handlerAsync.Invoke().ConfigureAwait(false);
        }
        catch (Exception e)
        {
            Dependency.Resolve<LoggerProvider>().For(nameof(Native)).ErrorAsync(e).NoTracking();
        }
    }
}
