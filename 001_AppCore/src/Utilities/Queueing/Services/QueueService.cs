/*
 * Runs queued async work one item at a time, in queue order. RunAsync enqueues the item, makes
 * sure a pump task is running and signals it. The pump drains the queue and completes each item's
 * source so its caller's await returns.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace App.Core.Utilities.Queueing.Services;

public sealed class QueueService
{
    /// <summary>
    /// One Set wakes the pump once; several Sets before a wait collapse into one, and the pump
    /// drains the whole queue on each wake.
    /// </summary>
    private readonly AutoResetEvent _event = new(initialState: false);
    private readonly ConcurrentQueue<QueueItem> _queue = new();
    private readonly object _syncRoot = new();

    private Task? _pumpTask;

    public async Task RunAsync(Func<Task> handleAsync)
    {
        // Queues task
        var item = new QueueItem(handleAsync);
        _queue.Enqueue(item);

        // Ensures is pumping task handler
        EnsurePumpActive();

        // Notifies handler to process new item in the queue
        _event.Set();

        // Awaits for pump to process item
        await item.Source.Task.ConfigureAwait(false);
    }

    private void EnsurePumpActive()
    {
        var pumpTask = _pumpTask;
        // Checked again under the lock so concurrent callers start at most one pump.
        if (pumpTask is null || pumpTask.IsCompleted)
        {
            lock (_syncRoot)
            {
                pumpTask = _pumpTask;
                if (pumpTask is null || pumpTask.IsCompleted)
                {
                    _pumpTask = Task.Run(PumpAsync);
                }
            }
        }
    }

    private async Task PumpAsync()
    {
        // Pump will wait for these events only
        while (_event.WaitOne())
        {
            while (_queue.TryDequeue(out var item))
            {
                await Native.TryInvokeAsync(item.HandleAsync).ConfigureAwait(false);
                // Runs even when the handler threw, since TryInvokeAsync logs and swallows the
                // fault, so a RunAsync caller never sees the exception.
                item.Source.TrySetResult();
            }
        }
    }

    private sealed class QueueItem
    {
        public readonly Func<Task> HandleAsync;
        public readonly TaskCompletionSource Source;

        public QueueItem(Func<Task> handleAsync)
        {
            HandleAsync = handleAsync;
            // The awaiting caller resumes apart from the pump, so its continuation cannot hold up
            // the next item.
            Source = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        }
    }
}
