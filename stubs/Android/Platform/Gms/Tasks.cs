// Stand-in: Play services tasks (Android.Gms.Tasks): a task with its result, cancellation tokens, and
// AsAsync (Android.Gms.Extensions) to await one from .NET.
namespace Android.Gms.Tasks
{
    public class Task : Java.Lang.Object
    {
        private readonly System.Threading.Tasks.TaskCompletionSource<Java.Lang.Object?> _completion =
            new(TaskCreationOptions.RunContinuationsAsynchronously);

        internal Task()
        {
        }

        internal System.Threading.Tasks.Task<Java.Lang.Object?> Completion => _completion.Task;

        internal bool TrySetResult(Java.Lang.Object? result) => _completion.TrySetResult(result);

        internal bool TrySetException(Java.Lang.Exception exception) => _completion.TrySetException(exception);
    }

    public static class Tasks
    {
        /// <summary>A task completed with the result.</summary>
        public static Task ForResult(Java.Lang.Object? result)
        {
            var task = new Task();
            task.TrySetResult(result);
            return task;
        }
    }

    public class CancellationTokenSource : Java.Lang.Object
    {
        public CancellationToken Token { get; } = new();

        public void Cancel() => Token.IsCancellationRequested = true;
    }

    public class CancellationToken : Java.Lang.Object
    {
        internal CancellationToken()
        {
        }

        public bool IsCancellationRequested { get; internal set; }
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        /// <summary>Awaits the Play services task; its Java exception is thrown as is.</summary>
        public static async Task AsAsync(this Android.Gms.Tasks.Task task) =>
            await task.Completion.ConfigureAwait(false);

        public static async Task<TResult> AsAsync<TResult>(this Android.Gms.Tasks.Task task) where TResult : Java.Lang.Object =>
            (TResult)(await task.Completion.ConfigureAwait(false))!;
    }
}
