/*
 * NoTracking adds a do-nothing continuation that runs only on fault; Track wraps the task in
 * Native.TryInvokeAsync so its fault is logged.
 */
using System.Threading.Tasks;

using static System.Threading.Tasks.Task;

namespace App.Core.Utilities.Extensions;

public static class TaskExtensions
{
    public static void NoTracking(this Task task)
    {
        task.ContinueWith(_ => CompletedTask, TaskContinuationOptions.OnlyOnFaulted);
    }

    public static void Track(this Task task)
    {
        Native.TryInvokeAsync(() => task).NoTracking();
    }
}
